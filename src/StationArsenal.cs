/*
 * Holds one station's arsenal: the turret stock offered at the station, plus device lists and
 * player turret and device lists. It is converted to and from StationArsenalModifier for saving.
 * InitWithContext or ApplyModifier must run first, because they create the lists that Update,
 * TurretCount, GetModifier and the getters read. Update is driven by a date passed in from
 * outside. Once NextUpdateDate is reached, it reschedules and then, on random rolls against the
 * ArsenalHolder rates, either removes the first station turret or adds one random turret below
 * MaxTurretCount. DrawDebugInfo draws a table of every town's arsenal, and clicking a town picks
 * it for a detailed turret list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Склад станции
/// </summary>
public class StationArsenal
{
    /// <summary>
    /// id станции, для которого показывается подробная информация во время отладки.
    /// </summary>
    public static int detailedDepoId = -1;

    /// <summary>
    /// Дата следующего обновления
    /// </summary>
    public DateTime NextUpdateDate { get; private set; }

    /// <summary>
    /// Данные о турелях, находящихся на станции
    /// </summary>
    public List<TurretArsenalData> stationTurretsData;

    /// <summary>
    /// Данные об устройствах, находящихся на станции
    /// </summary>
    public List<DeviceSaveData> stationDevicesData;

    /// <summary>
    /// Данные о турелях, находящихся у игрока
    /// </summary>
    public List<TurretSaveData> playerTurretsData;

    /// <summary>
    /// Данные об устройствах, находящихся у игрока
    /// </summary>
    public List<DeviceSaveData> playerDevicesData;

    /// <summary>
    /// Максимальное количество турелей
    /// </summary>
    public int MaxTurretCount { get; private set; }

    /// <summary>
    /// Текущее количество турелей
    /// </summary>
    public int TurretCount { get { return stationTurretsData.Count; } }

    /// <summary>
    /// Тип станции
    /// </summary>
    public EStationType StationType { get; private set; }

    /// <summary>
    /// Обновление содержимого
    /// </summary>
    public void Update(DateTime curretnDate)
    {
        // Nothing happens until the given date reaches NextUpdateDate. A NextUpdateDate left at
        // its default (DateTime.MinValue, for example after InitWithContext or an empty modifier)
        // lets the first call run at once.
        if (NextUpdateDate > curretnDate)
        {
            return;
        }
        // The next date is set before any roll, so a call that changes nothing still waits a full
        // updateSpan before the next attempt.
        NextUpdateDate = curretnDate + Holder.updateSpan.SystemTimeSpan;
        // Removal is tried first and ends the call, so one update never both removes and adds. For
        // example, with removeTurretRate 0.2, a roll of 0.1 removes a turret, while a roll of 0.5
        // moves on to the add check.
        if (stationTurretsData.Count > 0 && Holder.removeTurretRate > Game.random.Value)
        {
            stationTurretsData.RemoveAt(0);
            return;
        }
        // This is the number of free slots. For example, MaxTurretCount 5 with 3 turrets stocked
        // gives 2. A result of 0 or less, meaning stock at or above the cap, stops the call.
        var turretCount = MaxTurretCount - stationTurretsData.Count;
        // Stock is added only when the roll is below addTurretRate, so a higher rate means
        // more additions.
        if (turretCount <= 0 || Holder.addTurretRate <= Game.random.Value)
            return;

        // The candidates depend on this station's type, and a new empty list is passed as the
        // first argument. If there are no candidates, nothing is added.
        var turretDataList = Holder.GetTurretDataList(new List<TurretSaveData>(), StationType);
        if (turretDataList.Count == 0)
            return;

        // At most one turret is added per update, so filling several free slots takes several
        // updates.
        var turretData = turretDataList[Game.random.Range(0, turretDataList.Count)];
        stationTurretsData.Add(turretData);
    }

    /// <summary>
    /// Replaces only the station turret list, wrapping each save entry in a new TurretArsenalData.
    /// The device lists, player lists and NextUpdateDate are left unchanged, and a null argument
    /// throws in the foreach.
    /// </summary>
    public void ApplyTurretSaveData(List<TurretSaveData> saveDataList)
    {
        stationTurretsData = new List<TurretArsenalData>();
        foreach (var turretData in saveDataList)
        {
            stationTurretsData.Add(new TurretArsenalData(turretData));
        }
    }

    /// <summary>
    /// Данные о турелях, находящихся на станции
    /// </summary>
    public List<TurretSaveData> StationTurretsData
    {
        get
        {
            // A new list of each turret's SaveData is built on every read, so adding to or
            // removing from the returned list does not change the stock.
            var turretSaveDataList = new List<TurretSaveData>();
            foreach (var turretArsenalData in stationTurretsData)
            {
                turretSaveDataList.Add(turretArsenalData.SaveData);
            }
            return turretSaveDataList;
        }
    }

    /// <summary>
    /// Возвращает модификатор
    /// </summary>
    /// <returns></returns>
    public StationArsenalModifier GetModifier()
    {
        // Each of the four lists in the modifier is a new list, so later changes to this arsenal's
        // lists do not change a modifier that was already taken.
        StationArsenalModifier mod = new StationArsenalModifier();
        mod.nextUpdateDate = NextUpdateDate;

        mod.stationTurretSaveData = new List<TurretSaveData>();
        foreach (var turretArsenalData in stationTurretsData)
        {
            mod.stationTurretSaveData.Add(turretArsenalData.SaveData);
        }

        mod.stationDeviceSaveData = new List<DeviceSaveData>();
        foreach (var deviceSaveData in stationDevicesData)
        {
            mod.stationDeviceSaveData.Add(deviceSaveData);
        }

        mod.playerTurretSaveData = new List<TurretSaveData>();
        foreach (var turretSaveData in playerTurretsData)
        {
            mod.playerTurretSaveData.Add(turretSaveData);
        }

        mod.playerDeviceSaveData = new List<DeviceSaveData>();
        foreach (var deviceSaveData in playerDevicesData)
        {
            mod.playerDeviceSaveData.Add(deviceSaveData);
        }
        return mod;
    }

    /// <summary>
    /// Применение модификатора
    /// </summary>
    /// <param name="mod"></param>
    public void ApplyModifier(StationArsenalModifier mod)
    {
        // A null modifier is replaced by an empty one. This empties all four lists and resets
        // NextUpdateDate to its default, so the next Update call is due at once.
        if (mod == null)
        {
            mod = new StationArsenalModifier();
        }
        // MaxTurretCount and StationType are not part of the modifier; they keep the values
        // InitWithContext set.
        NextUpdateDate = mod.nextUpdateDate;
        stationTurretsData = new List<TurretArsenalData>();
        foreach (var turretSaveData in mod.stationTurretSaveData)
        {
            stationTurretsData.Add(new TurretArsenalData(turretSaveData));
        }
        stationDevicesData = new List<DeviceSaveData>();
        foreach (var deviceSaveData in mod.stationDeviceSaveData)
        {
            stationDevicesData.Add(deviceSaveData);
        }
        playerTurretsData = new List<TurretSaveData>();
        foreach (var turretSaveData in mod.playerTurretSaveData)
        {
            playerTurretsData.Add(turretSaveData);
        }

        playerDevicesData = new List<DeviceSaveData>();
        foreach (var deviceSaveData in mod.playerDeviceSaveData)
        {
            playerDevicesData.Add(deviceSaveData);
        }
    }

    /// <summary>
    /// Инициализация с использованием контекста
    /// </summary>
    /// <param name="context"></param>
    public void InitWithContext(WorldMapTownContext context)
    {
        MaxTurretCount = context.maxTurretCount;
        StationType = context.stationType;

        // Null lists in the context become empty lists, so later code can loop over every list
        // without null checks.
        stationTurretsData = new List<TurretArsenalData>();
        if (context.stationTurretsData != null)
        {
            foreach (var turretData in context.stationTurretsData)
            {
                stationTurretsData.Add(new TurretArsenalData(turretData));
            }
        }

        stationDevicesData = context.stationDevicesData != null ?
            new List<DeviceSaveData>(context.stationDevicesData) :
            new List<DeviceSaveData>();

        // Player lists always start empty here; only ApplyModifier fills them.
        playerTurretsData = new List<TurretSaveData>();
        playerDevicesData = new List<DeviceSaveData>();

    }

    /// <summary>
    /// Ссылка на настройки
    /// </summary>
    public static ArsenalHolder Holder
    {
        get
        {
            var ctx = SpecialModifiersGUI.Context;
            // The holder is found once on the prefab referenced by the GUI context and then
            // cached. SpecialModifiersGUI.Context is still read on every access.
            return _arsenalHolder ?? (_arsenalHolder = ctx.PrefStationArsenalHolder.GetComponent<ArsenalHolder>());
        }
    }
    private static ArsenalHolder _arsenalHolder;

    /// <summary>
    /// Рисует отладочную информацию
    /// </summary>
    /// <param name="pos">Позиция на экране</param>
    public static void DrawDebugInfo(Rect pos)
    {
        pos.x += 200;
        pos.y += 100;

        var posx = pos.x;
        var posy = pos.y;
        var towns = Game.wmNodeManager.TownListSorted;
        var drawTitle = true;
        // The first pass draws the header row and then decrements i, so towns[0] is handled again
        // as a data row. With 3 towns, the loop body runs 4 times.
        for (int i = 0, count = towns.Count; i < count; i++)
        {
            pos.x = posx;
            var town = towns[i];
            // The town at the player's current node is left out of the data rows. The continue
            // also skips the 20-pixel row step, so no empty row is left.
            if (town.ParentId == Game.player.CurrentNodeId && !drawTitle)
            {
                continue;
            }
            var arsenal = town.Arsenal;
            if (drawTitle)
            {
                UIHelper.AlignmentCenter(150);
                UIHelper.DrawLine(ref pos, "Town".SetColor(Color.yellow));
            }
            else
            {
                pos.height = 20;
                pos.width = 150;
                if (GUI.Button(pos, town.Name, UIHelper.GUIStyleButton))
                    detailedDepoId = town.ParentId;
                pos.x += 150;
            }
            string text = drawTitle
              ? "Update".SetColor(Color.yellow)
              : arsenal.NextUpdateDate.ToShortDateString().SetColor(Color.grey);
            UIHelper.AlignmentCenter(80);
            UIHelper.DrawLine(ref pos, text);
            int max = arsenal.MaxTurretCount;
            int curr = arsenal.TurretCount;
            // The count is grey when stock equals the cap, cyan when below it, and the negative
            // colour when above it, for example 6/5.
            Color color = curr == max ? Color.grey : curr < max ? Color.cyan : UIHelper.clrNegativeDarkBG;
            text = Game.player.CurrentNodeId != town.ParentId
              ? curr.ToString().SetColor(color) + ("/" + max).SetColor(Color.grey)
              : "-".SetColor(Color.grey);
            if (drawTitle)
            {
                text = "Turrets".SetColor(Color.yellow);
            }
            UIHelper.AlignmentCenter(60);
            UIHelper.DrawLine(ref pos, text);
            if (drawTitle)
            {
                --i;
                drawTitle = false;
            }
            pos.y += 20f;
        }

        // The detail panel is drawn 400 pixels right of the table's left edge and starts at the
        // table's top row.
        posx += 400;
        pos.x = posx;
        pos.y = posy;
        if (detailedDepoId != -1)
        {
            var town = Game.wmNodeManager.GetTown(detailedDepoId);
            // If no town is found for the selected id, the detail panel is not drawn.
            if (town != null)
            {
                UIHelper.AlignmentCenter(400);
                UIHelper.DrawLine(ref pos, town.Name.SetColor(Color.yellow));
                pos.y += 20;
                var turrets = town.Arsenal.stationTurretsData;
                foreach (var turret in turrets)
                {
                    pos.x = posx;
                    UIHelper.AlignmentLeft(400);
                    UIHelper.DrawLine(ref pos, turret.Context.name.SetColor(UIHelper.ClrHighlight));
                    pos.y += 20;
                }
            }
        }
    }
}
