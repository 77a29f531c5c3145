using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using UnityEngine;


public class CarriageRepairService : BaseRepairService
{
    private readonly WorldMapTown _currentTown;

    public CarriageRepairService(WorldMapTown currentTown)
    {
        _currentTown = currentTown;
    }

    public ReadOnlyCollection<RepairEntityData> Entities
    {
        get { return _entities.AsReadOnly(); }
    }

    private List<RepairEntityData> _entities;

    protected override void InitInternal(RepairServiceContext context)
    {
        // The list is copied, so later changes do not alter the context's list.
        _entities = new List<RepairEntityData>(context.enititesData);
    }

    public override RepairServiceContext GetContext()
    {
        RepairServiceContext context = new RepairServiceContext();
        context.costPerHP = CostPerHP;
        context.amountPerDay = HpAmountPerDay;
        context.maxEntities = MaxEntities;
        context.enititesData = new List<RepairEntityData>(_entities);
        return context;
    }

    public override string TownName
    {
        get { return _currentTown.Name; }
    }

    /// <summary>
    /// Estimate equals missing HP divided by the hourly rate, rounded up, plus each breakage's fix
    /// hours. For example, 25 HP missing at 10 per hour is 3 hours; with a 4-hour breakage the
    /// total is 7.
    /// </summary>
    public string GetRepairTime(Carriage carriage)
    {
        string result = "Expected repair time".Localize(ELCategory.Tooltip) + ": ";
        int num = (int)(carriage.BaseHp - carriage.Hp);
        int num2 = Mathf.CeilToInt(num / HpAmountPerHour);
        for (int i = 0; i < carriage.Breakage.BreakageList.Count; i++)
        {
            int num3 = carriage.Breakage.BreakageList[i];
            CarriageBreakageContext carriageBreakageContext = CarriageBreakage.GetBreakageContextList(carriage.IsLocomotive)[num3];
            num2 += carriageBreakageContext.FixTimeHours;
        }
        result += UIHelper.HoursShortToString(num2);
        return result;
    }

    /// <summary>
    /// Duplicate UIDs are rejected with a warning and never added twice.
    /// </summary>
    public void RegisterCarriage(RepairCarriageTransaction transaction)
    {
        bool flag = false;
        for (int i = 0; i < _entities.Count; i++)
        {
            RepairEntityData repairEntityData = _entities[i];
            if (repairEntityData.entityUID == transaction.Carriage.UID)
            {
                flag = true;
                break;
            }
        }
        if (!flag)
        {
            _entities.Add(new RepairEntityData(transaction));
            return;
        }
        Debug.LogWarning("Current carriage already in service!");
    }

    public bool IsContainEntity(int uid)
    {
        for (int i = 0; i < _entities.Count; i++)
        {
            RepairEntityData repairEntityData = _entities[i];
            if (repairEntityData.entityUID == uid)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Remaining service hours plus the hours of queued breakages. An unknown uid gives 0.
    /// </summary>
    public int GetRemaindHours(int uid)
    {
        int num = 0;
        RepairEntityData repairEntityData = _entities.Find((RepairEntityData x) => x.entityUID == uid);
        if (repairEntityData != null)
        {
            num += repairEntityData.serviceTimeLeft;
            foreach (BreakageSerializeData breakageSerializeData in repairEntityData.breakageSerializeList)
            {
                num += breakageSerializeData.timeHours;
            }
        }
        return num;
    }

    public void UnregisterCarriage(int uid, bool forced = false)
    {
        int index = -1;
        for (int i = 0; i < _entities.Count; i++)
        {
            RepairEntityData repairEntityData = _entities[i];
            if (repairEntityData.entityUID == uid)
            {
                index = i;
                break;
            }
        }
        if (index != -1)
        {
            int entityUID = _entities[index].entityUID;
            _entities.RemoveAt(index);
            // The completion flag is raised for forced stops too, not only for finished repairs.
            Game.timeLine.RaiseEventFlags(ETimeEventFlags.HealingOrRepairComplete);
            if (UIManager.IsAlive)
            {
                string text = "Carriage";
                var byUID2 = Singleton<CarriageManager>.instance.GetByUID(entityUID);
                if (byUID2 != null)
                {
                    text = byUID2.Name;
                }
                else
                {
                    // When the carriage is not loaded, its name is looked up in the depot save
                    // data by the uid of the first carriage in each container.
                    foreach (CarriageDataContainer carriageDataContainer in _currentTown.Depo.PlayerCarriageData)
                    {
                        if (carriageDataContainer.carriages.Count != 0)
                        {
                            var carriageData = carriageDataContainer.carriages[0];
                            if (carriageData.modifiersContext.uid == entityUID)
                            {
                                ItemContext itemContext = ItemDataBase.GetItemContext(carriageData.carriageSaveData.itemTypeUID);
                                text = itemContext.name;
                                break;
                            }
                        }
                    }
                }
                string text2 = forced ? "{carriage} repair in {town} stopped" : "{carriage} repair in {town} complete";
                text2 = text2.Localize(ELCategory.Carriage);
                text2 = text2.Replace("{carriage}", text.Localize(ELCategory.Name).SetColor(UIHelper.ClrHighlight));
                text2 = text2.Replace("{town}", TownName.Localize(ELCategory.Name).SetColor(UIHelper.ClrHighlight));
                UIManager.instance.InfoPanel.AddText(text2, false);
                return;
            }
        }
        else
        {
            Debug.LogWarning("Can't unregister carriage!");
        }
    }

    /// <summary>
    /// Loops over a copy, because UnregisterCarriage removes entries during the loop.
    /// </summary>
    public override void OnHourUpdate(int hours)
    {
        List<RepairEntityData> list = new List<RepairEntityData>(_entities);
        for (int i = 0; i < list.Count; i++)
        {
            bool flag = false;
            RepairEntityData repairEntityData = list[i];
            int num = hours;
            // A live carriage is only used while the station of this service's town is loaded.
            // Otherwise repairs are applied to the depot save data.
            var carriage = !Game.IsStation || Station.Instance.CurrentTown.ParentId != Game.player.CurrentNodeId ? null : Singleton<CarriageManager>.instance.GetByUID(repairEntityData.entityUID);
            CarriageData carriageData = null;
            List<BreakageSerializeData> breakageSerializeList;
            if (carriage == null)
            {
                List<CarriageDataContainer> playerCarriageData = _currentTown.Depo.PlayerCarriageData;
                int j = 0;
                int count = playerCarriageData.Count;
                while (j < count)
                {
                    CarriageDataContainer carriageDataContainer = playerCarriageData[j];
                    if (carriageDataContainer.carriages.Count > 0 && carriageDataContainer.carriages[0].modifiersContext.uid == repairEntityData.entityUID)
                    {
                        carriageData = carriageDataContainer.carriages[0];
                        break;
                    }
                    j++;
                }
            }
            breakageSerializeList = repairEntityData.breakageSerializeList;
            // Breakages are fixed first, in order, and use up the hours. Any leftover hours go to
            // HP only once every breakage is fixed. For example, 5 hours against breakages of 3
            // and 4 fixes the first and leaves the second with 2.
            if (breakageSerializeList.Count > 0)
            {
                while (breakageSerializeList.Count > 0)
                {
                    BreakageSerializeData breakageSerializeData = breakageSerializeList[0];
                    if (breakageSerializeData.timeHours > num)
                    {
                        breakageSerializeData.timeHours -= num;
                        break;
                    }
                    else
                    {
                        num -= breakageSerializeData.timeHours;
                        breakageSerializeList.Remove(breakageSerializeData);
                        if (carriage != null)
                        {
                            carriage.Breakage.Fix(breakageSerializeData.index);
                        }
                        else if (carriageData != null)
                        {
                            carriageData.modifiersContext.breakageList.Remove(breakageSerializeData.index);
                        }
                    }
                }
                if (breakageSerializeList.Count > 0)
                    continue;
            }
            if (repairEntityData.serviceTimeLeft > 0)
            {
                // A positive serviceTimeLeft caps the HP hours. When the time is 0 already, all
                // leftover hours are used.
                num = Mathf.Min(num, repairEntityData.serviceTimeLeft);
            }
            repairEntityData.serviceTimeLeft = Mathf.Clamp(repairEntityData.serviceTimeLeft -= num, 0, repairEntityData.serviceTimeLeft);
            float num2 = num * HpAmountPerHour;
            if (carriage != null)
            {
                if (MathHelper.IsNotZero(num2))
                {
                    carriage.AcceptFix(num2, null);
                    flag = (carriage.Hp >= carriage.BaseHp);
                }
            }
            else
            {
                var carriageLoaded = carriageData;
                if (carriageLoaded != null && MathHelper.IsNotZero(num2))
                {
                    // Base HP of 1000 is used when the item type cannot be found.
                    float num4 = 1000f;
                    var itemByTypeUID = ItemDataBase.GetItem<CarriageHolder, CarriageContext>(carriageLoaded.carriageSaveData.itemTypeUID);
                    if (itemByTypeUID != null)
                    {
                        num4 = itemByTypeUID.Context.hp;
                    }
                    else
                    {
                        Debug.LogError("Can't load carriage from item database with type UID: " + carriageLoaded.carriageSaveData.itemTypeUID);
                    }
                    // Saved HP is stored as a fraction of base HP. For example, 0.5 of 1000 plus
                    // 100 repaired becomes 0.6.
                    float num5 = carriageLoaded.modifiersContext.hpModifier * num4;
                    num5 += num2;
                    num5 = Mathf.Clamp(num5, 0f, num4);
                    carriageLoaded.modifiersContext.hpModifier = Mathf.Clamp01(num5 / num4);
                    if (carriageLoaded.modifiersContext.hpModifier >= 1f)
                    {
                        flag = true;
                    }
                }
            }
            // The carriage leaves the service when it reaches full HP or when its service time
            // runs out.
            if (flag || repairEntityData.serviceTimeLeft == 0)
            {
                UnregisterCarriage(repairEntityData.entityUID, false);
            }
        }
    }

    private void ShowMessage(Carriage carriage, CarriageContext context, WorldMapTown town)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append("{carriageName} repair in {townName} is finished.".Localize(ELCategory.GameLogic));
        if (carriage != null)
        {
            stringBuilder.Replace("{carriageName}", carriage.Name);
        }
        else if (context != null)
        {
            stringBuilder.Replace("{carriageName}", context.name.Localize(ELCategory.GameLogic).SetColor(UIHelper.ClrHighlight));
        }
        stringBuilder.Replace("{townName}", town.Name.Localize(ELCategory.Name).SetColor(UIHelper.ClrHighlight));
        UIManager.instance.InfoPanel.AddText(stringBuilder.ToString(), false);
    }

    public RepairEntityData GetRepairDataByUID(int uid)
    {
        return _entities.Find((RepairEntityData item) => item.entityUID == uid);
    }
}
