/*
 * Steps every event marker each frame, but only while the user train and its locomotive exist. A
 * marker that reports itself executed is removed from the manager and destroyed. CheckPresetData
 * runs a holder's context at once through a marker built without a view.
 */
using UnityEngine;

public class EventMarkerManager : EntityManager<EventMarker, EventMarkerManager, EventMarkerContext>
{
    public override void Update(float dt, bool checkOutOfWorld = true)
    {
        if (Train.userTrain == null || Train.userTrain.Locomotive == null) return;

        Vector3 backwardDist = Vector3.zero;

        foreach (EventMarker em in Entities())
        {
            if (backwardDist.sqrMagnitude > 0)
            {
                em.Position -= new Vector3(backwardDist.x, 0, backwardDist.z);
            }

            em.Update(dt);

            if (em.IsExecuted)
            {
                Remove(em);
                em.Destroy();
            }
        }
    }

    public void CheckPresetData(EventMarkerHolder holder)
    {
        if(holder == null || holder.Context == null) return;

        // The marker is created without a view and executed immediately; this method does not add
        // it to the manager.
        EventMarker em = EventMarker.Factory.Instance.CreateEventMarkerWithoutView(holder.Context);
        if(em == null) return;
        
        em.Execute();
    }
}
