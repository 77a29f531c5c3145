/// <summary>
/// Anything that exposes a character behavior value.
/// </summary>
public interface IBehaviorProvider
{
    ECharacterBehavior Behavior { get; }
}
