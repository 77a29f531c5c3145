/*
 * Serializable record for one carriage that pairs its item save data with its modifier context. It
 * can be built empty, deep-copied from another record, or captured from a live Carriage.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class CarriageData
{
    public ItemSaveData carriageSaveData = new ItemSaveData();

    public CarriageModifiersContext modifiersContext;

    public CarriageData()
    {
        modifiersContext = new CarriageModifiersContext();
    }

    /// <summary>
    /// Each part gets its own new object, so changing the copy does not change the reference.
    /// </summary>
    public CarriageData(CarriageData reference)
    {
        carriageSaveData = new ItemSaveData(reference.carriageSaveData);
        modifiersContext = new CarriageModifiersContext(reference.modifiersContext);
    }

    public CarriageData(Carriage carriage)
    {
        carriageSaveData = new ItemSaveData(carriage);
        modifiersContext = new CarriageModifiersContext(carriage);
    }
}
