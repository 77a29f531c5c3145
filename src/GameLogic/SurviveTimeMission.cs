/*
 * Completes once the train clock reaches the surviveTime from the context, and fails only when
 * there is no user train.
 */
using UnityEngine;

namespace GameLogic
{
	public class SurviveTimeMission : BaseMission
	{
		private float _timeToSurvive;

		protected SurviveTimeMission() : base(EMissionType.SurviveTime)
		{
		}

		public static SurviveTimeMission Create()
		{
			return new SurviveTimeMission();
		}

		protected override bool IsCompleteInternal()
		{
			if(this.State == BaseState.Factory.MissionComplete)
			{
				return true;
			}

			// Compared with the absolute train time, not an offset from init: a surviveTime of 60
			// completes at train time 60 even if init ran at 50.
			bool lifeTime = _timeToSurvive <= Train.userTrain.time;

			// Shown with one decimal and not clamped, so it goes negative once time passes the
			// target.
			MissionCaption = (_timeToSurvive - Train.userTrain.time).ToString("F1") + " seconds left";

			if(lifeTime)
			{
				this.State = BaseState.Factory.MissionComplete;
			}
			return lifeTime;
		}

		protected override bool IsFailedInternal()
		{
			//We didn't use train objective, at least, train should not be null
			return Train.userTrain == null;
		}

		public override Sprite Icon
		{
			get { return null; }
		}

		protected override void InitWithContextInternal(MissionContext context)
		{
			_timeToSurvive = context.surviveTime;
		}
	}
}
