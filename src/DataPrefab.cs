/// <summary>
/// Holds a path string paired with a value of type T.
/// </summary>
public class DataPrefab<T>
{
	public string			path;
	public T				value;

	public DataPrefab(string prefabPath, T prefabValue) 
	{
		path = prefabPath;
		value = prefabValue;
	}

	public DataPrefab() 
	{
	}
}
