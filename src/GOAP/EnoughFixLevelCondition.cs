/*
 * A critical condition that is true once the carriage's RelativeHp is strictly above the
 * character's MaxFixHpCoefficient.
 */
namespace GOAP
{
	public class EnoughFixLevelCondition : SmartObject<EnoughFixLevelCondition>, ICondition
	{
		private Carriage _carriage;
		private Character _character;

		public EnoughFixLevelCondition() : base()
		{
		}

		#region ICondition
		public bool IsCritical { get { return true; } }

		/// <summary>
		/// With a coefficient of 0.6, a RelativeHp of 0.7 gives true, while 0.5 or exactly 0.6
		/// gives false.
		/// </summary>
		public bool IsSatisfied { get { return _character.FixSkill.MaxFixHpCoefficient < _carriage.RelativeHp; } }
		#endregion

		/// <summary>Instantiates a condition.</summary>
		/// <param name="character">Target character</param>
		/// <param name="carriage">Target carriage</param>
		/// <returns>Condition of EnoughFixLevelCondition type.</returns>
		public static EnoughFixLevelCondition Instantiate(Character character, Carriage carriage)
		{
			EnoughFixLevelCondition obj = Allocate();

			obj._character = character;
			obj._carriage = carriage;

			return obj;
		}
	}
}
