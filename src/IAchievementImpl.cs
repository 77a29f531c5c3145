/// <summary>
/// Back end that loads an achievement's state, name and description by id and unlocks it by id;
/// each call returns a bool.
/// </summary>
public interface IAchievementImpl
{
	bool Load	(string id, out bool isAchieved, out string name, out string description);
	bool Unlock	(string id);
}
