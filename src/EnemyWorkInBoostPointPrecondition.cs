/*
 * Keeps a character at a boost tactical point while its side has more than two members. If it is
 * already attached to one it waits a frame in place. Otherwise it heads to a free boost point when
 * one is available, and with neither it yields no action.
 */
using GOAP;

public class EnemyWorkInBoostPointPrecondition : BasePrecondition<EnemyWorkInBoostPointPrecondition> {
    private const int MinAlliesCountToWork = 2;
    private Character _character;

    public static EnemyWorkInBoostPointPrecondition Instantiate(Character character) {
        var precondition = Allocate();
        precondition._character = character;
        precondition.Kind = EPreconditionKind.EnemyWorkInBoostPoint;

        return precondition;
    }

    protected override IAction NextActionInternal {
        get {
            // With the constant at 2, a side of three or more qualifies, while a side of exactly
            // two gets no action at all.
            if (Singleton<CharacterManager>.instance.GetCharactersBySideCount(_character.Side) > MinAlliesCountToWork) {
                if (Singleton<TacticalPointManager>.instance.IsAttachedToTacticalPointOfKind(_character, ETacticalPointKind.BoostPoint) != null) {
                    return Planner.WaitOneFrameAction(_character);
                }
                if (Singleton<TacticalPointManager>.instance.AnyAvailableForCharacter(_character, ETacticalPointKind.BoostPoint)) {
                    return Planner.MoveToTacticalPointByKindAction(_character, ETacticalPointKind.BoostPoint);
                }
            }
            return null;
        }
    }
}
