/// <summary>
/// Item holder for the designer-set QuestItemContext.
/// </summary>
public class QuestItemHolder : ItemHolder<QuestItemContext>
{
}
