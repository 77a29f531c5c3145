/*
 * Save update step that passes the save and its version to EconomyManager.
 */
using System;
using UnityEngine;


[Serializable]
public class UpdateEconomy: BaseUpdate
{
    public override void Apply(SaveGameData saveData)
    {
        EconomyManager.UpdateSave(saveData,version);
    }
}
