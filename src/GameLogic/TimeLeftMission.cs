/*
 * Sets a deadline at init, the context's maxMissionTime past the current train time. It shows the
 * remaining time as the caption and fails for good once the train time passes the deadline.
 */
using UnityEngine;

namespace GameLogic
{
	public class TimeLeftMission : BaseMission
	{
		private float _maxTime;

		protected TimeLeftMission() : base(EMissionType.TimeLeftMission)
		{
		}

		public static TimeLeftMission Create()
		{
			return new TimeLeftMission();
		}

		public override Sprite Icon
		{
			get { return null; }
		}

		protected override void InitWithContextInternal(MissionContext context)
		{
			_maxTime = context.maxMissionTime + Train.userTrain.time;
		}

		protected override bool IsCompleteInternal()
		{
			var timeLeft = _maxTime - Train.userTrain.time;
			MissionCaption = UIHelper.TimeToString(timeLeft, true, default(Color));

			// Reports complete while State is still in progress; after failure it returns false.
			if (this.State == BaseState.Factory.MissionInProgress)
			{
				return true;
			}

			return false;
		}

		protected override bool IsFailedInternal()
		{
			if(this.State == BaseState.Factory.MissionFailed)
			{
				return true;
			}

			if(Train.userTrain.time > _maxTime)
			{
				this.State = BaseState.Factory.MissionFailed;
				return true;
			}

			return false;
		}
	}
}
