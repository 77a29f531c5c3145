/*
 * Root of a mission tree: its own check always passes and never fails, so the tree's result comes
 * from its children and their AND/OR logic.
 */
using UnityEngine;

namespace GameLogic
{
	public class MainMission : BaseMission
	{
		protected MainMission() : base(EMissionType.MainMission)
		{
		}

		public static MainMission Create()
		{
			return new MainMission();
		}

		protected override bool IsCompleteInternal()
		{
			return true;
		}

		protected override bool IsFailedInternal()
		{
			return false;
		}

		protected override void InitWithContextInternal(MissionContext context)
		{
		}

		public override Sprite Icon
		{
			get { return null; }
		}
	}
}
