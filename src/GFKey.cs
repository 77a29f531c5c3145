/// <summary>
/// Base for objects that render themselves as a string key through Key().
/// </summary>
public abstract class GFKey
{
    public abstract string Key();
}
