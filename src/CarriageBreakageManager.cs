/*
 * Combines each carriage's breakage penalties into train-wide rates capped by the holder maxima.
 * It counts travelled distance and runs the per-carriage breakage roll only once
 * distanceForCheckKm is reached. Every loop skips separate tenders. Update(distance, coefficient)
 * returns null below the threshold. Otherwise it returns the new breakages (possibly none),
 * refreshes the totals if anything broke, and resets the counter. DrawDebugInfo shows the totals
 * and per-carriage tables and adds test buttons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CarriageBreakageManager
{
    readonly Train _train;
    /// <summary>
    /// Kilometres travelled since the last roll; set back to zero after every roll.
    /// </summary>
    float _distanceKm;

    public CarriageBreakageManager(Train train)
    {
        _train = train;
    }

    public float SpeedLossRate { get; private set; }
    public float PowerLossRate { get; private set; }
    public float CoalConsumptionRate { get; private set; }

    /// <summary>
    /// Calls UpdateInfluence on each carriage first so that its rates are current, then sums them.
    /// Example: three carriages each at 0.1 speed loss with a 0.25 cap give SpeedLossRate 0.25.
    /// </summary>
    public void Update()
    {
        float speedLossRate = 0;
        float powerLossRate = 0;
        float coalConsumptionIncreasesRate = 0;
        foreach (Carriage carriage in _train.Carriages)
        {
            if (carriage.IsSepareateTender)
            {
                continue;
            }
            CarriageBreakage breakage = carriage.Breakage;
            breakage.UpdateInfluence();
            speedLossRate += breakage.SpeedLossRate;
            powerLossRate += breakage.PowerLossRate;
            coalConsumptionIncreasesRate += breakage.CoalConsumptionIncreasesRate;
        }

        CarriageBreakageHolder holder = CarriageBreakage.Holder;
        SpeedLossRate = Mathf.Clamp(speedLossRate, 0, holder.maxSpeedLossRate);
        PowerLossRate = Mathf.Clamp(powerLossRate, 0, holder.maxPowerLossRate);
        CoalConsumptionRate = Mathf.Clamp(coalConsumptionIncreasesRate, 0, holder.maxCoalConsumptionIncreasesRate);
    }

    public List<BreakageUIInfo> Update(float distanceMeter, float breakageProbabilityReductionCoefficient)
    {
        // Meters are converted to kilometres, for example 1500 m adds 1.5.
        _distanceKm += distanceMeter*0.001f;
        if(_distanceKm < CarriageBreakage.Holder.distanceForCheckKm)
        {
            return null;
        }

        List<BreakageUIInfo> breakageUIInfo = new List<BreakageUIInfo>();
        foreach (Carriage carriage in _train.Carriages)
        {
            if (carriage.IsSepareateTender)
            {
                continue;
            }
            // Each carriage gets the full accumulated distance, so a stretch that overshoots the
            // threshold raises the chance in proportion.
            BreakageUIInfo uiInfo = carriage.Breakage.Update(_distanceKm, breakageProbabilityReductionCoefficient);
            if (uiInfo != null)
            {
                uiInfo.carriageName = carriage.Name;
                uiInfo.carriageIcon = carriage.Icon;
                breakageUIInfo.Add(uiInfo);
            }
        }
        // Totals are only recomputed when at least one carriage gained a breakage.
        if (breakageUIInfo.Count > 0)
        {
            Update();
        }
        // Reset whether or not anything broke, so the next roll needs another full threshold
        // distance.
        _distanceKm = 0;
        return breakageUIInfo;
    }

    /// <summary>
    /// Private; in this class only the debug Clear button calls it.
    /// </summary>
    void Clear()
    {
        foreach (Carriage carriage in _train.Carriages)
        {
            if (carriage.IsSepareateTender)
            {
                continue;
            }
            carriage.Breakage.Clear();
        }
    }

    /// <summary>
    /// pos is taken by value here, but each carriage table receives it by ref, so the rows stack
    /// downward.
    /// </summary>
    public void DrawDebugInfo(Rect pos)
    {
        float hMargin = pos.x;

        UIHelper.CurrentWidth = 230;
        String distCheckInfo = String.Format("Check every: {0} km", CarriageBreakage.Holder.distanceForCheckKm);
        UIHelper.DrawLine(ref pos, distCheckInfo.SetColor(Color.white));

        CarriageBreakageHolder holder = CarriageBreakage.Holder;
        String speedRateInfo = "SpeedLossRate: ".SetColor(Color.grey) + UIHelper.PercentToString(SpeedLossRate, false);
        String maxSpeedRate = UIHelper.PercentToString(holder.maxSpeedLossRate, false);

        pos.x = hMargin;
        pos.y += 22;
        UIHelper.DrawLine(ref pos, speedRateInfo + (("/" + maxSpeedRate) + "%").SetColor(Color.gray));

        String powerLossRate = "PowerLossRate: ".SetColor(Color.grey) + UIHelper.PercentToString(PowerLossRate, false);
        String maxPowerRate = UIHelper.PercentToString(holder.maxPowerLossRate, false);

        pos.x = hMargin;
        pos.y += 22;
        UIHelper.DrawLine(ref pos, powerLossRate + (("/" + maxPowerRate) + "%").SetColor(Color.gray));

        String coalConsumptionRate = "CoalConsump: ".SetColor(Color.grey) + UIHelper.PercentToString(CoalConsumptionRate, false);
        String maxCoalRate = UIHelper.PercentToString(holder.maxCoalConsumptionIncreasesRate, false);

        pos.x = hMargin;
        pos.y += 22;
        UIHelper.DrawLine(ref pos, coalConsumptionRate + (("/" + maxCoalRate) + "%").SetColor(Color.gray));

        String dngrLevelByHp = "Danger level by hp: ".SetColor(Color.grey) + CarriageBreakage.Holder.allHpDangerPoints;

        pos.x = hMargin;
        pos.y += 22;
        UIHelper.DrawLine(ref pos, dngrLevelByHp);

        String dngrPointsSumCarriage = "sum carriage danger points: ".SetColor(Color.grey) + CarriageBreakage.Holder.GetSumDangerPoints(false);

        pos.x = hMargin;
        pos.y += 22;
        UIHelper.DrawLine(ref pos, dngrPointsSumCarriage);

        String dngrPointsSumLocomotive = "sum locomotive danger points: ".SetColor(Color.grey) + CarriageBreakage.Holder.GetSumDangerPoints(true);

        pos.x = hMargin;
        pos.y += 22;
        UIHelper.DrawLine(ref pos, dngrPointsSumLocomotive);



        foreach (Carriage carriage in _train.Carriages)
        {
            if (carriage.IsSepareateTender)
            {
                continue;
            }
            pos.x = hMargin;
            pos.y += 22;
            if (carriage.Breakage != null)
            {
                carriage.Breakage.DrawDebugInfo(ref pos);
            }
        }

        Rect posBtnAdd = pos;
        posBtnAdd.x = hMargin;
        posBtnAdd.width = 90;
        posBtnAdd.height = 30;
        if (GUI.Button(posBtnAdd, "+ 1000 KM", UIHelper.GUIStyleButton))
        {
            if (Train.userTrain != null)
            {
                // The 1000 KM label matches an argument of 1000000, the same factor of 1000 used
                // for the meter conversion above.
                Train.userTrain.UpdateMileage(1000000);
            }
        }

        posBtnAdd.y += posBtnAdd.height;
        if (GUI.Button(posBtnAdd, "+ 300000 KM", UIHelper.GUIStyleButton))
        {
            if (Train.userTrain != null)
            {
                Train.userTrain.UpdateMileage(300000000);
            }
        }

        posBtnAdd.y += posBtnAdd.height;
        if (GUI.Button(posBtnAdd, "200 kMiles", UIHelper.GUIStyleButton))
        {
            SALManager.IncrementStat(EStat.COVER_X_MILES, 200000);
        }

        posBtnAdd.y += posBtnAdd.height;
        if (GUI.Button(posBtnAdd, "Clear", UIHelper.GUIStyleButton))
        {
           Clear();
        }
    }

    /// <summary>
    /// CarriageBreakage.CreateBreakage fills caption and description; Update here adds the carriage
    /// name and icon.
    /// </summary>
    public class BreakageUIInfo
    {
        public string carriageName;
        public Sprite carriageIcon;
        public String caption;
        public String description;
    }
}
