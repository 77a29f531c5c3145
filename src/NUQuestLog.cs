/*
 * Shows the player's quest journal: the Active, Completed and Failed toggles choose which quest
 * sets from the quest manager are merged, and the result is sorted newest activation first and
 * cloned from a template row. Each row shows name, a state label and color, and the activation
 * date; _itemMap ties rows to quest ids. Every toggle change rebuilds the list, and the first row
 * is selected and shown in the detail panel.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics.CodeAnalysis;

public class NUQuestLog : NUBaseComponent
{
	public Toggle activeToggle;
	public Toggle completedToggle;
	public Toggle failedToggle;

	public Color questActiveColor;
	public Color questCompletedColor;
	public Color questFailedColor;
	
	GameObject _currentItem;
	readonly Dictionary<GameObject, string> _itemMap = new Dictionary<GameObject, string>();
	
	const string QuestItemTemplate = "Main/BottomPart/Row0/LeftPart/ListArea/Mask/QuestVList/QuestItem";
	const string NoQuestsAvailable = "Main/BottomPart/Row0/LeftPart/NoQuestsAvailable";

	#region Unity overrides

	[UsedImplicitly]
	public void Awake()
	{
		Init();
	}
	#endregion
	
	#region Common functionality

	void Init()
	{
		// Only active quests are listed by default.
		activeToggle.isOn = true;
		completedToggle.isOn = false;
		failedToggle.isOn = false;
	}

	GameObject CreateItem(string qid)
    {
        var res2 = transform.FindChild(QuestItemTemplate);
        
        var itemT = Instantiate(res2);
        // SetParent without false keeps the world transform, so the scale is reset to one
        // afterwards.
        itemT.SetParent(res2.transform.parent);
        itemT.localScale = Vector3.one;
        var item = itemT.gameObject;
        item.SetActive(true);

        Quest q = Game.questManager.QuestById(qid);

        Text nameCom = item.transform.FindChild("ItemSelection/QuestName").GetComponent<Text>();
        nameCom.text = q.LocalizedName;
		
		Text stateCom = item.transform.FindChild("ItemSelection/Right/State").GetComponent<Text>();
		// Completed takes precedence over Failed, and anything else reads Active; text and color
		// use the same order.
		stateCom.text = (q.IsCompleted ? "Completed" : q.IsFailed ? "Failed" : "Active").Localize(ELCategory.Quest);
		stateCom.color = q.IsCompleted ? questCompletedColor : q.IsFailed ? questFailedColor : questActiveColor;
		
		Text timeCom = item.transform.FindChild("ItemSelection/Right/Time").GetComponent<Text>();
		// timeActivated is a day offset from the game's start date.
		timeCom.text = UIHelper.DateToString(GameTimeLine.startDate.AddDays(q.timeActivated));

        _itemMap[item] = qid; 

        return item;
    }
	
	void UpdateItemInfo(GameObject item)
	{
        var row = transform.FindChild("Main/BottomPart/Row0/RightPart/NUQuest");
		// A missing panel path skips the update entirely.
		if (row==null) {
			return;
		}
		GameObject questRow = row.gameObject;

		// A non-null item must be a key of _itemMap, or the lookup below throws.
		bool showPrerequisites = item != null;
        questRow.transform.parent.gameObject.SetActive(showPrerequisites);
        if (!showPrerequisites)
            return;
		
		// get quest's info components

		string qid = _itemMap[item];

		// update info on the other components by calling them
		var nuQuestInfo = questRow.GetComponent<NUQuest>();
		if (nuQuestInfo != null) {
			nuQuestInfo.UpdateQuestInfo(qid);
		}
	}

	void _clear()
	{
		_currentItem = null;
        
		foreach (GameObject obj in _itemMap.Keys)
		{
			Destroy(obj);
		}
		
		_itemMap.Clear();
	}

	[SuppressMessage("Microsoft.Performance", "CA1806:DoNotIgnoreMethodResults", Justification = "Result does not matter.")]
	static int QuestTimeComparator(string qA, string qB)
	{
		Quest a = Game.questManager.QuestById(qA);
		Quest b = Game.questManager.QuestById(qB);
		
		if (Math.Abs(a.timeActivated - b.timeActivated) < 0.0001f) return 0;
		return a.timeActivated < b.timeActivated ? 1 : -1;
	}

	public void UpdateQuests()
	{
		_clear();
		
		List<string> questList = new List<string>();
		if (activeToggle.isOn)
		{
			HashSet<string> active = Game.questManager.ActiveQuests();
			foreach (string q in active)
			{
				// Ids the quest manager no longer resolves are dropped here and in the two lists
				// below.
				if (Game.questManager.QuestById(q) == null)
					continue;
				
				questList.Add(q);
			}
		}
		
		if (completedToggle.isOn)
		{
			HashSet<string> completed = Game.questManager.CompletedQuests();
			foreach (string q in completed)
			{
				if (Game.questManager.QuestById(q) == null)
					continue;
				
				questList.Add(q);
			}
		}
		
		if (failedToggle.isOn)
		{
			HashSet<string> failed = Game.questManager.FailedQuests();
			foreach (string q in failed)
			{
				if (Game.questManager.QuestById(q) == null)
					continue;
				
				questList.Add(q);
			}
		}

		questList.Sort(QuestTimeComparator);
        
        GameObject noQuestsAvailable = transform.FindChild(NoQuestsAvailable).gameObject;
        noQuestsAvailable.SetActive(questList.Count == 0);

		if (questList.Count == 0)
		{
			UpdateItemInfo(null);
            return;
		}

		// Rows are appended in sorted order, so the first created row is the most recently
		// activated quest and becomes the selection.
		GameObject firstQuest=null;
		foreach (string q in questList)
		{
			GameObject quest = CreateItem(q);
			if (firstQuest==null) {
				firstQuest = quest;
			}
		}
		
		MakeCurrent(firstQuest);
	}
	
	#region GUI Events

	/// <summary>
	/// The toggle value is ignored; the list is rebuilt from the state of all three toggles.
	/// </summary>
	[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Called from Unity UI.")]
	[UsedImplicitly]
	public void OnActiveToggled(bool on)
	{
		UpdateQuests();
	}

	[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Called from Unity UI.")]
	[UsedImplicitly]
	public void OnCompletedToggled(bool on)
	{
		UpdateQuests();
	}

	[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Called from Unity UI.")]
	[UsedImplicitly]
	public void OnFailedToggled(bool on)
	{
		UpdateQuests();
	}
	
	#endregion

	void MakeCurrent(GameObject go)
	{
		// A null target is ignored; otherwise the previous row's ItemSelection alpha goes to 0 and
		// the new row's to 1.
		if (go == null)
			return;
		
		if (_currentItem != null)
		{
			Image fgPic2 = _currentItem.transform.FindChild("ItemSelection").GetComponent<Image>();
			fgPic2.color = new Color(fgPic2.color.r, fgPic2.color.g, fgPic2.color.b, 0.0f);
		}
		
		_currentItem = go;
		
		Image fgPic = _currentItem.transform.FindChild("ItemSelection").GetComponent<Image>();
		fgPic.color = new Color(fgPic.color.r, fgPic.color.g, fgPic.color.b, 1.0f);
		
		UpdateItemInfo(_currentItem);
	}
	
	#region Clicks
	[UsedImplicitly]
	public void OnItemClicked(GameObject go)
	{
		MakeCurrent(go);
	}
	
	#endregion
	
	#endregion
}
