/// <summary>
/// Transaction kinds, and a tradeable transaction with a subject that reports whether it can apply
/// and is finished by Complete.
/// </summary>
public enum ITransactionType
{
    Move,
    Sell,
    Buy,
    Fail
}

public interface ITransaction : ITradeable
{
    bool IsApplyable { get; }

    void Complete();

    ITradeable Subject { get; }
}
