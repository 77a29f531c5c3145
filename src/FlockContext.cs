/*
 * Serializable tuning for a flock: the alignment, cohesion and separation weights, area bounds,
 * start and end points, normal and running speeds, member count, neighbor radius, hit damage and
 * destroy distance. InstantiateMVC builds a Flock model from these settings, creates its view and
 * controller, and registers the model with FlockManager.
 */
using UnityEngine;

[System.Serializable]
public class FlockContext : BaseContext
{
    public float alignmentWeight = 0.1f;
    public float cohesionWeight = 0.1f;
    public float separationWeight = 0.1f;
    [HideInInspector]
    public Bounds wall = new Bounds(new Vector3(40, 0, 40), new Vector3(200, 0, 200));
    public Vector2 bounds = new Vector2(200, 200);
    public Vector2 start = new Vector2(0, 0);
    public float startRadius = 20f;
    public Vector2 end = new Vector2(20, 20);
    public float speed = 10;
    public float runningSpeed = 15;
    public int count = 20;
    public float neighborRadius = 300;
    public float hitDamage = 15f;
    public float destroyDistance = 50f;
    
    public override void InstantiateMVC(bool unitTest = false)
    {
        Flock flock = Flock.Factory.Instance.CreateModel(this);
        Flock.Factory.Instance.CreateVCFromModel(flock, 0, null);
        FlockManager.instance.Add(flock);
    }
}
