/*
 * Tracks the carriages under repair in one town and advances their repair each game hour.
 * RegisterCarriage adds one RepairEntityData per carriage UID. OnHourUpdate spends the elapsed
 * hours first on queued breakages and then on HP, at the hourly rate from the base class.
 * UnregisterCarriage removes the entry, raises the repair-complete time flag and posts a message.
 * A carriage is repaired through its live object while the player is at this town's station, and
 * otherwise through its saved data in the town depot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using UnityEngine;


public class CarriageRepairService : BaseRepairService
{
    /// <summary>
    /// Supplies the town name and the depot whose saved carriages are searched when a carriage has
    /// no live object.
    /// </summary>
    private readonly WorldMapTown _currentTown;

    public CarriageRepairService(WorldMapTown currentTown)
    {
        _currentTown = currentTown;
    }

    /// <summary>
    /// Wraps the live list, so callers see later registrations but cannot add or remove entries
    /// themselves.
    /// </summary>
    public ReadOnlyCollection<RepairEntityData> Entities
    {
        get { return _entities.AsReadOnly(); }
    }

    private List<RepairEntityData> _entities;

    protected override void InitInternal(RepairServiceContext context)
    {
        // Copies the context list, so registrations made here do not change the list held by the
        // context.
        _entities = new List<RepairEntityData>(context.enititesData);
    }

    public override RepairServiceContext GetContext()
    {
        RepairServiceContext context = new RepairServiceContext();
        context.costPerHP = CostPerHP;
        context.amountPerDay = HpAmountPerDay;
        context.maxEntities = MaxEntities;
        // Only the list is copied, so the RepairEntityData items themselves are shared between
        // this service and the returned context.
        context.enititesData = new List<RepairEntityData>(_entities);
        return context;
    }

    public override string TownName
    {
        get { return _currentTown.Name; }
    }

    public string GetRepairTime(Carriage carriage)
    {
        string result = "Expected repair time".Localize(ELCategory.Tooltip) + ": ";
        // Missing HP is truncated to whole points before the hour estimate is made.
        int missingHp = (int)(carriage.BaseHp - carriage.Hp);
        // For example, 95 missing HP at 10 HP per hour gives 9.5, which is rounded up to 10 hours;
        // each breakage then adds its fixed repair hours on top.
        int hours = Mathf.CeilToInt(missingHp / HpAmountPerHour);
        for (int i = 0; i < carriage.Breakage.BreakageList.Count; i++)
        {
            int breakageIndex = carriage.Breakage.BreakageList[i];
            // Breakage entries are indices into a context list, and that list differs for
            // locomotives and ordinary carriages.
            CarriageBreakageContext carriageBreakageContext = CarriageBreakage.GetBreakageContextList(carriage.IsLocomotive)[breakageIndex];
            hours += carriageBreakageContext.FixTimeHours;
        }
        result += UIHelper.HoursShortToString(hours);
        return result;
    }

    public void RegisterCarriage(RepairCarriageTransaction transaction)
    {
        // A carriage UID may appear only once; registering a duplicate leaves the list unchanged
        // and only logs a warning.
        bool alreadyRegistered = false;
        for (int i = 0; i < _entities.Count; i++)
        {
            RepairEntityData repairEntityData = _entities[i];
            if (repairEntityData.entityUID == transaction.Carriage.UID)
            {
                alreadyRegistered = true;
                break;
            }
        }
        if (!alreadyRegistered)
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
    /// Sums the remaining service hours and the hours of every queued breakage from the saved
    /// entry, rather than estimating from current HP; an unknown UID gives 0.
    /// </summary>
    public int GetRemaindHours(int uid)
    {
        int hours = 0;
        RepairEntityData repairEntityData = _entities.Find((RepairEntityData x) => x.entityUID == uid);
        if (repairEntityData != null)
        {
            hours += repairEntityData.serviceTimeLeft;
            foreach (BreakageSerializeData breakageSerializeData in repairEntityData.breakageSerializeList)
            {
                hours += breakageSerializeData.timeHours;
            }
        }
        return hours;
    }

    /// <summary>
    /// The forced flag only switches the message between "stopped" and "complete"; the entry is
    /// removed in both cases.
    /// </summary>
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
            // The flag is raised on every removal, before the UI check, so it fires even when no
            // message can be shown.
            Game.timeLine.RaiseEventFlags(ETimeEventFlags.HealingOrRepairComplete);
            // Without a live UIManager the method ends after the removal and posts no message.
            if (UIManager.IsAlive)
            {
                string carriageName = "Carriage";
                // The live carriage's name is preferred. Otherwise, the first carriage of each
                // depot container is matched by its modifiers UID, and its item database name is
                // used.
                var carriage = Singleton<CarriageManager>.instance.GetByUID(entityUID);
                if (carriage != null)
                {
                    carriageName = carriage.Name;
                }
                else
                {
                    foreach (CarriageDataContainer carriageDataContainer in _currentTown.Depo.PlayerCarriageData)
                    {
                        if (carriageDataContainer.carriages.Count != 0)
                        {
                            var carriageData = carriageDataContainer.carriages[0];
                            if (carriageData.modifiersContext.uid == entityUID)
                            {
                                ItemContext itemContext = ItemDataBase.GetItemContext(carriageData.carriageSaveData.itemTypeUID);
                                carriageName = itemContext.name;
                                break;
                            }
                        }
                    }
                }
                // The template is localized before the placeholders are replaced, so translated
                // templates must keep both placeholders.
                string message = forced ? "{carriage} repair in {town} stopped" : "{carriage} repair in {town} complete";
                message = message.Localize(ELCategory.Carriage);
                message = message.Replace("{carriage}", carriageName.Localize(ELCategory.Name).SetColor(UIHelper.ClrHighlight));
                message = message.Replace("{town}", TownName.Localize(ELCategory.Name).SetColor(UIHelper.ClrHighlight));
                UIManager.instance.InfoPanel.AddText(message, false);
                return;
            }
        }
        else
        {
            // An unknown UID changes nothing and only logs a warning.
            Debug.LogWarning("Can't unregister carriage!");
        }
    }

    public override void OnHourUpdate(int hours)
    {
        // The loop runs over a copy, because UnregisterCarriage removes entries from _entities
        // during the loop.
        List<RepairEntityData> list = new List<RepairEntityData>(_entities);
        for (int i = 0; i < list.Count; i++)
        {
            bool repaired = false;
            RepairEntityData repairEntityData = list[i];
            // This is the hour budget for this carriage: breakages use it first, and whatever
            // remains repairs HP.
            int hoursLeft = hours;
            // The live carriage is used only in a station scene whose town is the player's current
            // node; otherwise the depot's saved data is searched, and both can end up null.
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
            if (breakageSerializeList.Count > 0)
            {
                // For example, with breakages of 3 and 5 hours and 4 hours elapsed, the first
                // breakage is fixed and removed (1 hour left), the second drops to 4 hours, and
                // the loop stops.
                while (breakageSerializeList.Count > 0)
                {
                    BreakageSerializeData breakageSerializeData = breakageSerializeList[0];
                    if (breakageSerializeData.timeHours > hoursLeft)
                    {
                        breakageSerializeData.timeHours -= hoursLeft;
                        break;
                    }
                    else
                    {
                        hoursLeft -= breakageSerializeData.timeHours;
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
                // While any breakage remains, the carriage gets no HP this update and cannot leave
                // the service.
                if (breakageSerializeList.Count > 0)
                    continue;
            }
            if (repairEntityData.serviceTimeLeft > 0)
            {
                // HP repair is capped by the remaining service time, so with 6 service hours left
                // and 8 hours to spend, only 6 hours of HP are applied.
                hoursLeft = Mathf.Min(hoursLeft, repairEntityData.serviceTimeLeft);
            }
            // The compound assignment runs before the third argument is read, so the result is the
            // reduced service time floored at zero; for example, 6 minus 6 gives 0.
            repairEntityData.serviceTimeLeft = Mathf.Clamp(repairEntityData.serviceTimeLeft -= hoursLeft, 0, repairEntityData.serviceTimeLeft);
            // For example, 6 hours at 10 HP per hour add 60 HP.
            float hpAmount = hoursLeft * HpAmountPerHour;
            if (carriage != null)
            {
                if (MathHelper.IsNotZero(hpAmount))
                {
                    carriage.AcceptFix(hpAmount, null);
                    // The carriage counts as repaired once its HP reaches its base HP.
                    repaired = (carriage.Hp >= carriage.BaseHp);
                }
            }
            else
            {
                if (carriageData != null && MathHelper.IsNotZero(hpAmount))
                {
                    // 1000 serves as base HP only when the item lookup fails, and that failure is
                    // logged.
                    float baseHp = 1000f;
                    var itemByTypeUID = ItemDataBase.GetItem<CarriageHolder, CarriageContext>(carriageData.carriageSaveData.itemTypeUID);
                    if (itemByTypeUID != null)
                    {
                        baseHp = itemByTypeUID.Context.hp;
                    }
                    else
                    {
                        Debug.LogError("Can't load carriage from item database with type UID: " + carriageData.carriageSaveData.itemTypeUID);
                    }
                    // Saved HP is kept as a fraction of base HP. A modifier of 0.5 on a base of
                    // 1000 is 500 HP; adding 60 gives 560, which is stored back as 0.56.
                    float hp = carriageData.modifiersContext.hpModifier * baseHp;
                    hp += hpAmount;
                    hp = Mathf.Clamp(hp, 0f, baseHp);
                    carriageData.modifiersContext.hpModifier = Mathf.Clamp01(hp / baseHp);
                    if (carriageData.modifiersContext.hpModifier >= 1f)
                    {
                        repaired = true;
                    }
                }
            }
            // A carriage leaves the service when it is fully repaired, or when its service time
            // reaches zero even if HP is still short.
            if (repaired || repairEntityData.serviceTimeLeft == 0)
            {
                UnregisterCarriage(repairEntityData.entityUID, false);
            }
        }
    }

    /// <summary>
    /// Prefers the live carriage's name over the context name; the town name is always filled in.
    /// </summary>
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

    /// <summary>
    /// Returns null when no entry has this UID.
    /// </summary>
    public RepairEntityData GetRepairDataByUID(int uid)
    {
        return _entities.Find((RepairEntityData item) => item.entityUID == uid);
    }
}
