/*
 * Spawns one instance of a fixed prefab per flock agent as children of this view. Each frame it
 * then moves every child to its agent's position and eases its rotation toward the agent's
 * velocity. When the model marks an agent destroyed, the matching child is destroyed and the agent
 * is marked so it is not handled again.
 */
using UnityEngine;

public class FlockView : BaseView<Flock, FlockContext>
{
    public override void InitView( Flock model, FlockContext context )
    {
        base.InitView( model, context );

        var prefab = Preloader.LoadGameObject("Database/System/InteractiveObj/Raptor");

        for (int i = 0; i < model.agents.Count; ++i) {
            Flock.Agent a = model.agents[i];

            var go = Instantiate(prefab, a.position, prefab.transform.rotation);
            go.transform.parent = transform;
        }
    }

    public void Update()
    {
        if (Model != null)
        {
            // Children and agents are paired by index, so child i must correspond to agent i.
            for (int i = 0; i < transform.childCount; ++i)
            {
                Flock.Agent a = Model.agents[i];
                Transform t = transform.GetChild(i);

                if (a.state == Flock.Agent.DestroyState.ModelDestroyed)
                {
                    Destroy(t.gameObject);
                    a.state = Flock.Agent.DestroyState.ViewDestroyed;
                }
                else
                {
                    t.transform.position = a.position;
                    // Using Time.deltaTime as the lerp factor turns a fraction of the remaining
                    // angle each frame instead of snapping to the heading.
                    t.transform.rotation = Quaternion.Lerp(t.transform.rotation, Quaternion.LookRotation(a.velocity), Time.deltaTime);
                }
            }
        }
    }
}
