/*
 * Forwards a quest id to the NUQuestInfo child found at a fixed path inside this component's
 * hierarchy.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics.CodeAnalysis;

public class NUQuest : NUBaseComponent
{
	public void UpdateQuestInfo(string qid)
	{
		NUQuestInfo nuQuestInfo = transform.FindChild("Quest/ScrollArea/Mask/Content/NUQuestInfo").GetComponent<NUQuestInfo>();
		nuQuestInfo.UpdateQuestInfo(qid);
	}
}
