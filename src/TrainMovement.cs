/*
 * Simulates the user train's longitudinal motion each frame: it turns engine power, static and
 * dynamic resistance, braking and any railroad obstacles into an acceleration and integrates it
 * into Speed. Update is the per-frame entry point, and it reads the shared Train.userTrain, its
 * locomotive engine and the obstacle manager rather than only the engine passed in.
 * GetMaxSpeedByMass derives a terminal speed and caches it in _maxSpeed, which MaxSpeed,
 * CheckInstantaneousSpeed and the station-departure mass search all reuse. A debug overlay shows
 * the same quantities in mph or m/s.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrainMovement
{
    /// <summary>
    /// Braking ramp settings: the first braking read starts at 1.2, and each later read multiplies
    /// by 1.2, capped at 100000. The engineless max-speed decay rate is in units per second.
    /// </summary>
    private const float InitialBrakingImpulse = 1.2f;
    private const float MaxBrakingForce = 100000f;
    private const float DecrementSpeedRateByTime = 2f;

    public bool hasCollisionWithObstacle;

    /// <summary>
    /// Braking value carried across reads of BrakingForce while the engine brakes, and reset to
    /// zero once it stops.
    /// </summary>
    private float _brakingForce;
    /// <summary>
    /// Last terminal speed from GetMaxSpeedByMass; it decays in Update while no engine is set.
    /// </summary>
    private float _maxSpeed;
    private TrainEngine _engine;
    private bool _isRearMoving;
    private int _debugDimension;

    /// <summary>
    /// One-shot flag, cleared on the first pass of Update's normal branch even if
    /// CheckInstantaneousSpeed exits early.
    /// </summary>
    private bool _checkInstantaneousSpeed = true;
    /// <summary>
    /// Rects reused between debug draws, with only their positions moved each frame.
    /// </summary>
    private Rect _dimensionPos = new Rect(0, 0, 80, 25);
    private Rect _pos2 = new Rect(0, 0, 660, 25);

    /// <summary>
    /// Leaves the engine null, so IsEngineEmpty is true and Update only decays the cached max
    /// speed.
    /// </summary>
    public TrainMovement()
    {

    }

    /// <summary>
    /// Setting IsRearMoving here touches Train.userTrain.Carriages, so the user train must already
    /// exist.
    /// </summary>
    public TrainMovement(TrainEngine engine)
    {
        IsRearMoving = false;
        SetEngine(engine);
    }

    public float Speed { get; set; }

    public void SetEngine(TrainEngine engine)
    {
        _engine = engine;
    }

    public bool IsEngineEmpty
    {
        get { return _engine == null; }
    }

    public bool IsRearMoving
    {
        get { return _isRearMoving; }
        // Pushes the direction onto every carriage as MovingForce: -1 when moving backwards, +1
        // otherwise.
        set 
        { 
            _isRearMoving = value;
            foreach(Carriage carriage in Train.userTrain.Carriages)
            {
                carriage.MovingForce = _isRearMoving ? -1 : 1;
            }
        }
    }

    public bool CanLeaveStation(float mass, float maxMass)
    {
        // Both masses go from kilograms to tons and through MathHelper.Round with precision 1
        // before comparing; equal results count as allowed.
        float TonsMass = MathHelper.Round(mass * 0.001f, 1);
        float TonsMaxMass = MathHelper.Round(maxMass * 0.001f, 1);

        return TonsMass <= TonsMaxMass;
    }

    public void Update(float dt)
    {
        // Without an engine, Speed is left as is and only the cached max speed shrinks, e.g. by
        // 0.04 per frame at dt = 0.02.
        if (IsEngineEmpty)
        {
            if (_maxSpeed > 1e-06f)
            {
                _maxSpeed -= dt*DecrementSpeedRateByTime;
            }

            return;
        }

        float TrainMass = Train.userTrain.Mass;

        // Obstacle branch: the train and all obstacles move as one mass, and each obstacle's
        // resistance is subtracted from the useful engine force. Dynamic resistance and braking
        // are not applied here.
        if (Train.userTrain.IsBrakingByObstacle && Singleton<RailroadObstacleManager>.instance.Entities().Count > 0)
        {
            // A stopped train stays stopped and returns before the max-speed achievement check.
            if (MathHelper.IsZero(Speed)) return;

            RailroadObstacleManager OManager = Singleton<RailroadObstacleManager>.instance;

            List<RailroadObstacle> Obstacles = OManager.Entities();

            float UsefulForce = UsefulEngineForce(TrainMass);
            float CollisionMass = TrainMass;

            for (int i = 0, n = OManager.Entities().Count; i < n; i++)
            {
                RailroadObstacle obstacle = Obstacles[i];

                UsefulForce -= obstacle.ResistantForce;
                CollisionMass += obstacle.Mass;
            }

            float a; 

            // Same 100·F/m rule as Acceleration. Example: useful force 500, one obstacle with
            // resistance 700 and mass 10000, train mass 40000 gives -200/50000·100 = -0.4 m/s².
            float NewF = UsefulForce / CollisionMass;
            a = NewF * 100f;

            Speed += a * dt;

            // Clamping between 0 and Speed itself only keeps Speed from going negative; it sets no
            // upper limit.
            Speed = Mathf.Clamp(Speed, 0f, Speed);
        }
        else
        {
            // On the first normal update, Speed may jump to a value matching the engine's current
            // power before integration begins.
            CheckInstantaneousSpeed();

            Speed += Acceleration(TrainMass) * dt;

            Speed = Mathf.Clamp(Speed, 0, Speed);
        }

        // Checked on every update that reaches this point, so the unlock call repeats while Speed
        // stays at or above the context maximum.
        if (Speed >= BaseSpecialModifiers<SpecialModifiersTrain,
                    SpecialModifiersTrainContextHolder,
                    SpecialModifiersTrainContext>.Context.MaxSpeedMetPerSec)
        {
            SALManager.UnlockAchievement(EAchievement.TRAIN_GET_MAX_SPEED_X);
        }
    }

    /// <summary>
    /// Scales MaxSpeed by the ratio of useful force at current power to useful force at max power.
    /// Example: 300 of 600 with MaxSpeed 20 gives Speed 10. Reading MaxSpeed also refreshes the
    /// _maxSpeed cache.
    /// </summary>
    private void CheckInstantaneousSpeed()
    {
        if (!_checkInstantaneousSpeed) return;

        _checkInstantaneousSpeed = false;

        Train train = Train.userTrain;

        if (train.Locomotive == null) return;

        TrainEngine Engine = train.Locomotive.Engine;

        if (MathHelper.IsZero(Engine.Power)) return;

        float TimeBasedUsefulEForce = GetUsefulEngineForce(Engine.Power, Train.userTrain.Mass);
        float MaxUsefulEForce = GetUsefulEngineForce(Engine.MaxPower, Train.userTrain.Mass);

        if (MathHelper.IsZero(MaxUsefulEForce)) return;

        Speed = MaxSpeed * TimeBasedUsefulEForce / MaxUsefulEForce;
    }

    /// <summary>
    /// Reads the engine from Train.userTrain's locomotive, not the stored engine, and sets its
    /// instantaneous power to 0 for a zero speed and 0.5 otherwise.
    /// </summary>
    public void SetInstantaneousSpeed(float speed)
    {
        if (IsEngineEmpty) return;

        Speed = speed;
        TrainEngine Engine = Train.userTrain.Locomotive.Engine;
        if (MathHelper.IsZero(Speed))
        {
            Engine.SetInstantaneousPower(0f);
        }
        else
        {
            Engine.SetInstantaneousPower(0.5f);
        }
    }

    private float StaticResistantForce(float mass)
    {
        // Grows linearly with mass in kilograms.
        return IsEngineEmpty ? 0f : _engine.BasicSRR + _engine.VariantSRR*mass;
    }

    private float DynamicResistantForce(float mass)
    {
        return DynamicResistantRateByMass(mass) * Speed;
    }

    private float DynamicResistantRateByMass(float mass)
    {
        if (IsEngineEmpty) return 0f;

        // The exponent uses tons, while the static term uses kilograms.
        float TonMass = mass * 0.001f;

        // Rate per unit of speed: a constant plus BasicDRRexp raised to VariantDRRexp·tons, so it
        // climbs steeply with mass when the base exceeds 1.
        return _engine.BasicDRR + Mathf.Pow(_engine.BasicDRRexp, _engine.VariantDRRexp * TonMass);
    }

    /// <summary>
    /// Reading this property changes state. While braking, each read ramps _brakingForce (1.2, then
    /// ×1.2 up to the cap), adds every carriage's braking force into the stored value, and returns
    /// the total scaled by Time.deltaTime.
    /// </summary>
    private float BrakingForce
    {
        get
        {
            Train train = Train.userTrain;

            if (!train.Locomotive.Engine.IsBraking)
            {
                _brakingForce = 0;
                return 0;
            }

            if (_brakingForce <= 0)
            {
                _brakingForce = InitialBrakingImpulse;
            }
            else
            {
                _brakingForce = Mathf.Min(_brakingForce*InitialBrakingImpulse, MaxBrakingForce);
            }

            List<Carriage> Carriages = Train.userTrain.Carriages;

            for (int i = 0, n = Carriages.Count; i < n; i++)
            {
                _brakingForce += Carriages[i].BrakingForce;
            }

            return _brakingForce * Time.deltaTime;
        }
    }

    public float MovementForce(float mass)
    {
        // Net force. Because BrakingForce is evaluated here, each call also advances the braking
        // ramp.
        return UsefulEngineForce(mass)
               - DynamicResistantForce(mass)
               - BrakingForce;
    }

    private float UsefulEngineForce(float mass)
    {
        return GetUsefulEngineForce(Train.userTrain.Locomotive.Engine.Power, mass);
    }

    private float GetUsefulEngineForce(float power, float mass)
    {
        // Power left after static resistance, floored at zero so resistance alone never pushes the
        // train backwards.
        float P = power - StaticResistantForce(mass);

        return Mathf.Clamp(P, 0, P);
    }

    /// <summary>
    /// Acceleration in m/(s^2)
    /// w = W/mass, где W = 100, w - ускорение в (м/(с^2)), F в тоннах (1/100 от кг), масса m - в кг
    /// 100 * F[forceUnits] / m[kg] = a(t)[m / (s ^ 2)]
    /// </summary>
    /// <param name="mass"></param>
    /// <returns></returns>
    private float Acceleration(float mass)
    {
        // A zero mass yields no acceleration instead of a division by zero.
        if (MathHelper.IsZero(mass)) return 0;

        return 100 * MovementForce(mass) / mass;
    }

    /// <summary>
    /// In meters
    /// </summary>
    public float CachedMaxSpeed
    {
        // Last value stored by GetMaxSpeedByMass or decayed by Update, returned without
        // recomputing.
        get { return _maxSpeed; }
    }

    /// <summary>
    /// In meters
    /// </summary>
    public float MaxSpeed
    {
        get
        {
            return GetMaxSpeedByMass(Train.userTrain.Mass);
        }
    }

    /// <summary>
    /// Terminal speed is where useful force at max power equals DRR·Speed, so Speed = useful/DRR;
    /// e.g. 600/30 = 20. Every call overwrites _maxSpeed, including calls for trial masses.
    /// </summary>
    public float GetMaxSpeedByMass(float mass, bool IsConsiderBreakage = true)
    {
        if (IsEngineEmpty)
        {
            return _maxSpeed;
        }

        //w = W / mass, где W = 100, w - ускорение в (м / (с ^ 2)), F в тоннах(1 / 100 от кг), масса m - в кг
        //  F = Power - DRR*Speed - SRR
        // DRR = BasicDRR + pow(BasicDRRexp, VariantDRRexp * (mass*0.001f))

        float dResF = DynamicResistantRateByMass(mass);

        // A non-positive rate gives no finite terminal speed, so max speed is set to 0.
        if (dResF > 0)
        {
            _maxSpeed = GetUsefulEngineForce(_engine.MaxPower, mass)
                        / dResF;
        }
        else
        {
            _maxSpeed = 0;
        }

        if (IsConsiderBreakage)
        {
            // A breakage loss rate of 0.25 leaves 75% of the computed speed.
            _maxSpeed *= 1f - SpeedLossByBreakingRate;
        }

        return _maxSpeed;
    }

    private float SpeedLossByBreakingRate
    {
        get
        {
            // Without a user train, breakage costs no speed.
            return Train.userTrain != null 
                        ? Train.userTrain.BreakageManager.SpeedLossRate 
                        : 0f;
        }
    }

    public float MaxMassLeaveStationForUI
    {
        // Reports 100 kg less than the computed limit.
        get { return MaxMassLeaveStation - 100f; }
    }

    /// <summary>
    /// Bisection over 0 to 200000 kg for the heaviest mass whose breakage-free max speed still
    /// exceeds the minimum town-leaving speed converted from mph. It relies on max speed falling as
    /// mass rises.
    /// </summary>
    public float MaxMassLeaveStation
    {
        get
        {
            float M = 0;
            float MinSpeedMetsPerSec = BaseSpecialModifiers<SpecialModifiersTrain, SpecialModifiersTrainContextHolder, SpecialModifiersTrainContext>.Context.minSpeedLeaveTownMph * MathHelper.CnvMilePerHourToMeterPerSec; 
            float MinM = 0;
            float MaxM = 200 * 1000;

            // Fifty halvings shrink the 200000 kg interval to well below a gram. If every probe
            // passes, the result approaches 200000. The final probe leaves its value in _maxSpeed.
            for (int i = 0, n = 50; i < n; i++)
            {
                M = MinM + (MaxM - MinM) / 2f;

                float S = GetMaxSpeedByMass(M, false);

                if (S > MinSpeedMetsPerSec)
                {
                    MinM = M;
                }
                else
                {
                    MaxM = M;
                }
            }

            return M;
        }
    }

    #region Debug

    private bool IsMeters
    {
        // Selection index 1 is "m/s" and index 0 is "mph".
        get { return _debugDimension == 1; }
    }

    public void DrawDebugInfo(Vector2 pos)
    {
        if (IsEngineEmpty) return;

        Train train = Train.userTrain;
        Carriage locomotive = train.Locomotive;
        TrainEngine engine = locomotive.Engine;
        _pos2.x = pos.x - 5;
        _pos2.y = pos.y - 30;
        GUI.Box(_pos2, "TRAIN ENGINE / MOVEMENT", UIHelper.GUIStyleFont);

        _dimensionPos.x = pos.x + 550;
        _dimensionPos.y = pos.y - 30;

        // The selected unit persists in _debugDimension between frames. Speeds are stored in m/s
        // and multiplied by RateUnit for display.
        _debugDimension = GUI.SelectionGrid(_dimensionPos, _debugDimension, new[] { "mph", "m/s" }, 2);

        string sUnit = IsMeters ? "m/s" : "mph";
        float RateUnit = IsMeters ? 1f : MathHelper.CnvMeterPerSecToMilePerHour;

        UITextLine.Pos.x = pos.x;
        UITextLine.Pos.y = pos.y;

        UIHelper.GUIStyleFontEmptyBg.normal.textColor = Color.white;

        UITextLine.Draw("Time", train.time.ToString("0"), "s");
        string Mileage = IsMeters ? train.MileageMeters.ToString("0") : train.MileageMiles.ToString("0.000");
        string SMileage = IsMeters ? "meter(s)" : "mile(s)";
        UITextLine.Draw("Mileage", Mileage, SMileage);

        UIHelper.GUIStyleFontEmptyBg.normal.textColor = Color.yellow;
        UITextLine.Draw("Engine state", engine.State.ToString(), string.Empty);
        UITextLine.Draw("Primaty state", engine.PrimaryState.ToString(), string.Empty);
        UITextLine.Draw("FAF", engine.IsActiveFastAndFurious.ToString(), string.Empty);
        UITextLine.Draw("Whistle", engine.Whistle.StateToString, string.Empty);
        UITextLine.Draw("Is Braking", engine.IsBraking.ToString(), string.Empty);

        UIHelper.GUIStyleFontEmptyBg.normal.textColor = UIHelper.GetColor(255, 127, 39, 255);
        UITextLine.Draw("Coal mass furnace", engine.CoalMassInFurnace.ToString("0"), "kg");
        UITextLine.Draw("Coal mass tender", train.CoalMass.ToString("0"), "kg");
        UITextLine.Draw("Coal transfer time", engine.CoalTransferTime.ToString("0"), "kg/s");
        UITextLine.Draw("Coal transfer max", engine.CoalTransferMax.ToString("0"), "kg/s");
        UITextLine.Draw("Coal transferring", engine.CoalTransfering.ToString("0"), "kg/s");

        UIHelper.GUIStyleFontEmptyBg.normal.textColor = Color.white;
        RailroadSegment segment = Singleton<Landscape>.instance.Railroad[train.Locomotive.Data.SegmentId];
        // Segment limits are in mph and are converted to m/s before being scaled to the chosen
        // unit.
        float RoadSpeedLimit = segment.SpeedLimit * MathHelper.CnvMilePerHourToMeterPerSec * RateUnit;
        UITextLine.Draw("Road speed limit", RoadSpeedLimit.ToString("0"), sUnit);

        // Shown as a percentage of base HP, or 0 when base HP is zero.
        float HP = MathHelper.IsNotZero(locomotive.BaseHp)
                        ? locomotive.Hp / locomotive.BaseHp * 100f
                        : 0f;
        UITextLine.Draw("Locomotive HP", HP.ToString("0"), "%");

        if (locomotive.Boiler != null)
        {
            UITextLine.Draw("Boiler HP", locomotive.Boiler.Hp.ToString("0"), string.Empty);
        }

        float m = train.Mass;

        UITextLine.NextColumn(pos.y);

        UIHelper.GUIStyleFontEmptyBg.normal.textColor = Color.green;
        // These readings go through the same getters as the simulation: MovementForce and
        // BrakingForce advance the braking ramp, and MaxSpeed rewrites the cached max speed.
        UITextLine.Draw("Movement Force", MovementForce(m).ToString("0"), "HP");
        UITextLine.Draw("Acceleration", Acceleration(m).ToString("0.00"), "m/(s^2)");
        float SpeedR = Speed*RateUnit;
        float MxSpeedR = MaxSpeed*RateUnit;
        UITextLine.Draw("Speed", SpeedR.ToString("0.0") + " | "+ MxSpeedR.ToString("0.0"), sUnit);

        UIHelper.GUIStyleFontEmptyBg.normal.textColor = Color.cyan;
        string Power = engine.Power.ToString("0"),
               Ex = engine.ExpectedPower.ToString("0"),
               MP = engine.MaxPower.ToString("0"),
               Ratio = (engine.Power / engine.MaxPower * 100f).ToString("0") + "%";

        UITextLine.Draw("Engine force", Power + " (" + Ratio +")" + " | " + Ex + " | " + MP, "HP");
        UITextLine.Draw("Useful engine force", UsefulEngineForce(m).ToString("0"), "HP");

        UIHelper.GUIStyleFontEmptyBg.normal.textColor = Color.red;
        UITextLine.Draw("Static resistant force", StaticResistantForce(train.Mass).ToString("0"), "HP");
        UITextLine.Draw("Dynamic resistant force", DynamicResistantForce(m).ToString("0"), "HP");
        UITextLine.Draw("Braking force", BrakingForce.ToString("0"), "HP");

        UIHelper.GUIStyleFontEmptyBg.normal.textColor = Color.white;
        UITextLine.Draw("Train mass", m.ToString("0"), "kg");
        UITextLine.Draw("Power acceleration", engine.PowerAcceleration.ToString("0.0"), "HP/s");
        UITextLine.Draw("Power lose", engine.PowerLoss.ToString("0.0"), "HP/s");
        UITextLine.Draw("Whistle HP loss", engine.PowerWhistleLoss.ToString("0.0"), "HP/s");

        UITextLine.NextColumn(pos.y);
        UITextLine.Draw("BasicSRR", engine.BasicSRR.ToString("0.0"), string.Empty);
        UITextLine.Draw("VariantSRR", engine.VariantSRR.ToString("0.0000"), string.Empty);
        UITextLine.Draw("BasicDRR", engine.BasicDRR.ToString("0.0"), string.Empty);
        UITextLine.Draw("BasicDRRexp", engine.BasicDRRexp.ToString("0.0"), string.Empty);
        UITextLine.Draw("VariantDRRexp", engine.VariantDRRexp.ToString("0.000"), string.Empty);

    }
    #endregion
}
