/// <summary>
/// Holds an integer value together with an index.
/// </summary>
public class ValuePair
{
	public int index;
	public int value;
}
