/*
 * Simulates a flock of agents moving flat on the xz plane inside a wall box. Init scatters count
 * agents around the start point and sends them all toward the end point at speed. Each Update, an
 * agent first reacts to the user train's carriages; failing that it bounces off the walls, and
 * failing that it steers by separation, cohesion and alignment with its neighbours. Its velocity
 * is then renormalised to speed unless it is fleeing. Destroyed agents leave the list once their
 * state is ViewDestroyed, and an empty flock removes and destroys itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class Flock : TypedModel<FlockContext, Flock>
{
    private FlockContext _context;
    private Bounds _wall;

    public readonly List<Agent> agents = new List<Agent>();

    public Flock()
    {

    }

    protected override Flock InitWithContext(FlockContext context)
    {
        _context = context;

        for (int i = 0; i < _context.count; i++)
        {
            // The 2D start maps x to x and y to z around the wall centre. Start (5, 3), wall
            // centre (10, 0, 20) and radius 2 give x in 13..17, z in 21..25 and y 0.
            var agent = new Agent
            {
                position =
                {
                    x = Game.random.Range(-_context.startRadius, _context.startRadius) + _context.start.x  + _context.wall.center.x,
                    y = _context.wall.center.y,
                    z = Game.random.Range(-_context.startRadius, _context.startRadius) + _context.start.y + _context.wall.center.z
                }
            };

            // Every agent gets the same heading: start (0, 0), end (3, 4) and speed 2 give
            // velocity (1.2, 0, 1.6).
            var startVelocity = (_context.end - _context.start).normalized * _context.speed;
            agent.velocity.x = startVelocity.x;
            agent.velocity.z = startVelocity.y;

            agents.Add(agent);
        }

        _wall = new Bounds(_context.wall.center, _context.wall.size);

        return this;
    }

    /// <summary>
    /// Returns true at the first carriage the agent is closer to than that carriage's Length,
    /// provided it is not beyond destroyDistance. An agent farther than destroyDistance from a
    /// carriage is marked destroyed, but the loop goes on and a later carriage can still steer it.
    /// </summary>
    private bool ComputeTrainAvoidance(Agent inAgent)
    {
        for (int i = 0; i < Train.userTrain.CarriagesCount; i++)
        {
            var carriage = Train.userTrain.GetCarriage(i);

            var trainPos = carriage.Position;
            var vector = inAgent.position - trainPos;
            var dist = vector.magnitude;

            if (dist > _context.destroyDistance)
            {
                inAgent.Destroy();
            }
            else if (dist < carriage.Length)
            {
                vector.y = 0.0f;
                vector.Normalize();
                if (carriage.IsInside(inAgent.position))
                {
                    // Inside a carriage, the agent is pushed straight away from the carriage's
                    // position at train speed, and deals hit damage only once in its life.
                    inAgent.velocity = vector * Train.userTrain.Speed;
                    if (inAgent.giveDamage)
                    {
                        carriage.Wall.AcceptDamage(_context.hitDamage, false, inAgent.position, null);
                        inAgent.giveDamage = false;
                    }
                }
                else
                {
                    // Speed eases from runningSpeed at the carriage to speed at its Length; with 6
                    // and 2, half the length gives 4. The double cross product keeps only the part
                    // of the offset at right angles to the carriage direction, so the agent runs
                    // sideways off the track.
                    var speed = Mathf.Lerp(_context.runningSpeed, _context.speed, dist / carriage.Length);
                    inAgent.velocity = Vector3.Cross(carriage.Direction, -Vector3.Cross(carriage.Direction, vector).normalized).normalized * speed;
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Each face flips only the matching velocity component so it points back inside; y is never
    /// checked.
    /// </summary>
    private bool ComputeWallAvoidance(Agent inAgent)
    {
        var avoid = false;

        if (inAgent.position.x <= _wall.min.x)
        {
            inAgent.velocity.x = Mathf.Abs(inAgent.velocity.x);
            avoid = true;
        }

        if (inAgent.position.x >= _wall.max.x)
        {
            inAgent.velocity.x = -Mathf.Abs(inAgent.velocity.x);
            avoid = true;
        }

        if (inAgent.position.z <= _wall.min.z)
        {
            inAgent.velocity.z = Mathf.Abs(inAgent.velocity.z);
            avoid = true;
        }

        if (inAgent.position.z >= _wall.max.z)
        {
            inAgent.velocity.z = -Mathf.Abs(inAgent.velocity.z);
            avoid = true;
        }

        return avoid;
    }

    public override void Update(float dt)
    {
        var offset = Vector3.zero;
        offset.y = 0.0f;
        _wall.center -= offset;

        for (int i = 0; i < agents.Count; i++)
        {
            var currentAgent = agents[i];
            currentAgent.Clear();

            if (currentAgent.state == Agent.DestroyState.NotDestroyed)
            {
                // Fleeing skips the wall and flocking rules, and a wall bounce skips flocking, so
                // the cleared steering vectors stay zero.
                var fleeing = ComputeTrainAvoidance(currentAgent);
                if (!fleeing && !ComputeWallAvoidance(currentAgent))
                {
                    for (int j = 0; j < agents.Count; j++)
                    {
                        if (i != j)
                        {
                            var other = agents[j];

                            float dist = (currentAgent.position - other.position).magnitude;
                            // Agents closer than neighborRadius add to separation and cohesion;
                            // those up to three times farther add only to alignment. Both kinds
                            // raise neighborCount, so every average divides by the full count.
                            if (dist < _context.neighborRadius)
                            {
                                currentAgent.neighborCount++;
                                currentAgent.separation += other.position - currentAgent.position;
                                currentAgent.cohesion += other.position;
                            }
                            else if (dist < _context.neighborRadius * 3.0f)
                            {
                                currentAgent.neighborCount++;
                                currentAgent.alignment += other.velocity;
                            }
                        }
                    }

                    if (currentAgent.neighborCount > 0)
                    {
                        // Dividing by the negative count turns the summed offsets into a push away
                        // from close neighbours.
                        currentAgent.separation /= -currentAgent.neighborCount;
                        currentAgent.separation.Normalize();

                        currentAgent.cohesion /= currentAgent.neighborCount;
                        // Cohesion becomes the direction from the agent toward the averaged
                        // position of its close neighbours.
                        currentAgent.cohesion -= currentAgent.position;
                        currentAgent.cohesion.Normalize();

                        currentAgent.alignment /= currentAgent.neighborCount;
                        currentAgent.alignment.Normalize();
                    }
                }

                currentAgent.velocity +=
                    (currentAgent.alignment * _context.alignmentWeight) +
                    (currentAgent.cohesion * _context.cohesionWeight) +
                    (currentAgent.separation * _context.separationWeight);

                // Speed is renormalised every frame unless fleeing a train, so the weights steer
                // only direction, and motion stays flat on y.
                if (!fleeing)
                {
                    // With speed 2, a velocity of (3, 0, 4) becomes (1.2, 0, 1.6).
                    currentAgent.velocity.Normalize();
                    currentAgent.velocity *= _context.speed;
                }
                currentAgent.velocity.y = 0.0f;

                currentAgent.position += currentAgent.velocity * dt;
                currentAgent.position -= offset;
            }
            else if (currentAgent.state == Agent.DestroyState.ViewDestroyed)
            {
                agents.Remove(currentAgent);
            }
        }

        if (agents.Count == 0)
        {
            Singleton<FlockManager>.instance.Remove(this);
            Destroy();
        }
    }

    public class Factory
        : BaseFactory<Flock, FlockView, FlockController, FlockContext, FlockContextHolder, Flock.Factory>
    {
        protected override Flock InternalCreateModel(FlockContext context)
        {
            return new Flock().InitWithContext(context);
        }
    }

    public class Agent
    {
        public DestroyState state;
        public Vector3 position;
        public Vector3 velocity;

        public Vector3 cohesion;
        public Vector3 alignment;
        public Vector3 separation;

        public int neighborCount;

        public bool giveDamage = true;

        public void Clear()
        {
            neighborCount = 0;
            separation.Set(0, 0, 0);
            alignment.Set(0, 0, 0);
            cohesion.Set(0, 0, 0);
        }

        public void Destroy()
        {
            // Marks only the model side; the Flock drops the agent once its state becomes
            // ViewDestroyed.
            state = DestroyState.ModelDestroyed;
        }

        public enum DestroyState
        {
            NotDestroyed,
            ModelDestroyed,
            ViewDestroyed,
        }
    }
}
