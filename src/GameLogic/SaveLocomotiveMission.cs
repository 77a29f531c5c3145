/*
 * Passes while the user train has a locomotive and fails once it has none. The failure sticks
 * through an early return, while success is re-checked and sets MissionSatisfied each time.
 */
using UnityEngine;

namespace GameLogic
{
	public class SaveLocomotiveMission : BaseMission
	{
		protected SaveLocomotiveMission() : base(EMissionType.SaveLocomotive)
		{
		}

		public static SaveLocomotiveMission Create()
		{
			return new SaveLocomotiveMission();
		}

		protected override bool IsCompleteInternal()
		{
			bool success = Train.userTrain.Locomotive != null;
			if(success)
			{
				this.State = BaseState.Factory.MissionSatisfied;
			}

			return success;
		}

		protected override bool IsFailedInternal()
		{
			if(this.State == BaseState.Factory.MissionFailed)
			{
				return true;
			}

			bool locomotive = Train.userTrain.Locomotive == null;
			if(locomotive)
			{
				this.State = BaseState.Factory.MissionFailed;
			}

			return locomotive;
		}

		public override Sprite Icon
		{
			get { return null; }
		}

		protected override void InitWithContextInternal(MissionContext context)
		{
		}
	}
}
