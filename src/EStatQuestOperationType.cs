/// <summary>
/// The quest state changes a stat can record: activated, completed or failed.
/// </summary>
public enum EStatQuestOperationType
{
    Activated,
    Completed,
    Failed,
}
