/*
 * Save update step that hands the save and its version to PersonPool.
 */
using System;
using UnityEngine;


[Serializable]
public class UpdatePersonPool: BaseUpdate
{
	public override void Apply(SaveGameData saveData)
	{
		PersonPool.UpdateSave(saveData,version);
	}
}
