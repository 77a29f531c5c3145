/*
 * Saves one game slot through SaveGameProvider.SaveSlot as a ThreadJob. When the job finishes, it
 * shows a localized notice for quick saves and tells Game.player that async saving has ended.
 */
using System;
using UnityEngine;

public class SaveGameAsync : ThreadJob
{
    /// <summary>
    /// Never set to true in this class, so the timing logs stay off.
    /// </summary>
    private bool drawDebug = false;
    private readonly SaveGameData _saveData;
    private readonly SaveGameProvider.Slot _slot;

    public SaveGameAsync(SaveGameProvider.Slot slot, SaveGameData saveData)
    {
        _saveData = saveData;
        _slot   = slot;

        if (drawDebug)
        {
            Debug.Log("Call async save: " + DateTime.Now.Ticks);
        }
    }

    protected override void ThreadFunction()
    {
        SaveGameProvider.SaveSlot(_slot, _saveData);
    }

    protected override void OnFinished()
    {
        if (drawDebug)
        {
            Debug.Log("Save complete "+DateTime.Now.Ticks);
        }

        if (UIManager.IsAlive && _slot.type == ESaveType.Quick)
        {
            UIManager.instance.InfoPanel.AddText("Game saved".Localize(ELCategory.GameLogic), false);
        }
            
		// Called for every slot type, whether or not the UI notice was shown.
		Game.player.FinishAsyncSaving();
    }
}
