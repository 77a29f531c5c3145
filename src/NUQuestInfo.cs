/*
 * Fills a quest detail panel from the quest manager, with rows Row0 to Row6 for name, goals, time
 * left, description, prerequisites, reward and fee, each shown or hidden by its own test.
 * UpdateQuestInfo rewrites every row and stores the quest id, which Update then uses about once a
 * second to refresh only the time-left row.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics.CodeAnalysis;

public class NUQuestInfo : NUBaseComponent
{
	public Image prerequisitesImage;

	public Color piColorOk;
	public Color piColorFailed;

	#region Implementation

	string _qid;

	/// <summary>
	/// Refresh period in seconds; _curTime accumulates frame time toward it.
	/// </summary>
	private float _nextUpdateTime = 1.0f;
	private float _curTime;

	[UsedImplicitly]
	void Update()
	{
		_curTime += Time.deltaTime;
		// With 0.3 s frames the refresh fires at 1.2 s, and resetting to zero drops the 0.2 s
		// excess.
		if (_curTime > _nextUpdateTime)
		{
			_curTime = 0.0f;
			_UpdateTimeLeft();
		}
	}

	void _UpdateTimeLeft()
	{
		// With no id yet or an unknown quest, Row2 keeps its current visibility.
		if (string.IsNullOrEmpty(_qid)) return;

		var quest = Game.questManager.QuestById(_qid);
		if (quest == null) return;

		// DaysLeft at or below 0.00001 hides Row2 instead of printing a zero time.
		bool show = quest.DaysLeft > 0.00001f;

		if (show)
		{
            GameObject go = transform.FindChild("Row2/TimeLeft").gameObject;
            Text txtTimeLeft = go.GetComponent<Text>();
            txtTimeLeft.text = "\t" + UIHelper.DaysHoursToString(quest.DaysLeft);
		}

        GameObject row = transform.FindChild("Row2").gameObject;
        row.SetActive(show);
	}

	#endregion

	#region Common functionality

	/// <summary>
	/// Updates quest info.
	/// </summary>
	/// <param name="qid">The quest identifier.</param>
	/// <param name="showNameAndShortDesc">if set to <c>true</c> show name and short description.</param>
	/// <param name="showDesc">if set to <c>true</c> shows description.</param>
	public void UpdateQuestInfo(string qid, bool showNameAndShortDesc = true, bool showDesc = true)
	{
		var quest = Game.questManager.QuestById(qid);
		// An unknown id returns before _qid changes, so the panel keeps the previous quest.
		if (quest == null) return;

		_qid = qid;

		if (showNameAndShortDesc)
		{
            Text nameCom = transform.FindChild("Row0/Name").GetComponent<Text>();
			nameCom.text = quest.LocalizedName;

            GameObject go = transform.FindChild("Row0/ShortDescription").gameObject;
            Text shortDes = go.GetComponent<Text>();
			shortDes.text = quest.LocalizedShortDescription;
			go.SetActive(!string.IsNullOrEmpty(quest.shortDescription));
		}

        GameObject shortNameRow = transform.FindChild("Row0").gameObject;
		shortNameRow.SetActive(showNameAndShortDesc);

	    var currPhases = quest.CurrentPhases;
	    bool showPhaseInfo = currPhases.Count > 0;

	    if (showPhaseInfo)
	    {
            Text goalsCom = transform.FindChild("Row1/Goals").GetComponent<Text>();

	        string sg = string.Empty;
	        bool allStepsOk = true;
	        // Phases are joined by a localized OR line; allStepsOk is reset per phase.
	        for (int iQuest = 0; iQuest < currPhases.Count; ++iQuest )
	        {
	            QuestPhase phase = currPhases[iQuest];
	            allStepsOk = true;
	            if (iQuest!=0) {
	                sg += "\n  " + "OR".Localize(ELCategory.Quest).SetColor("#4A3D1F");
	            }
	            foreach (QuestStep qs in phase.steps)
	            {
	                if (!string.IsNullOrEmpty(sg))
	                    sg += "\n";

				    // A consecutive phase ANDs the flag, so steps ok, not ok, ok read complete,
				    // incomplete, incomplete; other types judge each step alone, and a completed
				    // phase marks all steps complete.
				    if (phase.type==QuestPhase.EType.Consecutive) {
					    allStepsOk &= phase.completed || qs.IsOk;
				    } else {
					    allStepsOk = phase.completed || qs.IsOk;
				    }

				    sg += "\t<color=" + (allStepsOk  ? "#004400" : "#202020") + ">" + quest.ApplyLocalizeDictionary(qs.ToString());
				    if (allStepsOk) {
					    sg += " (" + "Complete".Localize(ELCategory.Quest) + ")";
				    }
				    sg += "</color>";			
	            }

				string toLog = null;
				// Lists visible actions from non-empty Successful lists, adding the separator
				// header once before the first, so a phase with none adds nothing.
				foreach (QuestActionList al in phase.endingActions)
				{
					if (al.condition != QuestActionList.ECondition.Successful) continue;
					if (al.IsEmpty) continue;

					foreach (QuestAction a in al.actionList)
					{
						if (!a.visible) continue;
						
						if (toLog == null)
						{
							toLog = "\n\t——————————————————\n\tYou will get:\n";
						}
						toLog += ("\t" + a.Text(quest));
					}
				}

				if (toLog != null)
				{
					sg += toLog;
				}

	        }

	        goalsCom.text = sg;
	    }

        GameObject go2 = transform.FindChild("Row1").gameObject;
	    go2.SetActive(showPhaseInfo);
		
		_UpdateTimeLeft();

		// Description
		bool showDescription = !string.IsNullOrEmpty(quest.description) && showDesc;
		// An empty description hides Row3 even when showDesc is true.
		if (showDescription)
		{
            GameObject row1 = transform.FindChild("Row3/Description").gameObject;
            Text desc = row1.GetComponent<Text>();
		    desc.text = quest.LocalizedDescription;		
		}

        GameObject descRow = transform.FindChild("Row3").gameObject;
		descRow.SetActive(showDescription);

		// Prerequisites
		bool showPrerequisites = !quest.takeCondition.IsEmpty && quest.IsUntaken;
		// Shown only for an untaken quest with a non-empty take condition; the image color
		// reflects whether that condition holds now.
		if (showPrerequisites)
		{
			prerequisitesImage.color = quest.takeCondition.IsOk ? piColorOk : piColorFailed;
            GameObject row = transform.FindChild("Row4/Prerequisites").gameObject;
			Text requirements = row.GetComponent<Text>();
			requirements.text = quest.takeCondition.Text();
		}

        GameObject prereqRow = transform.FindChild("Row4").gameObject;
		prereqRow.SetActive(showPrerequisites);

		// Rewards
        GameObject rewardRow = transform.FindChild("Row5").gameObject;
        var reward = quest.reward.Text(quest);
		// Hidden for a failed quest or empty reward text; the text gets a leading tab if it lacks
		// one.
		bool showRewards = !string.IsNullOrEmpty(reward) && !quest.IsFailed;
		if (showRewards)
		{
            GameObject row = transform.FindChild("Row5/Rewards").gameObject;
			var txt = row.GetComponent<Text>();
			txt.text = quest.reward.Text(quest);
			if (!txt.text.StartsWith("\t")) txt.text = "\t" + txt.text;
		}

		rewardRow.SetActive(showRewards);

		// Fees
        GameObject feeRow = transform.FindChild("Row6").gameObject;
        var fees = quest.fee.Text(quest);
		// Hidden once the quest is completed or when the fee text is empty.
		bool showFees = !string.IsNullOrEmpty(fees) && !quest.IsCompleted;
		if (showFees)
		{
            GameObject row = transform.FindChild("Row6/Fee").gameObject;
			var txt = row.GetComponent<Text>();
			txt.text = quest.fee.Text(quest);
		}

		feeRow.SetActive(showFees);
	}

	#endregion
}
