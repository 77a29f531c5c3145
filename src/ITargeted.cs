/// <summary>
/// Position provider that can report whether it is still valid.
/// </summary>
public interface ITargeted : IPositionProvider
{
    bool IsValid();
}
