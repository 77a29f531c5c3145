/// <summary>
/// Stat storage keyed by string id, with float and int overloads to save and to load through out
/// parameters.
/// </summary>
public interface IStatImpl
{
    //Stats
    void Save(string id, float value);
    void Save(string id, int value);
    void Load(string id, out float value);
    void Load(string id, out int value);
}
