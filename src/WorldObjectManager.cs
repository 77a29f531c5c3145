/// <summary>
/// Handles world objects that leave the world while the player's train moves: stationary ones are
/// removed and destroyed, moving ones are placed again.
/// </summary>
public class WorldObjectManager : EntityManager<WorldObject, WorldObjectManager, WorldObjectContext>
{
    public WorldObjectManager () : base ()
    {
        // Restarts the id counter at 0.
        TypedModel<WorldObjectContext, WorldObject>.InitId(0);
    }

    protected override void OnOutOfWorld(WorldObject entity)
    {
        if (entity.IsStationary)
        {
            Remove(entity);
            entity.Destroy();
        }
        else
        {
            // Places the object between 0.3 and 0.6 of the horizontal world length, e.g. a random
            // value of 0.5 gives 0.45 of it.
            entity.SetPosition(SpecialModifiers.Context.worldLengthHor * (0.3f * (1 + UnityEngine.Random.value)));

        }
    }

    /// <summary>
    /// Only non-stationary objects can count as out of the world, and only while the user's train
    /// moves faster than 0.000001; when it is stopped, nothing does.
    /// </summary>
    protected override bool IsOutOfWorld(WorldObject entity)
    {
        if (Train.userTrain != null && Train.userTrain.Speed > 0.000001f)
        {
            return !entity.IsStationary && base.IsOutOfWorld(entity);
        }
        else
        {
            return false;
        }
    }
}
