/*
 * Moves a character across a carriage joint to a destination cell. Each step looks up the carriage
 * the character currently belongs to via ParentId and passes the cell under the character's
 * position to Character.ChangeCarriage, along with the joint and the destination. Leftover time
 * from that call ends the action, and the path is drawn green toward the joint.
 */
using UnityEngine;

namespace GOAP
{
    public class ChangeCarriage : BaseAction<ChangeCarriage>
    {
        private CarriageJoint _joint;
        private Cell _destinationCell;

        public static ChangeCarriage Instantiate(Character character, CarriageJoint joint, Cell destinationCell)
        {
            ChangeCarriage action = SmartObject<ChangeCarriage>.Allocate();
            action.Init(character);
            action._joint = joint;
            action._destinationCell = destinationCell;

            return action;
        }

        protected override float Process(float dt)
        {
            Carriage currentCarriage = CarriageManager.instance.GetById(_character.ParentId);
            return _character.ChangeCarriage(dt, _joint, currentCarriage.GetCellForPos(_character.Position), _destinationCell);
        }

        public override string DebugContextInformation()
        {
            return base.DebugContextInformation() +
                   string.Format("Current_carriage_ID({0}), Joint_head_ID({1}), Joint_tail_ID({2})",
                       CarriageManager.instance.GetById(_character.ParentId).Id, _joint.HeadCarriage.Id,
                       _joint.TailCarriage.Id);
        }

        public override bool UpdatePath()
        {
            _character.Target = _joint.Position;
            _character.PathColor = Color.green;
            return true;
        }
    }
}
