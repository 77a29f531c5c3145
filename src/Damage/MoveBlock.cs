/*
 * Abstract base for projectile movement, with one hit block per move block. Init reads the max
 * distance, speed and canStuck setting, creates the hit block, and defaults the direction to
 * forward. InitMovement must then set the start position and direction and reset the per-flight
 * state. Each MoveNext first checks for sticking, then runs the hit block, then the subclass
 * movement, then the one-shot hit callback, and last a single switch to falling down. HitObjects
 * and Damageables have public setters and are filled by code outside this class.
 */
using UnityEngine;

namespace Damage
{
    namespace ProjectileBlocks
    {
        public abstract class MoveBlock : IMovableBlock
        {
            /// <summary>
            /// These flags make OnStuck and OnHit fire at most once per flight, and InitMovement
            /// clears both.
            /// </summary>
            private bool _stuckComplete;
            private bool _hitComplete;
            protected float originAngle;
            protected bool isFallingDown;
            protected Vector3 originDirection;

            public HitBlock HitBlock { get; private set; }
            public Vector3 Position { get; set; }
            public Vector3 Direction { get; set; }
            public float Distance { get; protected set; }
            public Vector3 OriginPosition { get; protected set; }
            public bool MoveComplete { get; set; }
            /// <summary>
            /// True once MaxDistance is 0 or less; nothing in this class counts it down.
            /// </summary>
            public virtual bool ReachedMaxDistance { get { return MaxDistance <= 0; } }
            /// <summary>
            /// Forwards to the hit block, so it throws if the factory returned null for the hit
            /// block.
            /// </summary>
            public bool HitComplete
            {
                get
                {
                    return HitBlock.HitComplete;
                }
                set
                {
                    HitBlock.HitComplete = value;
                }
            }
            public RaycastHit[] HitObjects { get; set; }
            public IDamageable[] Damageables { get; set; }
            public float MaxDistance { get; protected set; }
            public float Speed { get; protected set; }
            protected Vector3 SpeedVector { get; set; }
            public OnStuckProjectile OnStuckDelegate { protected get; set; }
            public OnCollisionProjectile OnCollideDelegate { get; set; }
            public bool CanStuck { get; private set; }
            protected int HitMask { get; private set; }

            protected abstract void MoveNextInternal(float dTime, Vector3 offset, int hitMask);

            public MoveBlock Init(BlockProjectileContext context)
            {
                // An empty array lets the length checks in MoveNext work even before InitMovement
                // runs.
                HitObjects = new RaycastHit[0];
                
                MaxDistance = context.moveBlockContext.maxDistance;
                Speed = context.moveBlockContext.speed;
                CanStuck = context.moveBlockContext.canStuck;

                // The hit block gets this instance, which lets it read Damageables and set
                // MoveComplete.
                HitBlock = HitBlockFactory.Create(context, this);
                Direction = Vector3.forward;

                return this;
            }

            public void MoveNext(float dTime, Vector3 trainVelocity)
            {
                // Because this check runs before CheckHit and movement, a block that can stick
                // reports its first hit one step after MoveComplete becomes true.
                if (!_stuckComplete && CanStuck && MoveComplete && (HitObjects != null) && (HitObjects.Length > 0))
                {
                    _stuckComplete = true;
                    OnStuck(HitObjects[0]);
                }

                HitBlock.CheckHit(dTime);

                MoveNextInternal(dTime, trainVelocity, HitMask);

                // OnHit fires in the same step that MoveComplete becomes true, whether the hit
                // block or the subclass set it.
                if (!_hitComplete && MoveComplete)
                {
                    _hitComplete = true;
                    OnHit();
                }

                // Runs only once per block, since InitMovement never clears isFallingDown. It
                // quarters the speed (20 becomes 5), and then either ends movement if the first
                // hit is on the Ground layer or restarts the flight straight down from the current
                // position.
                if (!isFallingDown && !CanStuck && (HitObjects != null) && (HitObjects.Length > 0) && HitBlock.CanFallingDown)
                {
                    isFallingDown = true;
                    Speed /= 4;

                    var currPos = Position;

                    if (HitObjects[0].collider.gameObject.layer == LayerMask.NameToLayer("Ground"))
                    {
                        MoveComplete = true;
                    }
                    else
                    {
                        InitMovement(currPos, Vector3.down);
                    }
                }
            }

            public virtual void AdjustRotation(Vector3 parentPos, Quaternion rotation)
            {

            }

            public virtual void InitMovement(Vector3 position, Vector3 direction)
            {
                Position = position;
                _stuckComplete = false;
                _hitComplete = false;
                Damageables = new IDamageable[0];
                HitObjects = new RaycastHit[0];
                originDirection = Direction = direction;
                OriginPosition = position;
                // The signed elevation of the direction in degrees, positive when the direction
                // points up or is level and negative when it points down. For example, forward
                // gives 0, (0,1,1) gives 45 and (0,-1,1) gives -45.
                originAngle = Vector3.Angle(new Vector3(Direction.x, 0, Direction.z), Direction) * (Vector3.Dot(Direction, Vector3.up) >= 0 ? 1 : -1);
                // SpeedVector takes the Speed at this moment, so a later change to Speed only
                // takes effect at the next InitMovement.
                SpeedVector = Direction * Speed;
                MoveComplete = false;
            }

            /// <summary>
            /// Overrides the values read from the context and is the only place HitMask is set, so
            /// HitMask stays 0 until this is called. If it is called after InitMovement,
            /// SpeedVector keeps the old speed.
            /// </summary>
            public void ApplyModifiers( ProjectileInitContext modifiersContext )
            {
                MaxDistance = modifiersContext.MaxDistance;
                Speed = modifiersContext.MaxSpeed;
                HitMask = modifiersContext.AttackMask;
            }

            public void OnStuck(RaycastHit hit)
            {
                if (OnStuckDelegate != null)
                {
                    OnStuckDelegate(hit);
                }
            }

            /// <summary>
            /// Only the first recorded hit is reported, and nothing is reported when no hits were
            /// recorded.
            /// </summary>
            protected void OnHit()
            {
                if (OnCollideDelegate != null && HitObjects != null && HitObjects.Length > 0)
                {
                    OnCollideDelegate(HitObjects[0]);
                }
            }
        }
    }
}
