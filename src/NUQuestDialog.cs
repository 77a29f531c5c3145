/*
 * Captions the dialog "Task", fills its nested NUQuest panel with the given quest, then shows it.
 */
using UnityEngine;

public class NUQuestDialog : NUDialog <NUQuestDialog>
{
	public void Show(string qid)
	{
		SetDialogLocalizedCaption("Task".Localize());

		GameObject go = transform.FindChild("Main/Row0/RightPart/NUQuest").gameObject;
		NUQuest q = go.GetComponent<NUQuest>();
		q.UpdateQuestInfo(qid);

		this.Show();
	}
}
