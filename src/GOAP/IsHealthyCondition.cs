/*
 * A critical condition that is true only when Hp equals BaseHp, compared with
 * MathHelper.AreFloatsEqual rather than exact float equality.
 */
namespace GOAP
{
	public class IsHealthyCondition : SmartObject<IsHealthyCondition>, ICondition
	{
		private Character _character;

		public IsHealthyCondition() : base()
		{
		}

		public static IsHealthyCondition Instantiate(Character character)
		{
			IsHealthyCondition obj = Allocate();

			obj._character = character;

			return obj;
		}

		/// <summary>
		/// This override only forwards to the base Release and adds no cleanup of its own.
		/// </summary>
		public override void Release()
		{
			base.Release();
		}

		#region ICondition

		public bool IsCritical { get { return true; } }

		public bool IsSatisfied
		{
			get
			{
				return MathHelper.AreFloatsEqual(this._character.BaseHp, this._character.Hp);
			}
		}

		#endregion ICondition
	}
}
