/*
 * Each Show sets the caption, rebuilds the nested NUQuestList with no organization name, then runs
 * the base Show.
 */
using UnityEngine;

public class NUQuestListDialog : NUDialog <NUQuestListDialog>
{
	NUQuestList _questList;

	public override void Show ( bool show = true )
	{
        SetDialogLocalizedCaption("Town Quests".Localize());

		_questList = transform.FindChild("NUQuestList").GetComponent<NUQuestList>();
		_questList.UpdateQuests();

		base.Show (show);
	}
}
