/// <summary>
/// Small generic holders for two, three or four values. The two-value form is serializable and its
/// fields can be reassigned, while the three and four value forms set readonly fields once in the
/// constructor.
/// </summary>
[System.Serializable]
public class Tuple<T1,T2>
{
	public T1 First;
    public T2 Second;
    
	public Tuple(T1 first, T2 second)
    {
        this.First = first;
        this.Second = second;
    }
}

public class Tuple<T1,T2,T3>
{
	public readonly T1 First;
    public readonly T2 Second;
    public readonly T3 Third;
    
	public Tuple(T1 first, T2 second, T3 third)
    {
        this.First = first;
        this.Second = second;
        this.Third = third;
    }
}

public class Tuple<T1, T2, T3, T4>
{
	public readonly T1 First;
	public readonly T2 Second;
	public readonly T3 Third;
	public readonly T4 Fourth;
	
	public Tuple(T1 first, T2 second, T3 third, T4 fourth)
	{
		First = first;
		Second = second;
		Third = third;
		Fourth = fourth;
	}
}
