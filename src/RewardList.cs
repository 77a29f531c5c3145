/*
 * Holds a quest's rewards with optional fixed texts and renders them for display. Text prefers a
 * fixed text, actionText once the quest is done and text before that. It falls back to the joined
 * reward lines only when the chosen text is empty.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[System.Serializable]
public class RewardList
{
    [Multiline]
    public string text;
    [Multiline]
    public string actionText;

    public List<Reward> rewardList;

    public RewardList()
    {
        rewardList = new List<Reward>();
    }
    /// <summary>
    /// Copies each reward through Reward's copy constructor, so the new list holds its own Reward
    /// objects.
    /// </summary>
    public RewardList(RewardList other)
    {
        text = other.text;
        actionText = other.actionText;
        rewardList = new List<Reward>(other.rewardList.Count);
        for (int i = 0, cnt = other.rewardList.Count; i < cnt; ++i)
            rewardList.Add(new Reward(other.rewardList[i]));
    }

    public bool IsEmpty { get { return rewardList.Count == 0; } }

    public string Text(Quest quest)
    {
        string initialText = !string.IsNullOrEmpty(text) ? text.Localize() : string.Empty;
        // quest must not be null here; for a done quest an empty actionText discards text and
        // leads to the reward lines.
        if (quest.IsDone)
            initialText = !string.IsNullOrEmpty(actionText) ? actionText.Localize() : string.Empty;
        if (!string.IsNullOrEmpty(initialText))
        {
            initialText = quest.ApplyLocalizeDictionary(initialText, false);
            return initialText;
        }

        StringBuilder sb = new StringBuilder();
        for (int i = 0, cnt = rewardList.Count; i < cnt; ++i)
        {
            // A newline is added only once something has already been written.
            if (sb.Length > 0)
                sb.AppendLine();
            Reward r = rewardList[i];
            if (r.visible)
                sb.Append(r.Text(quest));
        }
        return sb.ToString();
    }
}
