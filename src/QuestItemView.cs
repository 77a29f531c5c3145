/*
 * Item view for quest items that adds nothing to the shared position and facing sync.
 */
using JetBrains.Annotations;
using UnityEngine;

public class QuestItemView : ItemView<QuestItem, QuestItemContext>
{
    public QuestItemView()
    {
        
    }
}
