/*
 * Builds the town quest list: each shown quest id becomes a clone of a template row, kept ordered
 * with takeable quests first and higher money rewards above lower ones. _itemMap ties each clone
 * to its quest id and drives selection, the detail panel and the Accept button. UpdateQuests
 * rebuilds everything and selects the top row; clicks move the selection, and Accept activates the
 * selected quest and notifies listeners.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics.CodeAnalysis;

public class NUQuestList : NUBaseComponent
{
    #region Type declarations

    public delegate void OnQuestAccepted();

    #endregion

    #region Implementation

    public SpriteRef defaultIcon;

    GameObject _currentItem;
    /// <summary>
    /// Keys are only the cloned rows, never the template, so Clear can destroy every key, and rows
    /// missing from the map count as no quest.
    /// </summary>
    readonly Dictionary<GameObject, string> _itemMap = new Dictionary<GameObject, string>();

    const string QuestItemTemplate = "Main/Row0/UpperPart/ListArea/Mask/QuestVList/QuestItem";
    const string NoQuestsAvailable = "Main/Row0/UpperPart/NoQuestsAvailable";

	/// <summary>
	/// Invoked after Accept activates a quest; may be null.
	/// </summary>
	public OnQuestAccepted QuestAcceptedNotification { get; set; }

	#endregion

	#region Common functionality

    GameObject CreateItem(string qid)
    {
        var res2 = transform.FindChild(QuestItemTemplate);

        var itemT = Instantiate(res2);
        itemT.localScale = Vector3.one;
        Transform containerT = res2.transform.parent;
        itemT.SetParent(containerT, false);
        var item = itemT.gameObject;
        item.SetActive(true);

        Quest q = Game.questManager.QuestById(qid);

        Text nameCom = item.transform.FindChild("ItemSelection/QuestName").GetComponent<Text>();
        nameCom.text = q.LocalizedName;

        Text rewardCom = item.transform.FindChild("ItemSelection/Reward").GetComponent<Text>();
		int money = q.RewardMoney;
		rewardCom.gameObject.SetActive(money != 0);
        rewardCom.text = UIHelper.MoneyToString(money);

        Image iconPicture = item.transform.FindChild("ItemSelection/Icon").GetComponent<Image>();
        iconPicture.sprite = q.icon != null ? q.icon.obj : null;

        if (iconPicture.sprite == null)
        {
            iconPicture.sprite = defaultIcon.obj;
        }

        iconPicture.color = q.CanBeTaken ? Color.white : UIHelper.clrLightRed;
        _itemMap[item] = qid; 
        item.name += " - " + qid;

        // scroll item to the proper position, depending on its cost
        int questsInTown = containerT.childCount;
        // Computes the sibling index for the new row, which SetParent placed last; index 0 is
        // taken to be the template, and the scan stops before the last child. A takeable quest
        // stops before the first row of the other group or an unmapped row; an untakeable one
        // passes them. Inside its own group the index advances past rows with strictly higher
        // reward. Example: template, A takeable 500, B takeable 100, C untakeable 300; a takeable
        // 200 lands at index 2, between A and B.
        int acceptableQuest = 1; // account template item
        for (int i = 1; i < questsInTown - 1; i++)
        {
            GameObject other = containerT.GetChild(i).gameObject;
            Quest otherQuest = _itemMap.ContainsKey(other) ? Game.questManager.QuestById(_itemMap[other]) : null;
            if (otherQuest != null && otherQuest.CanBeTaken == q.CanBeTaken)
            {
                for (int j = i; j < questsInTown - 1; j++)
                {
                    GameObject otherOther = containerT.GetChild(j).gameObject;
                    Quest otherOtherQuest = _itemMap.ContainsKey(otherOther) ? Game.questManager.QuestById(_itemMap[otherOther]) : null;
                    if (otherOtherQuest != null && otherOtherQuest.CanBeTaken != q.CanBeTaken)
                        break;
                    // Equal rewards stop here, so a newer quest goes above older ones of the same
                    // reward.
                    if (otherOtherQuest != null && otherOtherQuest.RewardMoney <= q.RewardMoney)
                        break;
                    ++acceptableQuest;
                }
                break;
            }
            else
            {
                if (q.CanBeTaken)
                    break;
            }            
            ++acceptableQuest;
        }

        itemT.SetSiblingIndex(acceptableQuest);

        return item;
    }

    void UpdateItemInfo(GameObject item)
    {
        GameObject row = transform.FindChild("Main/Row0/LowerPart/NUQuest").gameObject;

        // A null item hides the whole LowerPart, the parent of the NUQuest panel; an unmapped item
        // leaves it visible without refreshing it.
        bool showPrerequisites = item != null;
        row.transform.parent.gameObject.SetActive(showPrerequisites);
        if (!showPrerequisites)
            return;

        // get quest's info components

        if (_itemMap.ContainsKey(item))
        {
			string qid = _itemMap[item];
            
            // update info on the other components by calling them
            var nuQuestInfo = row.GetComponent<NUQuest>();
            nuQuestInfo.UpdateQuestInfo(qid);
        }
    }

    public void Clear()
    {
        _currentItem = null;

        // Destroy runs per mapped row only, so the template stays for the next rebuild.
        foreach (GameObject obj in _itemMap.Keys)
        {
            Destroy(obj);
        }

        _itemMap.Clear();
    }

    public void UpdateQuests(string orgName = null)
    {
        Clear();

        // Without a station or current town the list stays empty, and the no-quests label and
        // detail panel keep their state.
        if (Station.Instance == null || Station.Instance.CurrentTown == null)
            return;

        List<string> questList = Game.questManager.ShownQuestsInTown(Station.Instance.CurrentTown.Name, orgName);
        GameObject noQuestsAvailable = transform.FindChild(NoQuestsAvailable).gameObject;
        noQuestsAvailable.SetActive(questList.Count == 0);

        if (questList.Count == 0)
        {
            UpdateItemInfo(null);
            return;
        }

        foreach (string q in questList)
        {
            CreateItem(q);
        }

        var res = transform.FindChild(QuestItemTemplate);
        Transform container = res.transform.parent;

        // Selects the first mapped child after index 0, which is the top of the sorted order
        // rather than the first id in questList.
        GameObject makeCurrent = null;
        for (int i = 1; i < container.childCount; i++)
        {
            GameObject go = container.GetChild(i).gameObject;
            if (_itemMap.ContainsKey(go))
            {
                makeCurrent = go;
                break;
            }
        }

        MakeCurrent(makeCurrent);
    }

	[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Called from Unity UI.")]
	[UsedImplicitly]
	public void OnButtonAcceptClicked()
	{
		if (_currentItem != null)
		{
			// The button is rechecked after activation because it is enabled only while the
			// selected quest can be taken.
			Game.questManager.ActivateQuest(_itemMap[_currentItem]);
			UpdateAcceptButton();

			if (QuestAcceptedNotification != null)
			{
				QuestAcceptedNotification();
			}

			UIManager.instance.PanelTop.UpdateEventsPanel(true);
		}
	}

	[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Called from Unity UI.")]
	[UsedImplicitly]
	public void OnButtonAssetsClicked()
	{
		UIManager.instance.PlayerStaff.Show();
	}

	[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Called from Unity UI.")]
	[UsedImplicitly]
	public void OnButtonQuestsClicked()
	{
		UIManager.instance.JournalDialog.Show();
	}

	void MakeCurrent(GameObject go)
	{
		// A null target keeps the current selection.
		if (go == null)
			return;

		// The ItemSelection image doubles as the highlight: alpha 0 on the old row, 1 on the new,
		// with its RGB kept.
		if (_currentItem != null)
		{
            Image fgPic2 = _currentItem.transform.FindChild("ItemSelection").GetComponent<Image>();
			fgPic2.color = new Color(fgPic2.color.r, fgPic2.color.g, fgPic2.color.b, 0.0f);
		}

		_currentItem = go;

        Image fgPic = _currentItem.transform.FindChild("ItemSelection").GetComponent<Image>();
		fgPic.color = new Color(fgPic.color.r, fgPic.color.g, fgPic.color.b, 1.0f);
        
        UpdateItemInfo(_currentItem);

        UpdateAcceptButton();

    }

    void UpdateAcceptButton()
    {
        // update 'Accept' button
        bool acceptButtonActive = false;
        // Enabled only for a mapped selection whose quest exists and can be taken; otherwise
        // disabled.
        if (_currentItem != null && _itemMap.ContainsKey(_currentItem))
        {
            string questId = _itemMap[_currentItem];
            Quest quest = Game.questManager.QuestById(questId);
            acceptButtonActive = quest != null && quest.CanBeTaken;

        }

        GameObject badgeGo = transform.FindChild("Main/Row1/ButtonAccept").gameObject;
        Button btn = badgeGo.GetComponent<Button>();
        btn.interactable = acceptButtonActive;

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
