namespace GOAP
{
    /// <summary>
    /// This precondition will make character with target pose of type Crouch or Lie to stand up
    /// </summary>
    public class StandUpPrecondition : BasePrecondition<StandUpPrecondition>
    {
        private Character _character;
        private IAttackable _enemy;

        public static StandUpPrecondition Instantiate(Character character, IAttackable enemy = null)
        {
            StandUpPrecondition precondition = Allocate();
            precondition._character = character;
            precondition._enemy = enemy;
            return precondition;
        }

        protected override IAction NextActionInternal
        {
            get
            {
                // Only a living enemy connected to a carriage is a reason to stand up.
                if (_enemy == null || _enemy.Hp <= 0)
                {
                    return null;
                }

                if (_enemy.IsConnectedToCarriage == false)
                {
                    return null;
                }

                if (_character.Pose == ETacticalPointSlotPose.Stand)
                {
                    return null;
                }

                // The cell lookup result is used directly, so the character is expected to be
                // inside a carriage.
                Cell cell = Singleton<CarriageManager>.instance.FindCurrentCell(_character);
                //enemies at the door point are not fighting with shields,
                //but when shot all characters at this point (in doorway)
                //will pass precondition to change pose
                //with this check will make enemies to stand up and draw weapon at disconnected door point
                //when train is not moving they will stay at this point forever
                if (cell.IsDoorPoint == true)
                {
                    return null;
                }

                // prepare to attack
                return Planner.ChangePosAction(_character, ETacticalPointSlotPose.Stand, null);
            }
        }

    }
}
