/*
 * Save update step that hands the save and its version to QuestManager.
 */
using System;
using UnityEngine;


[Serializable]
public class UpdateQuests: BaseUpdate
{
	public override void Apply(SaveGameData saveData)
	{
		QuestManager.UpdateSave(saveData,version);
	}
}
