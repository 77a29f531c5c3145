/*
 * Keeps the train's carriages in the shared entity manager and answers lookups on them: the cell a
 * character stands in and the carriage with a given UID. Carriages whose id is invalid are moved
 * along the landscape railroad during the manager's update. DestroyDeadCarriages removes and
 * destroys detached ones.
 */
using System.Collections.Generic;

public class CarriageManager : EntityManager<Carriage, CarriageManager, CarriageContext>
{
    public CarriageManager()
    {
        TypedModel<CarriageContext, Carriage>.InitId(0);
    }

    /// <summary>
    /// A character's ParentId is the id of the carriage it stands on; with no such carriage
    /// registered the result is null.
    /// </summary>
    public Cell FindCurrentCell(IAttackable character)
    {
        Carriage carriage = GetById(character.ParentId);
        if (carriage != null)
        {
            return carriage.GetCellForPos(character.Position);
        }
        return null;
    }

    public Carriage GetByUID(int uid)
    {
        // Linear scan over every registered carriage that skips removed entries, so a removed
        // carriage with a matching UID is never returned.
        foreach (var entity in _entitiesMap.Values)
        {
            if (!entity.IsRemoved &&
                entity.UID == uid)
            {
                return entity;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns true whenever a landscape exists, even if it has no railroad, and false only without
    /// a landscape.
    /// </summary>
    protected override bool OnInvalidIdEntityUpdate(Carriage carriage, float dt)
    {
        if (Landscape.instance != null)
        {
            Railroad railroad = Landscape.instance.Railroad;
            if (railroad != null)
            {
                // Distance advanced this frame is Speed * dt * MovingForce, e.g. 10 * 0.02 * 1 =
                // 0.2.
                railroad.Advance(
                    carriage.Speed * dt * carriage.MovingForce,
                    carriage,
                    false,
                    false);
            }
            return true;
        }
        return false;
    }

    public void DestroyDeadCarriages()
    {
        _entitiesDirty = true;
        List<Carriage> entities = Entities();
        for (int i = 0, n = entities.Count; i < n; i++)
        {
            Carriage carr = entities[i];
            // Null entries are skipped, and only carriages in the CarriageDetached state are
            // unregistered and then destroyed.
            if (carr != null && carr.PrimaryState == BaseState.Factory.CarriageDetached)
            {
                Remove(carr);
                carr.Destroy();
            }
        }
    }
}
