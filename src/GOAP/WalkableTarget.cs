/*
 * Moves an IMovable along a fixed array of IWalkable points, spending one distance budget per
 * call. Instantiate fills the target that Allocate returns, either from arguments or as a copy of
 * another target. Each Advance starts from the movable's current position and heads for the point
 * at NextPointIndex. It passes every point the budget can reach and returns the new position,
 * handing back any unspent distance through its ref parameter. With a data holder, Advance also
 * keeps MiniGameData in step with the current segment. The caller must apply the returned position
 * to the movable, since the next call measures from there.
 */
using UnityEngine;

namespace GOAP
{
    /// <summary>
    /// Target that consists of a list of walkable points
    /// </summary>
    public class WalkableTarget : SmartObject<WalkableTarget>, ITarget, IPositionProvider
    {
        private IMovable _movable;
        private IMiniGameDataHoldable _dataHolder;

        private IWalkable[] _path;
        /// <summary>
        /// Index of the point being walked toward. Once it equals the path length the walk is
        /// finished, and Position and ToString fall back to the movable's own position.
        /// </summary>
        private int _nextPointIndex = 0;
        /// <summary>
        /// The budget handed to the latest Advance call, recorded before any of it is spent.
        /// </summary>
        private float _lastPassedDelta = 0;
        private float _distance = float.MaxValue; //Remaining distance to Move

        //Mini Game Data

        /// <summary>
        /// Distance from previous to next node at the moment when the next node is chosen
        /// </summary>
        private float _nextNodeStartDistance = -1;

        /// <summary>
        /// Already passed distance from previous node to the next
        /// </summary>
        private float _nextNodeDistance = 0;
        // Mini Game Data end

        public WalkableTarget()
        {
        }

        /// <summary>
        /// Every field is assigned here, so nothing depends on the state of the instance Allocate
        /// returns. The distance is only stored and exposed through Distance; Advance does not read
        /// it.
        /// </summary>
        public static WalkableTarget Instantiate(IMovable movable, IWalkable[] path, float distance = float.MaxValue, IMiniGameDataHoldable dataHolder = null)
        {
            WalkableTarget target = WalkableTarget.Allocate();
            target._movable = movable;
            target._path = path;
            target._dataHolder = dataHolder;
            target._nextPointIndex = 0;
            target._lastPassedDelta = 0f;
            target._distance = distance;

            //Mini Game Data
            target._nextNodeStartDistance = -1;
            target._nextNodeDistance = 0;

            return target;
        }

        /// <summary>
        /// Copies progress as well, so the copy resumes at the same point and segment fraction as
        /// the source. The path array reference is shared, not duplicated.
        /// </summary>
        public static WalkableTarget Instantiate(WalkableTarget source)
        {
            WalkableTarget target = WalkableTarget.Allocate();

            target._movable = source._movable;
            target._path = source._path;
            target._dataHolder = source._dataHolder;
            target._nextPointIndex = source._nextPointIndex;
            target._lastPassedDelta = source._lastPassedDelta;
            target._distance = source._distance;

            //Mini Game Data
            target._nextNodeStartDistance = source._nextNodeStartDistance;
            target._nextNodeDistance = source._nextNodeDistance;

            return target;
        }

        public IMiniGameDataHoldable DataHolder
        {
            get { return _dataHolder; }
        }

        public IMovable Movable
        {
            get { return _movable; }
        }

        public IWalkable[] Path
        {
            get { return _path; }
        }

        public int NextPointIndex
        {
            get { return _nextPointIndex; }
            // Setting this skips ahead: the next Advance heads straight from the current position
            // to that point.
            set { _nextPointIndex = value; }
        }

        public float LastPassedDelta
        {
            get { return _lastPassedDelta; }
        }

        public float Distance
        {
            get { return _distance; }
        }

        public Vector3 Position
        {
            get
            {
                return (_nextPointIndex < _path.Length) ? _path[_nextPointIndex].GetWorldPosition() : _movable.Position;
            }
        }

        #region Mini Game Data Properties
        public float NextNodeStartDistance
        {
            get { return _nextNodeStartDistance; }
        }

        public float NextNodeDistance
        {
            get { return _nextNodeDistance; }
        }
        #endregion

        /// <summary>
        /// Calculate new position according to delta movement
        /// </summary>
        /// <param name="deltaDist">In n-->out remaining distance to move</param>
        /// <returns>new position</returns>
        public Vector3 Advance(ref float deltaDist)
        {
            Vector3 currPos = _movable.Position;
            int pathSize = _path.Length;
            // Stored before the loop spends deltaDist, so LastPassedDelta reports the requested
            // budget even when part of it is handed back.
            _lastPassedDelta = deltaDist;

            MiniGameData miniGameData = (_dataHolder != null) ? _dataHolder.MiniGameData : null;

            do
            {
                // Past the last point, the loop stops with deltaDist still holding the unspent
                // budget that the caller receives.
                if (_nextPointIndex >= pathSize)
                    break;

                IWalkable nextPoint = _path[_nextPointIndex];
                Vector3 nextPointPos = nextPoint.GetWorldPosition();

                float distToNext = (nextPointPos - currPos).magnitude;

                //Mini Game Data start
                if (miniGameData != null)
                {
                    // A new segment starts when the next point differs from the one MiniGameData
                    // holds, or right after a point was reached (start distance reset to -1). The
                    // distance at that moment becomes the divisor for PassedSegmentPart.
                    if (nextPoint.Id != miniGameData.NextNodeId || _nextNodeStartDistance < 0)
                    {
                        miniGameData.SetNextNode(nextPoint);

                        _nextNodeStartDistance = distToNext;
                        _nextNodeDistance = 0;
                    }
                }
                //Mini Game Data end

                float alpha = deltaDist;

                // A negative restDist means the budget reaches beyond this point. Example: from
                // the origin toward (1,0,0) with deltaDist 1.5, distToNext is 1 and restDist is
                // -0.5. If the two are exactly equal, the else branch runs instead: the movable
                // lands on the point with t = 1, but the index stays, and the point is passed on
                // the next call.
                float restDist = distToNext - deltaDist;

                //We passed current goal or current goal is at same position
                if ((restDist < 0) || (distToNext <= 0 && deltaDist <= 0))
                {
                    // alpha becomes exactly distToNext, so the Lerp below lands on the point (t =
                    // 1). In the example, 0.5 is carried on to the next point.
                    alpha = deltaDist + restDist;

                    _nextPointIndex++;

                    //Mini Game Data start
                    if (miniGameData != null)
                    {
                        miniGameData.SetCurrentNode(nextPoint);
                        _nextNodeStartDistance = -1; //No more movement between two nodes
                        // Below, a point at zero distance skips the Lerp, which would otherwise
                        // divide by zero. The do-while condition is still tested, so a spent
                        // budget ends the loop.
                        miniGameData.PassedSegmentPart = 1;
                    }
                    //Mini Game Data end

                    if (distToNext <= 0)
                        continue;
                }
                else
                {
                    //Mini Game Data start
                    if (miniGameData != null)
                    {
                        _nextNodeDistance += alpha;
                        // Fraction of the segment covered so far. Example: with a start distance
                        // of 4, steps of 1 give 0.25 and then 0.5.
                        miniGameData.PassedSegmentPart = _nextNodeDistance / _nextNodeStartDistance;
                    }
                    //Mini Game Data end
                }

                // Inside a segment, t = alpha / distToNext. Example: a budget of 0.5 toward a
                // point 1 away moves halfway and leaves deltaDist at 0, ending the loop.
                currPos = Vector3.Lerp(currPos, nextPointPos, alpha / distToNext);
                deltaDist -= alpha;
            }
            while (deltaDist > 0);

            return currPos;
        }

        public override string ToString()
        {
            Vector3 pos = (_nextPointIndex < _path.Length) ? _path[_nextPointIndex].GetWorldPosition() : _movable.Position;

            return string.Format("To Intermediate Position: XYZ({0:F2},{1:F2},{2:F2}) ", pos.x, pos.y, pos.z);
        }

        /// <summary>
        /// Empty body, so Release on this target never reaches SmartObject's Release; only
        /// BaseRelease does.
        /// </summary>
        public override void Release()
        {
            //VERY IMPORTANT!!!!
        }

        /// <summary>
        /// Passes through to SmartObject's Release, which the Release override above does not call.
        /// </summary>
        public void BaseRelease()
        {
            base.Release();
        }
    }
}
