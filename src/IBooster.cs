/// <summary>
/// Интерфейс для бустеров
/// </summary>
public interface IBooster : System.IComparable<IBooster>
{
	/// <summary>
	/// Stat changes the booster carries; boosters are also comparable with one another through
	/// IComparable&lt;IBooster&gt;.
	/// </summary>
	float AttackRange	{ get; }
	float Damage		{ get; }
	float MovementSpeed	{ get; }
	float ReloadSpeed	{ get; }
	float ShootingSpeed	{ get; }
	float MoraleBoost	{ get; }

	/// <summary>
	/// TTL is the only member that can be set.
	/// </summary>
	float TTL			{ get; set; }

	bool IsGoodForPlayer{ get; }
}
