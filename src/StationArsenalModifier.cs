using System;
using System.Collections.Generic;

/// <summary>
/// Модификатор склада для станций
/// </summary>
[Serializable]
public class StationArsenalModifier
{
    /// <summary>
    /// Дата следующего обновления
    /// </summary>
    public DateTime nextUpdateDate;

    /// <summary>
    /// Данные о турелях для станции
    /// </summary>
    public List<TurretSaveData> stationTurretSaveData;

    /// <summary>
    /// Данные об устройствах для станции
    /// </summary>
    public List<DeviceSaveData> stationDeviceSaveData;

    /// <summary>
    /// Данные о турелях для игрока
    /// </summary>
    public List<TurretSaveData> playerTurretSaveData;

    /// <summary>
    /// Данные об устройствах для игрока
    /// </summary>
    public List<DeviceSaveData> playerDeviceSaveData;

    /// <summary>
    /// Конструктор по умолчанию
    /// </summary>
    public StationArsenalModifier()
    {
        // Every list starts non-null, so ApplyModifier can loop over a default modifier without
        // null checks.
        stationTurretSaveData = new List<TurretSaveData>();
        stationDeviceSaveData = new List<DeviceSaveData>();
        playerTurretSaveData = new List<TurretSaveData>();
        playerDeviceSaveData = new List<DeviceSaveData>();
    }

    /// <summary>
    /// Создает копию
    /// </summary>
    /// <param name="old"></param>
    public StationArsenalModifier(StationArsenalModifier old)
    {
        // Copies into new lists; the item objects inside are shared with the old modifier.
        nextUpdateDate = old.nextUpdateDate;

        stationTurretSaveData = new List<TurretSaveData>();
        foreach (var turretSaveData in old.stationTurretSaveData)
        {
            stationTurretSaveData.Add(turretSaveData);
        }

        stationDeviceSaveData = new List<DeviceSaveData>();
        foreach (var deviceSaveData in old.stationDeviceSaveData)
        {
            stationDeviceSaveData.Add(deviceSaveData);
        }

        playerTurretSaveData = new List<TurretSaveData>();
        foreach (var turretSaveData in old.playerTurretSaveData)
        {
            playerTurretSaveData.Add(turretSaveData);
        }

        playerDeviceSaveData = new List<DeviceSaveData>();
        foreach (var deviceSaveData in old.playerDeviceSaveData)
        {
            playerDeviceSaveData.Add(deviceSaveData);
        }
    }
}
