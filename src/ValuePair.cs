/// <summary>
/// Serializable pair of two integers: an index and a value.
/// </summary>
[System.Serializable]
public class ValuePair
{
	public int index;
	public int value;
}
