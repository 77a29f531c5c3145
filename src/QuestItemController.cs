using UnityEngine;

/// <summary>
/// Ties QuestItem models and views to the generic item controller, adding nothing.
/// </summary>
public class QuestItemController : ItemController<QuestItem, QuestItemView, QuestItemContext>
{

}
