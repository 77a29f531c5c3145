/*
 * Builds a move action that takes a character outdoors toward a position provider, with
 * OutdoorMovementProperties shaping target choice, slot reservation, shelter use and final facing.
 * No action is returned when the provider is missing or the character is already within
 * distanceThreshold. Otherwise Planner.MiniGameTarget picks a target, and a Move is created with
 * completion callbacks and queued preconditions. The properties struct is copied in at
 * Instantiate.
 */
using System;

namespace GOAP
{
    public class OutdoorMovePrecondition : BasePrecondition<OutdoorMovePrecondition>
    {
        private Character _character;
        private IPositionProvider _positionProvider;
        private OutdoorMovementProperties _properties;

        public static OutdoorMovePrecondition Instantiate(Character character, IPositionProvider positionProivder, OutdoorMovementProperties properties)
        {
            OutdoorMovePrecondition precondition = Allocate();
            precondition._character = character;
            precondition._positionProvider = positionProivder;
            precondition._properties = properties;
            // DebugName shows the inSlot character's name, or "None" when unset.
            precondition.DebugName = properties.inSlot != null ? properties.inSlot.Name : "None";
            return precondition;
        }

        protected override IAction NextActionInternal
        {
            get
            {
                // With the default threshold of 0, only a distance of exactly zero counts as
                // arrived.
                if (_positionProvider == null || _character.DistanceTo(_positionProvider) <= _properties.distanceThreshold)
                {
                    return null;
                }

                ITarget target = Planner.MiniGameTarget(_character, _positionProvider.Position, _properties);
                if (target != null)
                {
                    // On completion with reserveSlot set, the character is attached to the slot
                    // stored in its MiniGameData if that slot is in range and available, and its
                    // tactical point id is cleared to -1. The caller's onMoveComplete runs
                    // afterwards either way. The lambda reads _properties when it runs.
                    OnActionCompleteDelegate onComplete = new OnActionCompleteDelegate(character =>
                    {
                        if (_properties.reserveSlot)
                        {
                            TacticalPointSlot slot = TacticalPointSlot.FindSlotById(character.MiniGameData.SlotId);
                            slot.AttachIfInRangeAndAvailable(character);
                            character.MiniGameData.TacticalPointId = -1;
                        }
                        Action<Character> onMoveComplete = _properties.onMoveComplete;
                        if (onMoveComplete != null)
                        {
                            onMoveComplete.Invoke(character);
                        }
                    });

                    // The second callback resets the character's primary state to None.
                    Move move = Move.Instantiate(_character, target, onComplete, new OnActionCompleteDelegate(character =>
                    {
                        character.PrimaryState = BaseState.Factory.None;
                    }));

                    if (_properties.useShelterPrecondition)
                    {
                        move.EnqueuePrecondition(EnemyUseShelterPrecondition.Instantiate(_character));
                    }

                    // A non-zero offset replaces the rotate target with a fixed point at the
                    // provider position plus the offset, while the move keeps the original target.
                    // E.g. a provider at (5,0,0) with offset (0,0,1) makes the character face
                    // (5,0,1).
                    if (_properties.directionOffset.sqrMagnitude > 0f)
                    {
                        target = FixedTarget.Instantiate(_character, _positionProvider.Position + _properties.directionOffset);
                    }
                    move.EnqueuePrecondition(RotatePrecondition.Instantiate(_character, target));
                    return move;
                }
                return null;
            }
        }
    }
}

public struct OutdoorMovementProperties
{
    public Character inSlot;
    public bool includeOccupied;
    public bool includeSelfOccupied;
    public bool reserveSlot;
    public bool includeNextSlotsInSelfOccupied;
    public bool useShelterPrecondition;
    public int kindMask;
    public int slotKindMask;
    public float distanceThreshold;
    public UnityEngine.Vector3 directionOffset;

    public Action<Character> onMoveComplete;

    /// <summary>
    /// C# requires every struct field to be assigned before an instance method such as Reset can be
    /// called, so each field gets a value first. Reset then restores the defaults, and the four
    /// arguments are applied last.
    /// </summary>
    public OutdoorMovementProperties(bool includeOccupied, bool reserveSlot, int kindMask = 0xff, int slotKindMask = 3)
    {
        inSlot = null;
        includeSelfOccupied = false;
        includeNextSlotsInSelfOccupied = false;
        useShelterPrecondition = false;
        distanceThreshold = 0;
        onMoveComplete = null;
        directionOffset = UnityEngine.Vector3.zero;
        this.includeOccupied = true;
        this.reserveSlot = false;
        this.kindMask = 0xff;
        this.slotKindMask = 3;
        Reset();
        this.includeOccupied = includeOccupied;
        this.reserveSlot = reserveSlot;
        this.kindMask = kindMask;
        this.slotKindMask = slotKindMask;
    }

    /// <summary>
    /// A default(OutdoorMovementProperties) differs from these values: both masks are 0 and
    /// includeOccupied is false.
    /// </summary>
    public void Reset()
    {
        inSlot = null;
        includeOccupied = true;
        includeSelfOccupied = false;
        reserveSlot = false;
        includeNextSlotsInSelfOccupied = false;
        useShelterPrecondition = false;
        kindMask = 0xff;
        distanceThreshold = 0;
        onMoveComplete = null;
        directionOffset.x = directionOffset.y = directionOffset.z = 0;
        slotKindMask = 3;
    }
}
