/*
 * Moves an entity through a graph of WaypointNode links, choosing the next link at random each
 * time a node is reached. Instantiate picks the first link uniformly among the start node's links,
 * and marks the target over when there are none. Advance spends a budget from the entity's current
 * position. On reaching a link's node, it draws the following link weighted by prob among links
 * whose minTrainSizeToUse fits the user train's carriage count. It stops when the budget ends
 * inside a segment or no link is usable. Like WalkableTarget, it updates an optional holder's
 * MiniGameData, and the caller must apply the returned position to the entity.
 */
using System;
using UnityEngine;

namespace GOAP
{
    public class WaypointTarget : SmartObject<WaypointTarget>, ITarget, IPositionProvider
    {
        /// <summary>
        /// Advance reads its Position at the start of every call, so the caller must move it to the
        /// returned position between calls.
        /// </summary>
        public IPositionProvider entity;
        /// <summary>
        /// Link currently being walked; its node is the goal. It stays null only when the start
        /// node had no links.
        /// </summary>
        private WaypointLink _link = null;
        /// <summary>
        /// Limit on Passed. Once Passed exceeds it, the next Advance returns the entity position
        /// and resets Passed to 0.
        /// </summary>
        private float _distToMove;
        private IMiniGameDataHoldable _dataHolder;

        // Mini Game Data
        /// <summary>
        /// Distance from previous to next node at the moment when the next node is chosen
        /// </summary>
        private float _nextNodeStartDistance = -1;

        /// <summary>
        /// Already passed distance from previous node to the next
        /// </summary>
        private float _nextNodeDistance = 0;
        // Mini Game Data end

        public static WaypointTarget Instantiate(IPositionProvider entity, WaypointNode waypointNode, float distToMove = float.MaxValue, IMiniGameDataHoldable dataHolder = null)
        {
            WaypointTarget target = WaypointTarget.Allocate();
            target.entity = entity;
            target._link = null;
            target.IsOver = false;
            target._distToMove = distToMove;

            //Mini Game Data start
            target._nextNodeDistance = 0;
            target._nextNodeStartDistance = -1;
            //Mini Game Data end

            if (waypointNode.next != null && waypointNode.next.Count > 0)
            {
                // This first choice ignores both prob and minTrainSizeToUse. Random.Range with int
                // arguments excludes the upper bound, so every index from 0 to Count-1 can be
                // drawn.
                target._link = waypointNode.next[UnityEngine.Random.Range(0, waypointNode.next.Count)];
            }
            else
            {
                // With no link, every Advance returns the entity's position unchanged.
                target.IsOver = true;
            }

            target._dataHolder = dataHolder;
            return target;
        }

        private Vector3 EntityPosition
        {
            get
            {
                return entity.Position;
            }
        }

        public Vector3 Advance(ref float deltaDist)
        {
            // Checked before Passed grows, so the step that crosses _distToMove still moves and
            // only the following call stops. That call returns the entity position and leaves
            // deltaDist untouched.
            if (Passed > _distToMove || _link == null)
            {
                Passed = 0;
                return EntityPosition;
            }

            //Mini Game Data start
            MiniGameData miniGameData = (_dataHolder != null) ? _dataHolder.MiniGameData : null;
            //Mini Game Data end

            Passed += deltaDist;

            Vector3 currentPos = EntityPosition;
            while (true)
            {
                WaypointNode goal = _link.node;
                Vector3 goalPos = goal.GetWorldPosition();

                // On the first pass this is measured from the entity position. After a node is
                // reached, it is measured from that node to the newly chosen goal.
                float segmentLength = Vector3.Distance(currentPos, goalPos);

                //Mini Game Data start
                if (miniGameData != null)
                {
                    if (goal.Id != miniGameData.NextNodeId || _nextNodeStartDistance < 0)
                    {
                        miniGameData.SetNextNode(goal);
                        _nextNodeStartDistance = segmentLength;
                        _nextNodeDistance = 0;
                    }
                }
                //Mini Game Data end

                if (deltaDist > segmentLength)
                {
                    // The comparison above is strict. A budget exactly equal to segmentLength
                    // stays in the segment with t = 1, landing on the goal, and the next link is
                    // chosen on a later call.
                    currentPos = goalPos;

                    //Mini Game Data start
                    if (miniGameData != null)
                    {
                        miniGameData.SetCurrentNode(goal);
                        _nextNodeStartDistance = -1; //No more movement between two nodes
                        miniGameData.PassedSegmentPart = 1;
                    }
                    //Mini Game Data end

                    deltaDist -= segmentLength;

                    // Returning here leaves the unspent budget in deltaDist. Example: a 1-unit
                    // segment and a budget of 1.5 return the end node with deltaDist at 0.5.
                    if (_link.node.next.Count == 0)
                    {
                        IsOver = true;
                        return currentPos;
                    }

                    float seed = UnityEngine.Random.value;
                    float cumulativeProb = 0;

                    // Global train state: Train.userTrain must exist before Advance reaches a node
                    // that has outgoing links.
                    int userTrainSize = Train.userTrain.CarriagesCount;

                    // Only links usable by a train of this size count toward the weight total. If
                    // none qualify, or their weights sum to 0 or less, the walk ends at the
                    // reached node.
                    float suitableProbSum = 0;
                    foreach (WaypointLink suitableLink in _link.node.next)
                    {
                        if (suitableLink.minTrainSizeToUse <= userTrainSize)
                        {
                            suitableProbSum += suitableLink.prob;
                        }
                    }

                    if (suitableProbSum <= 0)
                    {
                        IsOver = true;
                        return currentPos;
                    }

                    // Scaling the uniform seed by the total means the suitable weights need not
                    // sum to 1. Example: suitable weights 0.2 and 0.6 total 0.8, and a seed of 0.5
                    // becomes 0.4. The first cumulative value, 0.2, is below 0.4, but the second,
                    // 0.8, is not, so the second link is taken.
                    seed *= suitableProbSum;

                    foreach (WaypointLink next in _link.node.next)
                    {
                        if (next.minTrainSizeToUse > userTrainSize)
                            continue;

                        cumulativeProb += next.prob;
                        if (seed <= cumulativeProb)
                        {
                            _link = next;
                            break;
                        }
                    }

                    // Walks the newly chosen link with the remaining budget.
                    continue;
                }

                //Mini Game Data start
                if (miniGameData != null)
                {
                    _nextNodeDistance += deltaDist;
                    // A zero start distance reports the segment as fully covered instead of
                    // dividing by zero.
                    miniGameData.PassedSegmentPart = _nextNodeStartDistance > 0 ? _nextNodeDistance / _nextNodeStartDistance : 1;
                }
                //Mini Game Data end

                currentPos = Vector3.Lerp(currentPos, goalPos, segmentLength > 0 ? deltaDist / segmentLength : 1f);

                // The whole remaining budget was spent inside this segment.
                deltaDist = 0;

                break;
            }

            Passed -= deltaDist;

            return currentPos;
        }

        public float Distance
        {
            get { return _distToMove; }
        }

        public UnityEngine.Vector3 Position
        {
            // Goal of the current link, or the entity's own position when there is no link.
            get { return _link != null ? _link.node.GetWorldPosition() : EntityPosition; }
        }

        /// <summary>
        /// Sum of the budgets passed to Advance since the last reset. This includes any part handed
        /// back unspent when the walk ended.
        /// </summary>
        public float Passed { get; private set; }

        /// <summary>
        /// Set when the start node has no links, or when a reached node has no outgoing links or
        /// none with positive usable weight.
        /// </summary>
        public bool IsOver { get; protected set; }

        public override string ToString()
        {
            Vector3 pos = Position;
            return string.Format("To Intermediate Position: XYZ({0:F2},{1:F2},{2:F2}) ", pos.x, pos.y, pos.z);
        }

        /// <summary>
        /// Empty body, so SmartObject's Release is reached only through BaseRelease.
        /// </summary>
        public override void Release()
        {
            //VERY IMPORTANT!!!!
        }

        public void BaseRelease()
        {
            base.Release();
        }

    }
}
