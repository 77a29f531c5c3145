/*
 * Tracks the breakages one carriage currently has, stored as indices into a shared definition
 * table, and turns them into capped speed, power and coal-consumption penalties. IsLocomotive
 * picks the table: the locomotive list or the ordinary carriage list. Update rolls a random check
 * scaled by distance, wear and durability. On success, CreateBreakage picks one definition by
 * weighted draw, adds it, recomputes the penalties and may take HP. Fix, Clear and CreateBreakage
 * each end in UpdateInfluence, so the rates always match the list. The static Holder is fetched
 * lazily from a prefab and shared by every instance; static helpers and the nested
 * Factory/UIBreakageContent build UI text, colors and snapshots.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class CarriageBreakage
{
    /// <summary>
    /// The carriage supplies mileage, durability, HP and name, and receives damage and tooltip
    /// invalidation.
    /// </summary>
    protected readonly Carriage _carriage;
    /// <summary>
    /// Shared by all instances and filled on the first read of Holder; it stays set after that.
    /// </summary>
    static CarriageBreakageHolder _holder;
    /// <summary>
    /// Update looks up this key through Game.featureManager and skips the roll entirely when the
    /// value is false.
    /// </summary>
    readonly WhatKey breakegesEnabledKey = new CustomWhatKey("CarriageBreakages");

    /// <summary>
    /// The incoming sequence is copied, so later changes to the caller's collection do not reach
    /// BreakageList; null gives an empty list. The closing UpdateInfluence reads Holder, so the
    /// holder prefab must be reachable when a carriage is built.
    /// </summary>
    protected CarriageBreakage(Carriage carriage, IEnumerable<int> breakageList)
    {
        _carriage = carriage;
        // Read once here; every later table lookup uses this copy to choose between the locomotive
        // and carriage tables.
        IsLocomotive = carriage.IsLocomotive;
        BreakageList = breakageList != null ? new List<int>(breakageList) : new List<int>();
        UpdateInfluence();
    }

    public bool IsLocomotive { get; private set; }

    public List<int> BreakageList { get; private set; }

    /// <summary>
    /// These three rates are written only by UpdateInfluence, each as a sum over the current
    /// breakages capped by the holder's maximum.
    /// </summary>
    public float SpeedLossRate { get; private set; }
    public float PowerLossRate { get; private set; }
    public float CoalConsumptionIncreasesRate { get; private set; }

    public bool IsNotEmpty
    {
        get
        {
            return BreakageList.Count > 0;
        }
    }

    public static CarriageBreakageHolder Holder
    {
        get
        {            
            // On first access the holder component is taken from the prefab referenced by the GUI
            // modifiers context and Init is called once; later calls return the cached instance
            // without re-running Init.
            if (_holder == null)
            { 
            SpecialModifiersGUIContext context = SpecialModifiersGUI.Context;
            _holder = context.PrefCarriageBreakage.GetComponent<CarriageBreakageHolder>();
            _holder.Init();
            }
            return _holder;
        }
    }

    /// <summary>
    /// Always the exact negation of IsNotEmpty.
    /// </summary>
    public bool IsBreakageEmpty
    {
        get
        {
            return BreakageList.Count == 0;
        }
    }

    /// <summary>
    /// 1 - new carriage, 0 - very old carriage
    /// </summary>
    public float CarriageCondition
    {
        get
        {
            // Mirrors the mileage rate, for example a rate of 0.3 gives a condition of 0.7.
            return 1 - _carriage.MileageRate01;
        }
    }

    public void Fix(int breakageIndex)
    {
        // List.Remove drops only the first matching entry, and an index that is not present leaves
        // the list unchanged; the rates are recomputed either way.
        BreakageList.Remove(breakageIndex);
        UpdateInfluence();
    }

    public void UpdateInfluence()
    {
        // Every index in BreakageList must be valid for the table chosen by IsLocomotive, because
        // each one is used directly as a table index below.
        CarriageBreakageContextFList context = GetBreakageContextList(IsLocomotive);
        // The totals are reset first so that repeated calls recompute the sums instead of piling
        // onto the previous results.
        SpeedLossRate = 0;
        PowerLossRate = 0;
        CoalConsumptionIncreasesRate = 0;

        for (int i = 0, count = BreakageList.Count; i < count; i++)
        {
            CarriageBreakageContext breakage = context[BreakageList[i]];
            SpeedLossRate += breakage.speedLossRate;
            PowerLossRate += breakage.powerLossRate;
            CoalConsumptionIncreasesRate += breakage.coalConsumptionIncreasesRate;
        }

        CarriageBreakageHolder holder = CarriageBreakage.Holder;
        // Example: two breakages with speed loss 0.2 and 0.25 sum to 0.45; with maxSpeedLossRate
        // 0.3 the stored rate becomes 0.3. A negative sum is floored at 0.
        SpeedLossRate = Mathf.Clamp(SpeedLossRate, 0, holder.maxSpeedLossRate);
        PowerLossRate = Mathf.Clamp(PowerLossRate, 0, holder.maxPowerLossRate);
        CoalConsumptionIncreasesRate = Mathf.Clamp(CoalConsumptionIncreasesRate, 0, holder.maxCoalConsumptionIncreasesRate);

        // Invalidated so the carriage tooltip is rebuilt from the new rates.
        _carriage.InvalidateToolTip();
    }

    public virtual CarriageBreakageManager.BreakageUIInfo Update(float distanceKm, float breakageProbabilityReductionCoefficient)
    {
        // When the feature is off, no roll happens and null is returned.
        if (!Game.featureManager.FeatureValue(breakegesEnabledKey, true))
        {
            return null;
        }
        
        float breakagePossible = BreakageChance * breakageProbabilityReductionCoefficient;
        // Chance for this check = BreakageChance × coefficient × distance /
        // distanceForCheckInUIKm. Example: chance 0.1, coefficient 0.5, 20 km travelled, 10 km
        // reference gives 0.1, so a breakage is created when rand falls below 0.1.
        float testBreakage = breakagePossible * distanceKm / Holder.distanceForCheckInUIKm;
        float rand = Game.random.Value;        
        bool createBreakage = testBreakage > rand;
        // Null means no breakage, either because the roll failed or because CreateBreakage
        // rejected its pick.
        return createBreakage ? CreateBreakage() : null;
    }

    public void Clear()
    {
        BreakageList.Clear();
        UpdateInfluence();
    }

    /// <summary>
    /// The base probability comes from the train modifiers for the current mileage rate. It is
    /// scaled by (1 - Durability) and then by the holder's global rate. Example: 0.2 × (1 - 0.25) ×
    /// 2 = 0.3. A durability of 1 makes the chance zero.
    /// </summary>
    public float BreakageChance
    {
        get
        {            
            CarriageBreakageHolder constHolder = CarriageBreakage.Holder;
            SpecialModifiersTrainContext context = SpecialModifiersTrain.Context;
            float breakageChance = context.GetBreakageProbabilityByDepreciation(_carriage.MileageRate01);
            breakageChance *= 1 - _carriage.Durability;
            return breakageChance * constHolder.breakageChanceRate;
        }
    }

    protected CarriageBreakageManager.BreakageUIInfo CreateBreakage()
    {
        // Candidates and their weights come from the holder, filtered by locomotive flag and
        // relative HP.
        List<Tuple<int, float>> breakageListBuffer = Holder.GetNormalizedBreakageList(IsLocomotive, _carriage.RelativeHp);
        float testBreakage = Game.random.Value;
        int currentBreakage = -1;
        // Cumulative draw: rand 0.55 against weights 0.3, 0.2, 0.5 leaves 0.25, then 0.05, then
        // -0.45, so the third entry wins. If the weights run out before the value reaches zero,
        // currentBreakage stays -1.
        foreach (Tuple<int, float> pair in breakageListBuffer)
        {
            testBreakage -= pair.Second;
            if (testBreakage <= 0)
            {
                currentBreakage = pair.First;
                break;
            }
        }
        
        // A breakage the carriage already has is not added twice, and no UI info is produced for
        // it.
        if (currentBreakage == -1 || BreakageList.Contains(currentBreakage))
        {
            return null;
        }
        else
        {
            // Clamped to the table bounds before it is stored, so the index is safe for the table
            // lookups that follow.
            currentBreakage = Mathf.Clamp(currentBreakage, 0, GetBreakageContextList(IsLocomotive).Count - 1);
            BreakageList.Add(currentBreakage);
            // Rates are recomputed before the HP hit, so the new breakage's penalties apply even
            // when the HP step removes nothing.
            UpdateInfluence();
            ApplyHpDecrease(GetBreakageContextList(IsLocomotive)[currentBreakage]);
        }

        CarriageBreakageManager.BreakageUIInfo uiInfo = new CarriageBreakageManager.BreakageUIInfo();
        uiInfo.caption = GetName(IsLocomotive, currentBreakage);
        uiInfo.description = GetDescription(IsLocomotive, currentBreakage);
        _carriage.InvalidateToolTip();

        return uiInfo;
    }

    /// <summary>
    /// Removes baseHp × hpDecreaseRate, but never below the floor baseHp × (1 - maxHpDecreaseRate).
    /// Example: base 1000 and max 0.4 give a floor of 600; at 650 HP with a rate of 0.1 it wants to
    /// remove 100 but only removes 50. At or below the floor, nothing is removed.
    /// </summary>
    void ApplyHpDecrease(CarriageBreakageContext context)
    {
        float hpDecRate = context.hpDecreaseRate;
        if (MathHelper.IsZero(hpDecRate))
        {
            return;
        }

        float hp = _carriage.Hp;
        float baseHp = _carriage.BaseHp;
        float limitHp = baseHp * (1 - Holder.maxHpDecreaseRate);

        float hpCanBeRemoved = hp - limitHp;
        if (hpCanBeRemoved > 0)
        {
            float hpToRemove = baseHp * hpDecRate;
            hpToRemove = Mathf.Min(hpCanBeRemoved, hpToRemove);
            if (MathHelper.IsNotZero(hpToRemove))
            {
                _carriage.AcceptDamage(hpToRemove, false, new Vector3());
            }
        }
    }

    /// <summary>
    /// The list is walked from last to first, so the most recently added breakage comes first.
    /// Newlines separate the entries with none after the last, and an empty list gives an empty
    /// string.
    /// </summary>
    public static string GetAllDescription(bool isLocomotive, List<int> breakageList)
    {
        StringBuilder builder = new StringBuilder();
        for (int i = breakageList.Count - 1; i >= 0; i--)
        {
            builder.Append(GetDescription(isLocomotive, breakageList[i]));
            if (i > 0)
            {
                builder.Append(Environment.NewLine);
            }
        }
        return builder.ToString();
    }

    public static CarriageBreakageContextFList GetBreakageContextList(bool isLocomotive)
    {
        return isLocomotive ? Holder.locomotiveBreakageList : Holder.carriageBreakageList;
    }

    /// <summary>
    /// Starts at Low and keeps the highest level found, comparing by the enum's declaration order;
    /// an empty list therefore yields the Low color.
    /// </summary>
    public static Color GetIconColor(bool isLocomotive, List<int> breakageList)
    {
        CarriageBreakageContext.EDangerLevel maxDanger = CarriageBreakageContext.EDangerLevel.Low;
        CarriageBreakageContextFList context = CarriageBreakage.GetBreakageContextList(isLocomotive);
        foreach (int idx in breakageList)
        {
            CarriageBreakageContext breakage = context[idx];
            if (maxDanger < breakage.dangerLevel)
            {
                maxDanger = breakage.dangerLevel;
            }
        }
        return GetColorByDangerLevel(maxDanger);
    }

    static Color GetColorByDangerLevel(CarriageBreakageContext.EDangerLevel dngLevel)
    {
        switch (dngLevel)
        {
            case CarriageBreakageContext.EDangerLevel.Low:
                return Color.cyan;
            case CarriageBreakageContext.EDangerLevel.Medium:
                return Color.yellow;
            case CarriageBreakageContext.EDangerLevel.Hight:
                return Color.red;
            // Any level outside the three named values falls back to the UI highlight color.
            default:
                return UIHelper.ClrHighlight;
        }
    }

    public static string GetName(bool isLocomotive, int breakageIndex)
    {
        CarriageBreakageContext context = GetBreakageContextList(isLocomotive)[breakageIndex];
        return context.Name.Localize(ELCategory.Carriage);
    }

    /// <summary>
    /// Builds one localized fragment, with a trailing space, for each non-zero rate; if every rate
    /// is zero the result is an empty string.
    /// </summary>
    public static string GetDescription(bool isLocomotive, int breakageIndex)
    {
        CarriageBreakageContext context = GetBreakageContextList(isLocomotive)[breakageIndex];
        StringBuilder builder = new StringBuilder();
        if (MathHelper.IsNotZero(context.speedLossRate))
        {
            builder.Append("Speed loss: {rate}".Localize(ELCategory.Carriage));
            // Replace scans the whole builder, but earlier placeholders have already been filled,
            // so only the fragment just appended changes.
            builder.Replace("{rate}", UIHelper.PercentToString(context.speedLossRate, true));
            builder.Append(" ");
        }
        if (MathHelper.IsNotZero(context.powerLossRate))
        {
            builder.Append("Power loss: {rate}".Localize(ELCategory.Carriage));
            builder.Replace("{rate}", UIHelper.PercentToString(context.powerLossRate, true));
            builder.Append(" ");
        }
        if (MathHelper.IsNotZero(context.coalConsumptionIncreasesRate))
        {
            builder.Append("Coal consumption: {rate}".Localize(ELCategory.Carriage));
            builder.Replace("{rate}", UIHelper.PercentToString(context.coalConsumptionIncreasesRate, true));
            builder.Append(" ");
        }
        if (MathHelper.IsNotZero(context.hpDecreaseRate))
        {
            builder.Append("HP decrease: {rate}".Localize(ELCategory.Carriage));
            builder.Replace("{rate}", UIHelper.PercentToString(context.hpDecreaseRate, true));
            builder.Append(" ");
        }
        return builder.ToString();
    }

    /// <summary>
    /// Debug table for this carriage, drawn row by row through the ref pos, with each row 22 px
    /// below the previous one. The first pass draws the header (name, break chance, HP buttons and
    /// column titles), then resets i so the real rows start from index 0. Clicking a row button
    /// toggles that breakage index in BreakageList.
    /// </summary>
    public void DrawDebugInfo(ref Rect pos)
    {
        float hMargin = pos.x;
        CarriageBreakageContextFList constHolder = GetBreakageContextList(IsLocomotive);
        UIHelper.CurrentGuiStyle.alignment = TextAnchor.MiddleRight;
        bool drawHeader = true;
        for (int i = 0, count = constHolder.Count; i < count; i++)
        {
            pos.x = hMargin;
            bool contains = BreakageList.Contains(i);
            CarriageBreakageContext breakageContext = constHolder[i];

            StringBuilder builder = new StringBuilder();
            string breakeageName = breakageContext.Name;
            Color color = contains ? GetColorByDangerLevel(breakageContext.dangerLevel) : Color.gray;
            // The shared button alignment is saved here and restored after the row, so other GUI
            // code keeps its own style.
            TextAnchor alignment = UIHelper.GUIStyleButton.alignment;
            UIHelper.GUIStyleButton.alignment = TextAnchor.MiddleRight;
            UIHelper.CurrentWidth = 400;
            bool apply = false;
            if (drawHeader)
            {
                breakeageName = " (" + UIHelper.PercentToString(BreakageChance, true) + ")";
                breakeageName = breakeageName.SetColor(UIHelper.clrCream);
                UIHelper.DrawLine(ref pos, _carriage.Name + breakeageName);

                // Each HP button adds or removes a fixed 27% of base HP.
                float HP_CONSTANT = _carriage.BaseHp * 0.27f;
                Rect fixPos = pos;
                fixPos.x = hMargin;
                UIHelper.CurrentWidth = 60;
                if (UIHelper.DrawButton(ref fixPos, "+ HP".SetColor(Color.green)))
                {
                    _carriage.AcceptFix(HP_CONSTANT);
                }
                if (UIHelper.DrawButton(ref fixPos, "- HP".SetColor(Color.red)))
                {
                    _carriage.AcceptDamage(HP_CONSTANT, false, new Vector3());
                }
            }
            else
            {
                builder.Append(breakeageName.SetColor(color));
                breakeageName = ": " + UIHelper.PercentToString(Holder.NormalizedLocomotiveBreakageList[i].Second, true);
                builder.Append(breakeageName.SetColor(color));

                // pos is restored after the empty DrawLine so the toggle button lands on the same
                // spot.
                Rect backupPos = pos;
                UIHelper.DrawLine(ref pos, string.Empty);
                pos = backupPos;

                if (UIHelper.DrawButton(ref pos, builder.ToString()))
                {
                    if (contains)
                    {
                        BreakageList.Remove(i);
                    }
                    else
                    {
                        BreakageList.Add(i);
                    }
                    apply = true;
                }
            }
            UIHelper.GUIStyleButton.alignment = alignment;

            if (apply)
            {
                // After a toggle, the user train's manager recomputes every carriage's influence
                // and the train totals, then the UI refreshes.
                Train.userTrain.BreakageManager.Update();
                UIManager.instance.UpdateUI();
            }

            UIHelper.CurrentWidth = 60;
            breakeageName = drawHeader ? "LEVEL".SetColor(Color.yellow) : breakageContext.dangerLevel.ToString().SetColor(UIHelper.clrCream);
            UIHelper.DrawLine(ref pos, breakeageName);
            breakeageName = drawHeader ? "DANGER".SetColor(Color.yellow) : Holder.GetDangerLevelContext(breakageContext.dangerLevel).dangerPoints.ToString().SetColor(UIHelper.clrCream);
            UIHelper.DrawLine(ref pos, breakeageName);
            breakeageName = drawHeader ? "SPEED".SetColor(Color.yellow) : UIHelper.PercentToString(constHolder[i].speedLossRate, true).SetColor(color);
            UIHelper.DrawLine(ref pos, breakeageName);
            breakeageName = drawHeader ? "POWER".SetColor(Color.yellow) : UIHelper.PercentToString(constHolder[i].powerLossRate, true).SetColor(color);
            UIHelper.DrawLine(ref pos, breakeageName);
            breakeageName = drawHeader ? "COAL".SetColor(Color.yellow) : UIHelper.PercentToString(constHolder[i].coalConsumptionIncreasesRate, true).SetColor(color);
            UIHelper.DrawLine(ref pos, breakeageName);
            breakeageName = drawHeader ? "HP".SetColor(Color.yellow) : UIHelper.PercentToString(constHolder[i].hpDecreaseRate, true).SetColor(color);
            UIHelper.DrawLine(ref pos, breakeageName);

            if (drawHeader)
            {
                drawHeader = false;
                // Set to -1 so the loop increment returns to 0; the header pass uses up that first
                // iteration without drawing row 0.
                i = -1;
            }

            pos.y += 22;
        }
    }

    public class Factory
    {
        /// <summary>
        /// Passing a saved list restores earlier breakages; leaving it null starts the carriage
        /// with none.
        /// </summary>
        public static CarriageBreakage Create(Carriage carriage, List<int> savedBreakageList = null)
        {
            return new CarriageBreakage(carriage, savedBreakageList);
        }

        public static UIBreakageContent CreateUIBreakageContent(bool isLocomotive, IEnumerable<int> breakageList)
        {
            return new UIBreakageContent(isLocomotive, breakageList);
        }

        public static UIBreakageContent CreateUIBreakageContent(Carriage carriage)
        {
            // Reads carriage.Breakage directly, so the carriage must already have its breakage
            // object.
            return new UIBreakageContent(carriage.IsLocomotive, carriage.Breakage.BreakageList);
        }
    }

    /// <summary>
    /// Snapshot for the UI: the list is copied and IconColor and Text are computed once in the
    /// constructor, so later breakages do not change an existing instance.
    /// </summary>
    public class UIBreakageContent
    {
        readonly List<int> _breakageList;
        public UIBreakageContent(bool isLocomotive, IEnumerable<int> breakageList)
        {
            _breakageList = breakageList != null ? new List<int>(breakageList) : new List<int>();
            IconColor = CarriageBreakage.GetIconColor(isLocomotive, _breakageList);
            Text = CarriageBreakage.GetAllDescription(isLocomotive, _breakageList);
        }

        public Color IconColor { get; private set; }
        public string Text { get; private set; }
        public bool IsBreakagePresent
        {
            get
            {
                return _breakageList.Count > 0;
            }
        }

    }
}
