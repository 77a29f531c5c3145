/// <summary>
/// Registry of tactical points with queries by kind mask, range, id and relative health. IsValid
/// removes and destroys points at zero hp that have no death state. Points with a death state stay
/// registered at zero hp, and GetAliveTacticalPointById hides them.
/// </summary>
public class TacticalPointManager : EntityManager<TacticalPoint, TacticalPointManager, TacticalPointContext>
{
    protected override void OnAdd(TacticalPoint entity)
    {
        // Every added point gets ParentId -1.
        entity.ParentId = -1;
    }

    /// <summary>
    /// sqrRange shrinks to each accepted distance, so the last point accepted is the nearest. With
    /// &lt;=, a tie goes to the later entity. Side, hp and enabled state are not checked, and null
    /// means no point is within range.
    /// </summary>
    public IAttackable GetNearestInRange(IPositionProvider positionProvider, float responseRange)
    {
        var attackerPos = positionProvider.Position;
        IAttackable nearest = null;
        var sqrRange = responseRange*responseRange;
        foreach (var entity in Entities())
        {
            var sqrMag = UnityEngine.Vector3.SqrMagnitude(attackerPos - entity.Position);
            if (sqrMag <= sqrRange)
            {
                nearest = entity;
                sqrRange = sqrMag;
            }
        }

        return nearest;
    }

    public TacticalPoint IsAttachedToTacticalPointOfKind(Character character, ETacticalPointKind kindMask)
    {
        // -1 is the not-attached marker written by TacticalPoint.OnLeaveSlot.
        int tacticalPointId = character.TacticalPointId;

        if (tacticalPointId == -1)
        {
            return null;
        }

        TacticalPoint tp       = GetById(tacticalPointId); 
        // Returns null if the stored id is no longer registered and GetById returns null.
        return tp != null && (tp.Kind & kindMask) != 0 ? tp : null;

    }

    public bool AnyAvailableForCharacter(Character character, ETacticalPointKind kindMask)
    {
        foreach (TacticalPoint tp in Entities())
        {
            if ((tp.Kind & kindMask) != 0 && tp.Enabled && tp.Hp > 0)
            {
                // Counts slots already held by this character, unlike FindFirstAvailableFor, which
                // uses the default search.
                TacticalPointSlot slot = tp.FindSlotForCharacter(character, canBeAlreadyAttached: true);
                if (slot != null)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public TacticalPoint FindFirstAvailableFor(Character character, ETacticalPointKind kindMask)
    {
        foreach (TacticalPoint tp in Entities())
        {
            if ((tp.Kind & kindMask) != 0 && tp.Enabled && tp.Hp > 0)
            {
                TacticalPointSlot slot = tp.FindSlotForCharacter(character);
                if (slot != null)
                {
                    return tp;
                }
            }
        }
        return null;
    }

    public TacticalPoint GetAliveTacticalPointById(int id)
    {
        TacticalPoint tacticalPoint = GetById(id);

        // A zero-hp point with a death state gives null. A zero-hp point without one is still
        // returned while it stays registered.
        if (tacticalPoint == null || (tacticalPoint.Hp <= 0 && tacticalPoint.DeathStateEnabled))
            return null;

        return tacticalPoint;
    }

    protected override bool IsValid(TacticalPoint tp)
    {
        // A point at zero hp without a death state is removed and destroyed here, and false is
        // returned.
        if (tp.Hp <= 0 && !tp.DeathStateEnabled)
        {
            Remove(tp);
            tp.Destroy();
            return false;
        }
        return true;
    }

    /// <summary>
    /// Starts from the character's current target and its RelativeHp, or from null and 1 when there
    /// is no target. It scans accessible points that have no engineer and a free slot matching mask
    /// 4. It switches only to a lower RelativeHp whose gap from the current pick exceeds
    /// patientSwitchThreshold, or to any lower one when nothing is picked. With target 0.6 and
    /// threshold 0.1, a point at 0.55 is skipped and one at 0.4 is taken. A point at full health is
    /// never picked.
    /// </summary>
    public TacticalPoint GetWeekestPoint(Character character)
    {
        bool weekestFound = character.TargetId == -1;
        TacticalPoint weekest = null;
        float relativeHp = 1;

        if (!weekestFound)
        {
            TacticalPoint target = GetById(character.TargetId);
            weekest = target;
            relativeHp = weekest != null ? weekest.RelativeHp : 1;
        }


        foreach (TacticalPoint enemy in Entities())
        {
            IMiniGameRequestable requestable = character.MiniGameData.MiniGameRequestable;
            if (!requestable.IsAccessible(character, enemy))
                continue;

            if (enemy.EngineerId == -1 && enemy.FindSlotForCharacter(character, 4) != null)
            {
                var enemyRelative = enemy.RelativeHp;
                if (enemyRelative < relativeHp)
                {
                    if (weekest == null || weekest.RelativeHp - enemy.RelativeHp > BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.patientSwitchThreshold)
                    {
                        weekest = enemy;
                        relativeHp = enemy.RelativeHp;
                    }
                }
            }
        }

        return weekest;
    }
}
