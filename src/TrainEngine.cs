/*
 * Models a locomotive engine whose power follows a requested target through a small state machine
 * and is fed by coal burned from a furnace. Each Update burns coal at a rate derived from the
 * expected power, then steps the power toward the target according to State. It then advances the
 * boost and whistle helpers and damages the user train's locomotive while relative power sits
 * above the emergency threshold. The Factory's two-argument CreateModel builds the engine from a
 * carriage, turning fire-box cells into driver slots registered with the slot manager before the
 * context fills the tuning values. Coal spent per meter of map travel is computed separately from
 * carriage mass.
 */
using System.Collections.Generic;
using UnityEngine;


public class TrainEngine
    : TypedModel<TrainEngineContext, TrainEngine>
    , ISlotsProvider
{
    // fire
    private float _coalMassInFurnanceMax;
    /// <summary>
    /// Backing value for CoalMassInFurnace, whose setter switches State to CoalFinished when it
    /// reaches zero.
    /// </summary>
    private float _coalMassInFurnance;
    private float _power;        // power was received after fire 
    private float _expectedPower; // user input power. power must progressively tend from _power to _expectedPower by PowerAcceleration
    /// <summary>
    /// Threshold on RelativePower01, compared with 0..1 values. Above it, PowerLosing drops power
    /// at full acceleration and ApplyDamageByEmergencyPower hurts the boiler.
    /// </summary>
    private float _emergencyPowerRate;

    private float _boilerDamageRatio;

    private bool _isBraking;

    /// <summary>
    /// May be null. When set, it lowers MaxPower and raises coal use per meter.
    /// </summary>
    private CarriageBreakage _breakage;

    private float _maxPowerBase;
    private float _powerBonus;
    private float _consumptionRateBonus;
    /// <summary>
    /// Fraction of MaxPower gained per unit of dt, because PowerAcceleration multiplies it by
    /// MaxPower.
    /// </summary>
    private float _powerAcceleration;

    public enum EEngineState
    {
        Regular,
        PowerUp,
        PowerDown,
        CoalFinished,
        Braking,
    }

    /// <summary>
    /// Faf's PowerRatio is added both to the MaxPower factor and, scaled by base power, to Power.
    /// </summary>
    public FastAndFurious  Faf     { get; private set; }
    public Whistle         Whistle { get; private set; }

    public float           AccelerationBase   { get; private set; }
    public float           Braking            { get; private set; }
    public string          SoundUri           { get; private set; }

    public float PowerWhistleLoss { get; private set; }

    /// <summary>
    /// Recomputed by SetRatioCoalBurnByPower on every coal update, so outside writes last only
    /// until the next tick.
    /// </summary>
    public float CoalTransferTime { get; set; }
    private float MinCoalTransferTime { get; set; }
    public float MaxCoalTransferTime { get; private set; }
    /// <summary>
    /// Converts a coal mass into a rate. With a mass of 10 and MinCoalTransferTime 2,
    /// CoalTransferMax becomes 5. A zero time uses the mass as is, so MinCoalTransferTime must be
    /// assigned first.
    /// </summary>
    private float CoalMassTransfer { set { CoalTransferMax =
        MinCoalTransferTime > 0f ? value / MinCoalTransferTime : value; } }

    private Vector3 InitialDirection { get; set; }

    public float CoalMassInFurnaceMax   { get { return _coalMassInFurnanceMax; } private set { if ( value < 0f ) value = 0f; _coalMassInFurnanceMax = value; } }
    /// <summary>
    /// The clamp only bounds from below, so negatives become 0. Reaching zero forces CoalFinished,
    /// but a nonzero value does not leave that state; UpdatePower does.
    /// </summary>
    public float CoalMassInFurnace      { get { return _coalMassInFurnance; } set { _coalMassInFurnance = Mathf.Clamp(value, 0f, value); if (MathHelper.IsZero(_coalMassInFurnance)) State = EEngineState.CoalFinished; } }
    public float CoalTransferMax        { get; private set; }
    public float CoalTransfering        { get; private set; }
    public float CoalToPower            { get; private set; }
    public float PowerLoss              { get; private set; }

    public bool CanUseBreaker { get; set; }
    public bool CanUseHandle { get; set; }

    public void SetPowerBonus( float powerBonus ) { _powerBonus = powerBonus; }
    public void SetConsumptionBonus( float consumptionBonus ) { _consumptionRateBonus = Mathf.Clamp01( consumptionBonus ); }

    /// <summary>
    /// Power includes the Faf bonus, so the ratio can exceed 1 before the clamp. A zero MaxPower
    /// gives 0.
    /// </summary>
    public float RelativePower01 { get { return MathHelper.IsZero( MaxPower ) ? 0f : Mathf.Clamp01( Power / MaxPower ); } }

    /// <summary>
    /// Example: base 100, bonus 20, Faf ratio 0.5 and breakage loss 0.2 give 120 * 1.3 = 156.
    /// </summary>
    public float MaxPower {
        get {
            var powerFactor = 1.0f;
            powerFactor += Faf.PowerRatio;
            if ( _breakage != null )
                powerFactor -= _breakage.PowerLossRate;
            return ( _maxPowerBase + _powerBonus ) * powerFactor;
        }
    }
    public float MaxPowerBase { get { return _maxPowerBase; } }
    public float ExpectedPower {
        get { return _expectedPower; }
        // Caps the target so its coal need fits CoalTransferMax. With a max of 5 and coal-to-power
        // 0.1, a request of 80 would need 8, so it is cut to 50. The rate depends on current
        // relative power through a curve.
        set {
            var power = value * GetCoalToPower();
            if ( power > CoalTransferMax ) {
                value = CoalTransferMax / GetCoalToPower();
            }
            _expectedPower = value;
        }
    }
    public float Power {
        // The getter adds the Faf bonus to the stored power. The setter only bounds from below at
        // zero.
        get { return _power + _maxPowerBase * Faf.PowerRatio; }
        private set { _power = Mathf.Clamp( value, 0f, value ); }
    }
    public EEngineState State { get; private set; }

    public float BasicSRR { get; private set; }
    public float VariantSRR { get; private set; }

    public float BasicDRR { get; private set; }
    public float BasicDRRexp { get; private set; }
    public float VariantDRRexp { get; private set; }

    public bool IsBraking {
        // Setting true forces the Braking state. Setting false leaves State alone, so SetPower or
        // the Faf toggle must move it back.
        set {
            if ( value ) {
                State = EEngineState.Braking;
            }
            _isBraking = value;
        }
        get { return _isBraking; }
    }
    public float PowerAcceleration {
        // Scales with MaxPower, so bonuses, Faf and breakage change how fast power ramps.
        get { return _powerAcceleration * MaxPower; }
    }

    /// <summary>
    /// Hysteresis flag maintained by UpdateCoalInFurnace.
    /// </summary>
    public bool EnableCoalTransfer { get; private set; }

    private float CoalBurnWorldMapRatio { get; set; }

    public bool IsActiveFastAndFurious { get { return Faf.IsActive; } }

    public bool IsEnabledFastAndFurious {
        get { return Faf.IsEnable; }
        // Enabling cancels braking, switches the primary state and starts Faf. Disabling returns
        // both state fields to regular.
        set {
            if ( value ) {
                IsBraking = false;
                if ( State == EEngineState.Braking ) {
                    State = EEngineState.Regular;
                }
                PrimaryState = BaseState.Factory.EngineSpeedUp;
                Faf.Run();
            }
            else {
                State = EEngineState.Regular;
                PrimaryState = BaseState.Factory.TrainEngineRegular;
            }
        }
    }

    public class Factory : BaseFactory<TrainEngine, TrainEngineView, TrainEngineController, TrainEngineContext, TrainEngineHolder, Factory>
    {
        /// <summary>
        /// The base creation path is blocked because the engine needs a carriage for its slots.
        /// </summary>
        protected override TrainEngine InternalCreateModel(TrainEngineContext context) { throw new System.NotImplementedException("Not allowed constructor! Use CreateModel(TrainEngineContext,Carriage)"); }
        /// <summary>
        /// Can return null when the carriage has no fire-box cells.
        /// </summary>
        public TrainEngine CreateModel(TrainEngineContext context, Carriage carriage) { return new TrainEngine().InitWithContext(context, carriage); }
    }

    // SLOTS --------------------------------
    
    private class Slot : BaseSlot
    {
        /// <summary>
        /// Only characters with tender-support behavior match these slots.
        /// </summary>
        public override ECharacterBehavior Behavior { get { return ECharacterBehavior.TenderSupport; } }
    }
    public BaseSlot[] Slots { get; private set; }

    /// <summary>
    /// Collects slot cells that are free of characters or already hold this character, then returns
    /// the nearest one. Squared distance keeps the ordering without a square root, and the strict
    /// comparison keeps the earlier cell on ties. Returns null when no cell qualifies.
    /// </summary>
    public Cell GetEmptyCellForCharacter( Character character ) {
        List< Cell > cells = new List< Cell > ();
        Carriage carriage = Singleton<CarriageManager>.instance.GetById( ParentId );
        for ( int i = 0; i < Slots.Length; ++i ) {
            Cell slotCell = carriage.GetCellForPos( Slots[i].Position );
        if ( !slotCell.IsOccupiedByCharacter() ||
             (slotCell.IsOccupiedByCharacter() && slotCell.CharacterId == character.Id)) {
                cells.Add( slotCell );
            }
        }

        if ( cells.Count > 0 ) {
            Cell nearestCell = cells[0];
            float sqDistanceToNearestCell = Vector3.SqrMagnitude( character.Position - nearestCell.Position );
            for ( int i = 0; i < cells.Count; ++i ) {
                float sqDistanceToCurrCell = Vector3.SqrMagnitude( character.Position - cells[i].Position );
                if ( sqDistanceToCurrCell < sqDistanceToNearestCell ) {
                    nearestCell = cells[i];
                    sqDistanceToNearestCell = sqDistanceToCurrCell;
                }
            }
            return nearestCell;
        }
        return null;
    }

    /// <summary>
    /// Stricter than GetEmptyCellForCharacter: it rejects fix points, any occupant and disabled
    /// cells, so a cell the character already stands on is not returned.
    /// </summary>
    public Cell GetAnySlotCellForCharacter(Character character)
    {
        List<Cell> cells = new List<Cell>();
        Carriage carriage = Singleton<CarriageManager>.instance.GetById(ParentId);
        for (int i = 0; i < Slots.Length; ++i)
        {
            Cell slotCell = carriage.GetCellForPos(Slots[i].Position);
            if (!slotCell.IsOccupiedByFixPoint() && !slotCell.IsOccupiedByAny && !slotCell.IsDisabled)
            {
                cells.Add(slotCell);
            }
        }

        if (cells.Count > 0)
        {
            Cell nearestCell = cells[0];
            float sqDistanceToNearestCell = Vector3.SqrMagnitude(character.Position - nearestCell.Position);
            for (int i = 0; i < cells.Count; ++i)
            {
                float sqDistanceToCurrCell = Vector3.SqrMagnitude(character.Position - cells[i].Position);
                if (sqDistanceToCurrCell < sqDistanceToNearestCell)
                {
                    nearestCell = cells[i];
                    sqDistanceToNearestCell = sqDistanceToCurrCell;
                }
            }
            return nearestCell;
        }
        return null;
    }
    
    // INITIALIZATION -------------------------------

    private TrainEngine InitWithContext(TrainEngineContext context, Carriage carriage)
    {
        List< Cell > firebox = carriage.Grid.GetCells( ECellType.FireBoxPoint, null );
        // Only a null list stops creation. An empty list passes and yields an engine with no
        // slots.
        if ( firebox == null ) {
            Debug.LogWarning( "WARNING: Carriage with name " + carriage.Name + " have engine, but not have fireBox points!. Fix this issue. Engine is not created" );
            return null;
        }

        ParentId = carriage.Id;
        CanUseBreaker = true;
        CanUseHandle = true;

        // One slot per fire-box cell. The cell position is kept as InitialOffset, which
        // UpdateSlots later rotates.
        Slots = new Slot[firebox.Count];
        for ( int i = 0; i < firebox.Count; ++i ) {
            Slots[i] = new Slot {
                                            InitialOffset = firebox[i].Position,
                                            Position = firebox[i].Position,
                                            SkillKind = ESkillKind.Driving,
                                            Row = firebox[i].row,
                                            Column = firebox[i].column,
                                            ParentId = ParentId
                                        };
        }

        // Forward is the reference direction that AdjustRotation turns and UpdateSlots feeds to
        // LookRotation.
        InitialDirection = Direction = Vector3.forward;

        Singleton<SlotManager>.instance.AddSlotsProvider(this);

        AccelerationBase = context.accelerationBase;
        Braking          = context.braking;
        _boilerDamageRatio = context.boilerDamageRatio;

        return InitWithContextMain(context);
    }
    /// <summary>
    /// Order matters here. MinCoalTransferTime precedes CoalMassTransfer, and _maxPowerBase and Faf
    /// exist before SetStartPower reads MaxPower. A zero starting coal mass sets CoalFinished,
    /// which SetStartPower then overwrites through SetPower.
    /// </summary>
    protected override TrainEngine InitWithContext( TrainEngineContext context ) {
        SoundUri = context.soundsUri;
        Power = 0f;
        MinCoalTransferTime         = context.MinCoalTransferTime;
        MaxCoalTransferTime         = context.MaxCoalTransferTime;
        CoalBurnWorldMapRatio       = context.CoalBurnWorldMapRatio;
        CoalMassInFurnace           = context.CoalMassInFurnace;
        CoalMassInFurnaceMax        = context.CoalMassInFurnaceMax;
        CoalToPower                 = context.CoalToPower;
        PowerLoss                   = context.PowerLoss;
        _emergencyPowerRate         = context.EmergencyPowerRate;
        PowerWhistleLoss            = context.PowerWhistleLoss;
        CoalMassTransfer            = context.CoalMassTransfer;
        PrimaryState                = BaseState.Factory.TrainEngineRegular;
        _maxPowerBase               = context.MaxPower;
        _powerAcceleration          = context.PowerAccelPercent;
        Faf                         = new FastAndFurious( context );
        Whistle                     = new Whistle( OnWhistle );
        BasicSRR                    = context.basicSRR;
        VariantSRR                  = context.variantSRR;
        BasicDRR                    = context.basicDRR;
        BasicDRRexp                 = context.basicDRRexp;
        VariantDRRexp               = context.variantDRRexp;

        // Start power is applied only when an action scene controller is present.
        var stage = BaseGameScene<ActionSceneController>.instance;
        if ( stage ) SetStartPower( stage.startPower );

        return this;
    }
    public void SetBreakage( CarriageBreakage breakage ) { _breakage = breakage; }
    // controlls 

    void OnWhistle( BaseState engineState ) { PrimaryState = engineState; }

    /// <summary>
    /// Base conversion factor scaled by a curve evaluated at current relative power.
    /// </summary>
    public float GetCoalToPower() {
        var specials = BaseSpecialModifiers<SpecialModifiersTrain, SpecialModifiersTrainContextHolder, SpecialModifiersTrainContext>.Context;
        return CoalToPower * specials.coalToPowerCurve.Evaluate( RelativePower01 );
    }

    /// <summary>
    /// Sets power directly without the ramp. A ratio of 0.1 gives 10% of MaxPower. The target is
    /// matched to it but still capped by coal transfer.
    /// </summary>
    public void SetInstantaneousPower( float powerRatio ) {
        _power = Mathf.Clamp(MaxPower * powerRatio, 0f, MaxPower);
        ExpectedPower = _power;
    }

    /// <summary>
    /// Value is a fraction of MaxPower. It is ignored while the handle is locked, and a positive
    /// value releases the brake. State becomes Regular so the next UpdatePower picks the ramp
    /// direction, and the burn rate is recomputed.
    /// </summary>
    public void SetPower( float value )
    {
        if (!CanUseHandle)
        {
            return;
        }
        
        if (value > 0.0f)
        {
            IsBraking = false;
        }
        
        ExpectedPower = MaxPower * value;
        State = EEngineState.Regular;
        SetRatioCoalBurnByPower();
    }
    /// <summary>
    /// Setting both the target and the current power starts the engine at that level without
    /// ramping.
    /// </summary>
    void SetStartPower( float value ) {
        ExpectedPower = MaxPower * value;
        Power = ExpectedPower;
        SetPower( value );
    }

    /// <summary>
    /// Example: target 20, coal-to-power 0.1, CoalTransferMax 5 and minCoalBurnRatio 0.2 give a
    /// need of 2, which is above the floor of 1 and under the max. The transfer time is then Min *
    /// 5 / 2 = 2.5 * Min, capped at MaxCoalTransferTime. A zero rate leaves the time unchanged.
    /// </summary>
    void SetRatioCoalBurnByPower() {
        var specials = BaseSpecialModifiers<SpecialModifiersTrain, SpecialModifiersTrainContextHolder, SpecialModifiersTrainContext>.Context;
        CoalTransfering = ExpectedPower * GetCoalToPower();
        if ( CoalTransfering < CoalTransferMax * specials.minCoalBurnRatio ) {
            CoalTransfering = CoalTransferMax * specials.minCoalBurnRatio;
        }
        if ( CoalTransfering > CoalTransferMax ) {
            CoalTransfering = CoalTransferMax;
            ExpectedPower = CoalTransferMax / GetCoalToPower();
        }
        if ( CoalTransfering > 0f ) {
            CoalTransferTime = MinCoalTransferTime * CoalTransferMax / CoalTransfering;
        }
        if ( CoalTransferTime > MaxCoalTransferTime ) {
            CoalTransferTime = MaxCoalTransferTime;
        }
    }
    /// <summary>
    /// Burns half the transfer rate per dt, multiplied while Faf is active. Loading turns on below
    /// the minPercentCoalToLoad share of capacity and off above 95%; in between the flag keeps its
    /// value.
    /// </summary>
    void UpdateCoalInFurnace( float dTime ) {
        SetRatioCoalBurnByPower();
        var specials = BaseSpecialModifiers<SpecialModifiersTrain, SpecialModifiersTrainContextHolder, SpecialModifiersTrainContext>.Context;
        var fafCoalConsumptionRate = Faf.IsActive ? specials.fafCoalConsumption : 1f;
        CoalMassInFurnace -= fafCoalConsumptionRate * CoalTransfering * dTime / 2f;
        if ( CoalMassInFurnace < CoalMassInFurnaceMax * specials.minPercentCoalToLoad ) {
            EnableCoalTransfer = true;
        } else
        if ( CoalMassInFurnace > CoalMassInFurnaceMax * 0.95f ) {
            EnableCoalTransfer = false;
        }
    }
    /// <summary>
    /// The whistle drains power before the state step. Regular only chooses a direction, so power
    /// changes from the following tick. The ramp states snap to the target and return to Regular.
    /// Braking decays until State is changed elsewhere.
    /// </summary>
    void UpdatePower( float dt ) {
        if ( Whistle.IsActive ) {
            _power -= PowerWhistleLoss * dt;
        }
        switch ( State ) {
        case EEngineState.Regular:
            if ( _power > ExpectedPower ) {
                State = EEngineState.PowerDown;
            }
            else if ( _power < ExpectedPower ) {
                State = EEngineState.PowerUp;
            }
            break;
        case EEngineState.PowerUp:
            _power += PowerAcceleration * dt;
            if ( _power > ExpectedPower ) {
                _power = ExpectedPower;
                State = EEngineState.Regular;
            }
            break;
        case EEngineState.PowerDown:
            var specials = BaseSpecialModifiers<SpecialModifiersTrain, SpecialModifiersTrainContextHolder, SpecialModifiersTrainContext>.Context;
            _power -= PowerAcceleration * specials.PowerDownAccelerationRatio * dt;
            if ( _power < ExpectedPower ) {
                _power = ExpectedPower;
                State = EEngineState.Regular;
            }
            break;
        case EEngineState.CoalFinished:
            PowerLosing( dt );
            // Once coal returns, the engine ramps toward the target from where it decayed.
            if ( MathHelper.IsNotZero( _coalMassInFurnance ) ) {
                State = _power < ExpectedPower ? EEngineState.PowerUp : EEngineState.PowerDown;
            }
            break;
        case EEngineState.Braking:
            PowerLosing( dt );
            break;
        }
    }

    /// <summary>
    /// Above the emergency threshold, power falls at full acceleration; otherwise it falls at the
    /// slower PowerLoss. The result is bounded below at zero.
    /// </summary>
    void PowerLosing( float dt ) {
        if ( RelativePower01 > _emergencyPowerRate ) {
            _power -= PowerAcceleration * dt;
        }
        else {
            _power -= PowerLoss * dt;    
        }
        _power = Mathf.Clamp( _power, 0f, _power );
    }

    /// <summary>
    /// Example: threshold 0.8 and relative power 0.9 give (0.1)/0.2 = 0.5. Boiler ratio 0.4 makes
    /// 0.2, which is capped by maxBoilerDamageRatio, so damage is BaseHp * 0.2 * dt. A zero span
    /// leaves the ratio at 0.
    /// </summary>
    void ApplyDamageByEmergencyPower( float dt ) {
        float power01 = RelativePower01;
        if ( power01 < _emergencyPowerRate ) return;
        float div = 1f - _emergencyPowerRate;
        float damageTTDratio = 0f;
        if ( MathHelper.IsNotZero( div ) )
            damageTTDratio = ( power01 - _emergencyPowerRate ) / div;
        damageTTDratio *= _boilerDamageRatio;
        var specials = BaseSpecialModifiers<SpecialModifiersTrain, SpecialModifiersTrainContextHolder, SpecialModifiersTrainContext>.Context;
        damageTTDratio = Mathf.Min( specials.maxBoilerDamageRatio, damageTTDratio );
        var locomotive = Train.userTrain.Locomotive;
        var damage = locomotive.BaseHp * damageTTDratio * dt;
        var len = locomotive.Length;
        var wid = locomotive.Width;
        // Picks a random point inside the width-by-length rectangle offset from the locomotive
        // position. It is used for both the optional fire and the damage.
        var coords = new Vector3( wid * Game.random.Value, len * Game.random.Value, 0f ) + locomotive.Position;
        if ( Game.random.Value < specials.boilerFireRatio ) {
            locomotive.SpawnFire( coords, FireType.Small );
        }
        locomotive.AcceptDamage( damage, false, coords, null );
    }

    /// <summary>
    /// Coal is updated first so that a CoalFinished switch is seen by UpdatePower in the same tick.
    /// Damage comes last so it uses the new power.
    /// </summary>
    public override void Update( float dTime ) {
        UpdateCoalInFurnace( dTime );
        UpdatePower( dTime );
        Faf.Update( dTime, Train.userTrain.Driver );
        Whistle.Update( dTime );

        ApplyDamageByEmergencyPower(dTime);
    }

    /// <summary>
    /// Tops the furnace up only to the maximum. When it is already above the maximum, the added
    /// mass turns negative and brings it down to the maximum.
    /// </summary>
    public void AddCoal( float coalMass ) {
        if ( CoalMassInFurnace + coalMass > CoalMassInFurnaceMax )
            coalMass = CoalMassInFurnaceMax - CoalMassInFurnace;
        CoalMassInFurnace += coalMass;
    }

    public void AdjustPosition( Vector3 offset ) {
        Position += offset;
        UpdateSlots();
    }

    public void AdjustRotation( Quaternion rotation ) {
        InitialDirection = rotation * InitialDirection;
        UpdateSlots();
    }

    /// <summary>
    /// Slot positions are the engine position plus the stored offset rotated to face
    /// InitialDirection.
    /// </summary>
    void UpdateSlots() {
        for ( int i = 0; i < Slots.Length; ++i ) {
            Slots[i].Position = Position + Quaternion.LookRotation( InitialDirection ) * Slots[i].InitialOffset;
        }
    }

    /// <summary>
    /// Uses the stored consumption bonus and breakage.
    /// </summary>
    public float GetSpendedCoalKgPerMeter( float carriageMassKg, float consumptionRate ) {
        return GetSpendedCoalKgPerMeter( carriageMassKg, consumptionRate, _consumptionRateBonus, _breakage );
    }

    /// <summary>
    /// Example: 50000 kg is 50 t, and with a world-map ratio of 2 the root is 10, giving factor *
    /// 10 / 1000. That is scaled by consumptionRate and reduced by the bonus fraction. Breakage
    /// then raises it by its rate.
    /// </summary>
    public float GetSpendedCoalKgPerMeter( float carriageMassKg, float consumptionRate, float consumptionRateBonus, CarriageBreakage breakage ) {
        var specials = BaseSpecialModifiers<SpecialModifiersTrain, SpecialModifiersTrainContextHolder, SpecialModifiersTrainContext>.Context;
        var factor = specials.coalConsumptionKgPerMeterRate;
        var massTonne = carriageMassKg * 0.001f;

        var spendedCoal = factor * Mathf.Sqrt( massTonne * CoalBurnWorldMapRatio ) / 1000f;
        
        spendedCoal *= consumptionRate;

        spendedCoal *= ( 1f - consumptionRateBonus );

        if ( breakage != null ) {
            spendedCoal *= ( 1f + breakage.CoalConsumptionIncreasesRate );
        }

        return spendedCoal;
    }

    /// <summary>
    /// Restarts Faf, rebinds the whistle callback and sets power to 10% instantly.
    /// </summary>
    public void Reset() {
        Faf.Reset();
        Whistle.Reset( OnWhistle );
        SetInstantaneousPower( 0.1f );
    }

    
    // Object
    public override void Destroy() {
        // The whistle is released before the base teardown.
        Whistle.Destroy();
        base.Destroy();
    }
    int ISlotsProvider.ParentId { get { return ParentId; } }
}
