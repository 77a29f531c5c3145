/*
 * Simulates one ship travelling along the straight segment between a harbor's base and target
 * positions. The constructor takes the speed from a context, scaled by a random spread, and starts
 * the ship at the base. Each Update then moves Position toward whichever end IsMoveFromHarbor
 * selects, tracks the shrinking distance to detect arrival, and fades Alpha through the holder's
 * curve near both ends. GetModifier and ApplyModifier copy direction, position and speed out and
 * back in for saving. SetRndPosition places the ship somewhere on the segment, away from ships
 * already placed there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WMShip
{
    #region Properties

    public EWMShipType Type { get; private set; }
    public bool IsMoveFromHarbor { get; set; }
    public float Speed { get; set; }

    public WMHarbor Harbor { get; private set; }

    public Vector3 Position { get; set; }
    public float Alpha { get; private set; }

    #endregion

    #region Private props

    /// <summary>
    /// Smallest distance to the destination seen so far; once a step fails to shrink it, the ship
    /// counts as finished.
    /// </summary>
    private float DistanceToTarget { get; set; }
    private float AlphaEffectDistance { get; set; }

    public bool IsFinished { get; private set; }

    /// <summary>
    /// Unit vector from base to target, negated when heading back to the harbor; with base (0,0,0)
    /// and target (10,0,0) it is (1,0,0) outbound and (-1,0,0) inbound.
    /// </summary>
    public Vector3 Direction
    {
        get
        {
            Vector3 targetDir = Harbor.TargetPosition - Harbor.BasePosition;
            targetDir.Normalize();

            if (IsMoveFromHarbor)
            {
                return targetDir;
            }
            else
            {
                return targetDir*-1f;
            }
        }
    }

    #endregion

    #region Accessed methods
    
    public WMShip(WMHarbor harbor, WMShipContext context)
    {
        Harbor = harbor;

        Type = context.type;
        // Scales the context speed up by a random share of speedSpreadRate; for example, rate 0.5
        // and random value 0.4 give 1.2, so a speed of 0.1 becomes 0.12.
        float speedShift = 1f + WMShipManager.Holder.speedSpreadRate * Game.random.Value;
        Speed = context.speed * speedShift;
        Position = harbor.BasePosition;
        // Starting value for the arrival check, so the first step counts as progress only if it
        // brings the ship closer than the full harbor distance.
        DistanceToTarget = harbor.FullDistance;
        AlphaEffectDistance = context.alphaEffectDistance;
    }

    public void ApplyModifier(WMShipModifier mod)
    {
        IsMoveFromHarbor = mod.isMoveInHarbor;
        Position = mod.position;
        Speed = mod.speed;
    }

    public WMShipModifier GetModifier()
    {
        WMShipModifier mod = new WMShipModifier
        {
            type = Type,
            isMoveInHarbor = IsMoveFromHarbor,
            position = Position,
            speed = Speed
        };

        return mod;
    }

    public bool SetRndPosition(List<Vector3> shipPosList)
    {
        // Tries up to five random points on the segment and rejects any point within 5 units of a
        // listed ship. On success the point is appended to shipPosList so later ships keep clear
        // of it. After five failures it returns false and Position stays unchanged.
        int MAX_ATTEMPT_COUNT = 5;
        for (int i = 0; i < MAX_ATTEMPT_COUNT; i++)
        {
            // Random point on the segment from base to target; a factor of 0.5 gives the midpoint.
            Vector3 newPos = Harbor.BasePosition + (Harbor.TargetPosition - Harbor.BasePosition)*Game.random.Value;

            if (!IsDistanceBetweenShipsEnough(newPos, shipPosList))
                continue;

            Position = newPos;
            shipPosList.Add(Position);
            return true;
        }

        return false;
    }

    private bool IsDistanceBetweenShipsEnough(Vector3 newPos, IEnumerable<Vector3> shipPosList)
    {
        // An empty list always passes the check.
        const float MIN_SHIP_DISTANCE = 5f;

        foreach (Vector3 curPos in shipPosList)
        {
            Vector3 sub = curPos - newPos;
            if (sub.magnitude < MIN_SHIP_DISTANCE)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Chooses the travel direction by comparing a random value with 0.5.
    /// </summary>
    public void SetRndDirection()
    {
        IsMoveFromHarbor = Game.random.Value > 0.5f;
    }

    /// <summary>
    /// Returns true only on calls after arrival; the step that detects arrival still returns false.
    /// </summary>
    public bool Update(float dt)
    {
        if (IsFinished)
        {
            return true;
        }

        if (IsMoveFromHarbor)
        {
            UpdatePosition(Harbor.BasePosition, Harbor.TargetPosition, dt);
        }
        else
        {
            UpdatePosition(Harbor.TargetPosition, Harbor.BasePosition, dt);
        }

        return false;
    }

    private void UpdatePosition(Vector3 posSource, Vector3 posDest, float dt)
    {
        // With a zero dt the distance would not shrink, and the check below would wrongly mark the
        // ship finished, so paused frames return early.
        if (MathHelper.IsZero(dt))
            return;

        Position += Direction*Speed*dt;

        float distToTarget = (posDest - Position).magnitude;
        float distFromSource = (posSource - Position).magnitude;

        // Arrival is found by overshoot. At 0.3 from the destination with a 0.5 step, the distance
        // becomes 0.2 (still shrinking); the next step makes it 0.7, so the ship finishes and
        // becomes invisible.
        if (distToTarget < DistanceToTarget)
        {
            DistanceToTarget = distToTarget;
        }
        else
        {
            IsFinished = true;
            Alpha = 0;
            return;
        }

        AnimationCurve curve = WMShipManager.Holder.alphaCurve;
        // Inside AlphaEffectDistance of an end, alpha comes from the curve at the fraction of that
        // distance; 1 unit from the source with an effect distance of 2 evaluates the curve at
        // 0.5. The source end is checked first, so it wins when both ends are near.
        if (distFromSource < AlphaEffectDistance)
        {
            Alpha = curve.Evaluate(distFromSource/AlphaEffectDistance);
        }
        else if (distToTarget < AlphaEffectDistance)
        {
            Alpha = curve.Evaluate(distToTarget/AlphaEffectDistance);
        }
        else
        {
            Alpha = 1.0f;
        }
    }

    #endregion
}
