/*
 * Requires the train to cover a distance within a time limit, both given relative to the moment of
 * init. Each completion check refreshes a two-line caption with the miles and seconds remaining.
 * Success and failure use strict, opposite time comparisons.
 */
using UnityEngine;

namespace GameLogic
{
	public class ReachPlaceDuringTimeMission : BaseMission
	{
		private float _expectedDistance;
		private float _maxTime;

		protected ReachPlaceDuringTimeMission() : base(EMissionType.ReachPlaceDuringTime)
		{
		}

		public static ReachPlaceDuringTimeMission Create()
		{
			return new ReachPlaceDuringTimeMission();
		}

		public override Sprite Icon
		{
			get { return null; }
		}

		protected override void InitWithContextInternal(MissionContext context)
		{
			// Targets become absolute: e.g. 2 miles from a train at 5 miles gives 7, and 10
			// seconds from time 3 gives 13.
			_expectedDistance = context.expectedMileDistance + Train.userTrain.MilesFromStart;
			_maxTime = context.maxMissionTime + Train.userTrain.time;
		}

		protected override bool IsCompleteInternal()
		{
			if(this.State == BaseState.Factory.MissionComplete)
			{
				return true;
			}

			float expectedTime = _expectedDistance - Train.userTrain.MilesFromStart;
			// Clamped so the caption never shows negative miles; the seconds part is not clamped.
			if(expectedTime < 0f)
			{
				expectedTime = 0f;
			}

			MissionCaption = expectedTime.ToString("F2") + " mi left\n" + (_maxTime - Train.userTrain.time).ToString("F1") + "s left";

			if(_expectedDistance <= Train.userTrain.MilesFromStart && Train.userTrain.time < _maxTime)
			{
				this.State = BaseState.Factory.MissionComplete;
				return true;
			}

			// Any check that does not complete sets State back to in progress, including after a
			// failure.
			this.State = BaseState.Factory.MissionInProgress;
			return false;
		}

		protected override bool IsFailedInternal()
		{
			if(this.State == BaseState.Factory.MissionFailed)
			{
				return true;
			}

			// At exactly the deadline neither check passes, and reaching the target after the
			// deadline neither completes nor fails.
			if(_expectedDistance > Train.userTrain.MilesFromStart && Train.userTrain.time > _maxTime)
			{
				this.State = BaseState.Factory.MissionFailed;
				return true;
			}

			return false;
		}
	}
}
