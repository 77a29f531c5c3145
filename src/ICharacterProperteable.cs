/// <summary>
/// Stat boosts an object grants: integer attribute boosts, plus float evasion, resistance, ability
/// reload and restore boosts.
/// </summary>
public interface ICharacterProperteable
{
	int StrengthBoost		{ get; }
	int WillpowerBoost		{ get; }
	int AgilityBoost		{ get; }
	int IntellectBoost		{ get; }
	float EvasionBoost		{ get; }
	float ResistanceBoost	{ get; }
	float AbilityReloadBoost{ get; }
	float HPRestoreBoost	{ get; }
	float MoraleRestoreBoost{ get; }
}
