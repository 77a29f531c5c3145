/// <summary>
/// Stats manager updated with a time delta, tracking whether any stat changed, clearing that flag,
/// and loading stats.
/// </summary>
public interface IStatsManager
{
    void Update(float dt);

    bool IsAnyChanged();

    void ResetChanged();

    void Load();
}
