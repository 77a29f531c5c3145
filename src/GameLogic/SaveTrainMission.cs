/*
 * Snapshots the user train's carriage count at init. The mission passes while the count matches
 * and fails for good once it changes in either direction.
 */
using UnityEngine;

namespace GameLogic
{
	public class SaveTrainMission : BaseMission
	{
		private int _carriageCount;

		protected SaveTrainMission() : base(EMissionType.SaveTrain)
		{
		}

		public static SaveTrainMission Create()
		{
			return new SaveTrainMission();
		}

		protected override bool IsCompleteInternal()
		{
			// Unlike the other checks, success here leaves State unchanged.
			return _carriageCount == Train.userTrain.CarriagesCount;
		}

		protected override bool IsFailedInternal()
		{
			if(this.State == BaseState.Factory.MissionFailed)
			{
				return true;
			}

			bool train = _carriageCount != Train.userTrain.CarriagesCount;
			if(train)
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
			_carriageCount = Train.userTrain.CarriagesCount;
		}
	}
}
