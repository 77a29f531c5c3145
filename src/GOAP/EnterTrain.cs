/*
 * Moves an outside character into the user train. Each step picks the nearest free same-side spawn
 * point and its carriage, then lets Character.EnterTrain advance toward it.
 */
namespace GOAP
{
    public class EnterTrain : BaseAction<EnterTrain>
    {
        public static EnterTrain Instantiate(Character character)
        {
            EnterTrain action = SmartObject<EnterTrain>.Allocate();
            action.Init(character);
            return action;
        }

        protected override float Process(float dt)
        {
            Carriage destinationCarriage;
            // The spawn point is searched again on every step, so the destination can change as
            // spawn points fill.
            Cell destinationCell =
                Train.userTrain.FindNearestFreeSameSideSpawnPointForEnemy(_character.Position, out destinationCarriage,
                    false);
            return _character.EnterTrain(dt, destinationCarriage, destinationCell);
        }
    }
}
