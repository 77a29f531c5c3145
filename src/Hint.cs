/// <summary>
/// Plain data holder that pairs a hint type with a hint trigger value.
/// </summary>
public class Hint
{
    public EHintType type;
    public EHintTrigger trigger;
}
