/*
 * Completes once the user train's mileage from start reaches a target read from the context. Fails
 * when the train has no locomotive or engine, or has no coal in stock or in the furnace and has
 * stopped. The caption shows the remaining distance on each check until completion, and both
 * outcomes stick once reached.
 */
using UnityEngine;

namespace GameLogic
{
	public class CoverDistanceMission : BaseMission
	{
		private float _expectedMileDistance;

		protected CoverDistanceMission() : base(EMissionType.CoverDistance)
		{
		}

		public static CoverDistanceMission Create()
		{
			return new CoverDistanceMission();
		}

		protected override bool IsCompleteInternal()
		{
			if(this.State == BaseState.Factory.MissionComplete)
			{
				return true;
			}

			// Needs a locomotive: reaching the distance without one does not complete the mission.
			bool complete = Train.userTrain.Locomotive != null && Train.userTrain.MilesFromStart >= _expectedMileDistance;
			if(complete)
			{
				this.State = BaseState.Factory.MissionComplete;
			}

			var distance = _expectedMileDistance - Train.userTrain.MilesFromStart;
			MissionCaption = UIHelper.ExtendedDistanceToString2(distance);

			return complete;
		}

		protected override bool IsFailedInternal()
		{
			if(this.State == BaseState.Factory.MissionFailed)
			{
				return true;
			}

			// The short-circuit order keeps Engine from being read when Locomotive is null. With
			// both coal masses at 0 and a speed of 0.5, failure waits until the train has stopped.
			bool train = Train.userTrain.Locomotive == null || Train.userTrain.Locomotive.Engine == null
				|| (Train.userTrain.CoalMass <= 0f && Train.userTrain.Locomotive.Engine.CoalMassInFurnace <= 0f && Train.userTrain.Speed <= 0f);
			if (train)
			{
				this.State = BaseState.Factory.MissionFailed;
			}

			return train;
		}

		public override Sprite Icon
		{
			get { return null; }
		}

		protected override void InitWithContextInternal(MissionContext context)
		{
			_expectedMileDistance = context.expectedMileDistance;
		}
	}
}
