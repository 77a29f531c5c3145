/*
 * Movement targets for GOAP characters. Each ITarget's Advance takes a distance budget by ref,
 * returns the next position rather than moving anything, and writes back what remains of the
 * budget. CellTarget follows the train's path nodes and keeps the character's ParentId in step
 * with the carriage it enters. The other ITargets move along straight lines. DirectionTarget turns
 * a facing instead, treating its budget as degrees. WaitDestinationCellPrecondition yields a
 * one-frame wait while a destination cell is held by a matching character.
 */
using System;
using NUnit.Framework;
using UnityEngine;
using Random = UnityEngine.Random;

namespace GOAP
{
    /// <summary>
    /// Returns a wait action in one case only: the target cell is held by another character with
    /// the same AI-control flag, and this character already stands on the cell its carriage gives
    /// as nearest empty. Every other case returns null.
    /// </summary>
    public class WaitDestinationCellPrecondition : BasePrecondition<WaitDestinationCellPrecondition>
    {
        private Character _character;
        private Cell _targetCell;


        public static WaitDestinationCellPrecondition Instantiate(Character character, Cell targetCell)
        {
            WaitDestinationCellPrecondition state = Allocate();
            state._character = character;
            state._targetCell = targetCell;
            return state;
        }

        protected override IAction NextActionInternal
        {
            get
            {
                // A free or disabled cell, or one this character itself holds, needs no waiting.
                if (_targetCell != null && _targetCell.IsOccupiedByCharacter() && _targetCell.IsOccupied(_character) == false && _targetCell.IsDisabled == false)
                {
                    var carriage = Singleton<CarriageManager>.instance.GetById(_character.ParentId);
                    if (carriage == null)
                    {
                        return null;
                    }

                    // The carriage picks the empty cell nearest the blocked target. If it finds
                    // none, there is nothing to wait on.
                    var targetCell = carriage.GetNearestEmptyCell(_character, _targetCell);
                    if (targetCell == null)
                    {
                        return null;
                    }

                    var cell = carriage.GetCellForPos(_character.Position);

                    // Waiting applies only once the character is already on that fallback cell.
                    if (cell == targetCell)
                    {
                        var targetCharacter = Singleton<CharacterManager>.instance.GetById(_targetCell.CharacterId);
                        // A missing occupant, or one whose IsAIControlled differs from this
                        // character's, ends the check with null.
                        if (targetCharacter == null ||
                            targetCharacter.IsAIControlled != _character.IsAIControlled)
                        {
                            return null;
                        }

                        // A squared distance of 0.0001 is a distance of 0.01, so the wait starts
                        // only when the character is practically centred on the cell.
                        if (Vector3.SqrMagnitude(cell.Position - _character.Position) <= 0.0001f)
                        {
                            return Planner.WaitOneFrameAction(_character);
                        }
                    }
                }

                return null;
            }
        }
    }


    public class CellTarget : SmartObject<CellTarget>, ITarget
    {
        private Character _character;
        private Cell _targetCell;
        private readonly Train.PathNode[] _path = new Train.PathNode[32];

        public static CellTarget Instantiate(Character character, Cell targetCell)
        {
            var move = Allocate();
            move._character = character;
            move._targetCell = targetCell;
            return move;
        }

        public Vector3 Advance(ref float deltaDist)
        {
            // The path is rebuilt from the character's current cell on every call, not cached.
            int nodesCount = Train.userTrain.BuildPath(_character, _targetCell, _path);

            Vector3 currentPosition = _character.Position;
            int i = 0;

            // Spends deltaDist leg by leg. Example: with a budget of 3 and legs of 2 and 4, the
            // first node is reached with 1 left. The character then moves a quarter of the second
            // leg and the budget becomes 0. If the nodes run out first, the leftover stays in
            // deltaDist. With zero nodes, the current position comes back unchanged.
            while (deltaDist > 0 && i < nodesCount)
            {
                var node = _path[i++];

                Vector3 nodePosition = node.provider.Position;
                var distToNode = (nodePosition - currentPosition).magnitude;

                // A partial leg still switches ParentId to the node's carriage, so the character
                // belongs to the next carriage as soon as it heads toward that node.
                if (deltaDist < distToNode)
                {
                    currentPosition = Vector3.Lerp(currentPosition, nodePosition, deltaDist / distToNode);
                    deltaDist = 0;
                    UpdateParentId(node);
                }
                else
                {
                    deltaDist -= distToNode;
                    currentPosition = nodePosition;
                    UpdateParentId(node);
                }
            }

            return currentPosition;
        }

        /// <summary>
        /// The old carriage hears CheckLeaveDriver before ParentId changes, and the new one hears
        /// CheckEnterDriver after. Each call happens only if that carriage exists and is not
        /// removed. A negative old ParentId, or no CarriageManager, skips both calls and just
        /// assigns the id.
        /// </summary>
        private void UpdateParentId(Train.PathNode node)
        {
            if (_character.ParentId != node.parentId)
            {
                if (_character.ParentId >= 0 && Singleton<CarriageManager>.instance != null)
                {
                    Carriage oldCarriage = Singleton<CarriageManager>.instance.GetById(_character.ParentId);
                    if (oldCarriage != null && !oldCarriage.IsRemoved)
                        oldCarriage.CheckLeaveDriver(_character);
                    _character.ParentId = node.parentId;
                    Carriage newCarriage = Singleton<CarriageManager>.instance.GetById(_character.ParentId);
                    if (newCarriage != null && !newCarriage.IsRemoved)
                        newCarriage.CheckEnterDriver(_character);
                }
                else
                {
                    _character.ParentId = node.parentId;
                }
            }
        }

        public override string ToString()
        {
            var pos = _targetCell.Position;
            return string.Format("To Cell: CR({0},{1}) XZ({2:F2},{3:F2}) ",
                _targetCell.column,
                _targetCell.row,
                pos.x, pos.z);
        }

        public float Distance
        {
            get { return Vector3.Distance(_character.Position, _targetCell.Position); }
        }

        public Vector3 Position
        {
            get { return _targetCell.Position; }
        }
    }

    public class CharacterTarget : SmartObject<CharacterTarget>, ITarget
    {
        private Character _character;
        private Character _target;


        public static CharacterTarget Instantiate(Character character, Character target)
        {
            var to = Allocate();
            to._character = character;
            to._target = target;
            return to;
        }

        public Vector3 Advance(ref float deltaDist)
        {
            // Chasing a character first gives up the cell this one occupies on the train.
            if (_character.IsConnectedToCarriage)
            {
                Train.userTrain.ReleaseOccupiedCell(_character);
            }

            var dist = deltaDist;
            var candPos = _character.Position;
            var targetPos = _target.Position;
            float distance = Vector3.Distance(candPos, targetPos);
            // Example: with a budget of 5 and a distance of 3, it returns the target's position
            // and leaves 2. With a budget of 1 and a distance of 4, it moves a quarter of the way
            // and leaves 0.
            if (dist > distance)
            {
                deltaDist = dist - distance;
                return targetPos;
            }
            deltaDist = 0;
            var resultPos = Vector3.Lerp(candPos, targetPos, dist / distance);
            return resultPos - candPos + _character.Position;
        }

        public override string ToString()
        {
            var candPos = _character.Position;
            var targetPos = _target.Position;
            return string.Format("To Character: CR({0:F2},{1:F2}) XZ({2:F2},{3:F2}) ",
                candPos.x,
                candPos.z,
                targetPos.x,
                targetPos.z);
        }

        public float Distance
        {
            get { return Vector3.Distance(_character.Position, _target.Position); }
        }

        public Vector3 Position
        {
            get { return _target.Position; }
        }
    }

    /// <summary>
    /// Built with new rather than Allocate. Advance returns a direction, not a position.
    /// </summary>
    public class DirectionTarget
    {
        private readonly IMovable _subject;
        private readonly IPositionProvider _target;
        private readonly float _actionAngle;


        public DirectionTarget(IMovable obj, IPositionProvider target, float actionAngle)
        {
            _subject = obj;
            _target = target;
            _actionAngle = actionAngle;
        }

        public static bool ShouldRotate(IMovable obj, Vector3 toPosition, float actionAngle)
        {
            float differenceWithActionAngle;
            Vector3 axis;
            float closestAngle;

            return ShouldRotate(obj, toPosition, actionAngle, out differenceWithActionAngle, out axis, out closestAngle);
        }

        public static bool ShouldRotate(IMovable obj, Vector3 toPosition, float actionAngle,
            out float differenceWithActionAngle,
            out Vector3 axis, out float closestAngle, bool yAxisRestriction = true)
        {
            // With yAxisRestriction, both vectors are flattened onto the XZ plane, so only the
            // horizontal turn counts.
            Vector3 tempVector = toPosition - obj.Position;

            if (yAxisRestriction)
                tempVector.y = 0;

            tempVector.Normalize();

            Vector3 direction = obj.Direction;

            if (yAxisRestriction)
                direction.y = 0;

            direction.Normalize();

            float difference = tempVector.sqrMagnitude; //Ищем разницу, чтоб понять, туда мы пытаемся пойти, или нет
            axis = DefaultConstants.DefaultRotationAxis;

            // Normalize turns a vector too short to normalise into zero. A target at the subject's
            // own position therefore gives 0 here and no rotation.
            if (MathHelper.IsFloatNotNull(difference))
            {
                //Проверяем достигли мы нужного угла или нет

                float dotResult = Vector3.Dot(tempVector, direction);

                if (dotResult < -1)
                    dotResult = -1; //Иногда выходит за пределы +-1, что плохо
                else if (dotResult > 1)
                    dotResult = 1;

                // The angle is in degrees. Rotation is needed only beyond half the action angle
                // plus 0.1 degree. Example: actionAngle 30 gives 15. At 40 degrees off it returns
                // true with differenceWithActionAngle 25 and closestAngle 40. At 15.05 degrees off
                // it returns false.
                float currentAngle = Mathf.Acos(dotResult) * Mathf.Rad2Deg;
                float halfCloseAngle = actionAngle * 0.5f;
                if (currentAngle > 0.1f + halfCloseAngle)
                {
                    differenceWithActionAngle = currentAngle - halfCloseAngle;
                    closestAngle = currentAngle;
                    return true;
                }
            }

            axis = Vector3.zero;
            differenceWithActionAngle = 0;
            closestAngle = 0;
            return false;
        }

        /// <summary>
        /// Here dist is a rotation budget in degrees. It is reduced by the angle turned, and the
        /// rest is written back.
        /// </summary>
        public Vector3 Advance(ref float dist, bool yAxisRestriction = true)
        {
            float differenceWithActionAngle;
            float closestAngle;
            Vector3 axis;

            Vector3 targetPosition = _target.Position;
            Vector3 position = _subject.Position;

            if (yAxisRestriction)
                targetPosition.y = position.y;

            if (ShouldRotate(_subject, targetPosition, _actionAngle, out differenceWithActionAngle, out axis,
                out closestAngle, yAxisRestriction))
            {
                Vector3 targetDirection = (targetPosition - position).normalized;

                // Falls back to 15 when no SpecialModifiersCharacter.Context is set.
                float maxAngleRotInstantly =
                    SpecialModifiersCharacter.Context == null
                    ? 15
                    : SpecialModifiersCharacter.Context.maxAngleForInstantRotation;

                // Below this threshold, the target direction is returned outright and dist is not
                // spent.
                if (differenceWithActionAngle < maxAngleRotInstantly * Mathf.Deg2Rad)
                {
                    return targetDirection;
                }

                // Example: closestAngle 40, differenceWithActionAngle 25. With dist 10, the turn
                // is capped at 10, dist becomes 0 and the slerp fraction is 10/40 = 0.25. With
                // dist 30, the full 25 is turned and dist becomes 5. The fraction 25/40 = 0.625
                // then leaves the facing 15 degrees off, the edge of a 30-degree action angle.
                float maxRotationAngleOfPersonInDeg = Mathf.Abs(closestAngle);
                float diff = dist - differenceWithActionAngle;

                if (diff < 0)
                {
                    differenceWithActionAngle = dist;
                    dist = 0;
                }
                else
                {
                    dist = diff;
                }

                Vector3 currentDirection = _subject.Direction;
                Vector3 direction = currentDirection;

                // The target direction is scaled to the flattened facing's length, so the slerp
                // keeps that length. The original y is restored afterwards.
                if (yAxisRestriction)
                {
                    direction.y = 0;
                    targetDirection *= direction.magnitude;
                }

                direction = Vector3.Slerp(direction, targetDirection, differenceWithActionAngle / maxRotationAngleOfPersonInDeg);

                if (yAxisRestriction)
                    direction.y = currentDirection.y;

                return direction;
            }

            // Already inside the action angle: the facing and dist are left unchanged.
            return _subject.Direction;
        }

        public override string ToString()
        {
            var candPos = _target.Position;
            var angle = Vector3.Angle(_subject.Direction, (candPos - _subject.Position).normalized);
            return string.Format("To Position: XZ({0:F2},{1:F2}) Angle({2:F2})", candPos.x, candPos.z, angle);
        }

        public Vector3 Position
        {
            get { return _target.Position; }
        }
    }

    public class FixedTarget : SmartObject<FixedTarget>, ITarget
    {
        private IMovable _character;
        private Vector3 _target;

        public static FixedTarget Instantiate(IMovable person, Vector3 target)
        {
            var to = Allocate();
            to._character = person;
            to._target = target;
            return to;
        }

        public Vector3 Advance(ref float deltaDist)
        {
            var dist = deltaDist;
            var candPos = _character.Position;
            float distance = Vector3.Distance(candPos, _target);
            // Strict comparison. When the budget equals the distance exactly, the lerp with t = 1
            // lands on the target and deltaDist becomes 0.
            if (dist > distance)
            {
                deltaDist = dist - distance;
                return _target;
            }

            deltaDist = 0;
            return Vector3.Lerp(candPos, _target, dist / distance);
        }

        public override string ToString()
        {
            return string.Format("To Position: XZ({0:F2},{1:F2}) ", _target.x, _target.z);
        }

        public float Distance
        {
            get { return Vector3.Distance(_character.Position, _target); }
        }

        public Vector3 Position
        {
            get { return _target; }
        }
    }

    public class GlobalCellTarget : SmartObject<GlobalCellTarget>, ITarget
    {
        private Character _character;
        private Cell _cell;
        private Vector3 _target;

        public static GlobalCellTarget Instantiate(Character character, Cell cell, float maxDistToMove)
        {
            var move = Allocate();
            move._character = character;
            move._cell = cell;
            Vector3 pos = move._character.Position;
            // The aim point is the cell position plus a unit vector built from x 0, the
            // character's y and the z difference to the cell.
            Vector3 vectorToCell = new Vector3(0, pos.y, pos.z - cell.Position.z).normalized;
            move._target = move._cell.Position + vectorToCell;
            return move;
        }

        public Vector3 Advance(ref float deltaDist)
        {
            Passed += deltaDist;

            Vector3 candPos = _character.Position;
            float distance = Vector3.Distance(candPos, _target);


            float realDist = 0;
            float realCompleteDist = deltaDist;
            // The step is capped at the distance to the aim point, and the rest goes back in
            // deltaDist. The move itself runs along the character's current Direction, not toward
            // the aim point. Example: with a distance of 2 and a budget of 5, it moves Direction
            // times 2 and leaves 3.
            if (deltaDist >= distance)
            {
                realDist = deltaDist - distance;
                realCompleteDist = distance;
            }

            Vector3 pos = candPos + _character.Direction * realCompleteDist;

            deltaDist = realDist;
            return pos;
        }

        private float Passed { get; set; }

        public override string ToString()
        {
            Vector3 pos = _cell.Position;
            return string.Format("To Cell: CR({0},{1}) XZ({2:F2},{3:F2}) ",
                _cell.column,
                _cell.row,
                pos.x, pos.z);
        }

        public float Distance
        {
            get { return Vector3.Distance(_character.Position, _target); }
        }

        public Vector3 Position
        {
            get { return _cell.Position; }
        }
    }

    public class PatrolTarget : SmartObject<PatrolTarget>, ITarget
    {
        private Character _character;
        private Vector3 _destPos;


        public static PatrolTarget Instantiate(Character character)
        {
            var to = Allocate();
            to._character = character;
            // The first destination is chosen once, from the character's starting position.
            to._destPos = to.DestPos;
            return to;
        }

        private Vector3 DestPos
        {
            get
            {
                var trainLength = Train.userTrain.Length;
                var candPos = _character.Position;
                var carriageWidth = Train.userTrain.CarriagesCount == 0
                    ? 0
                    : trainLength / Train.userTrain.CarriagesCount;
                // Slots are Length / CarriagesCount wide, and the (int) cast truncates toward
                // zero. An index of 0 or more steps down, one at or below -CarriagesCount steps
                // up, and anything between moves randomly by one. Example with width 40: x = -100
                // gives -3, then -4 or -2, so x = -140 or -60. x = 10 gives 0, then -1, so x =
                // -20.
                var carriageNum = (int) (candPos.x / carriageWidth - 0.5f);
                if (carriageNum >= 0)
                    carriageNum--;
                else if (carriageNum <= -Train.userTrain.CarriagesCount)
                    carriageNum++;
                else
                {
                    var rand = Random.Range(0, 2);
                    carriageNum += rand == 0 ? -1 : 1;
                }

                candPos.x = carriageWidth * (carriageNum + 0.5f);
                return candPos;
            }
        }

        private float Passed { get; set; }

        public Vector3 Advance(ref float deltaDist)
        {
            Passed = deltaDist;
            var candPos = _character.Position;
            var distance = Vector3.Distance(candPos, _destPos);

            // The whole budget is always consumed, even when the destination is passed.
            deltaDist = 0;

            // On overshoot, the old destination is returned. A new one is picked from the
            // character's position before this step, so the patrol moves on to a neighbouring
            // slot.
            if (Passed > distance)
            {
                var tempPos = _destPos;
                _destPos = DestPos;
                return tempPos;
            }

            return Vector3.Lerp(candPos, _destPos, Passed / distance);
        }

        public override string ToString()
        {
            return string.Format("To Position: XZ({0:F2},{1:F2}) ", _destPos.x, _destPos.z);
        }

        public float Distance
        {
            get { return Vector3.Distance(_character.Position, _destPos); }
        }

        public Vector3 Position
        {
            get { return _destPos; }
        }
    }
}
