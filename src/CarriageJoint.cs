/*
 * Links a head carriage to a tail carriage. Assigning either carriage builds a cell slot from that
 * carriage's facing link cell and joint offset; Position is the midpoint of the two slots and
 * Direction is the mean of their cell directions. DetachDuration works as a countdown set from
 * outside. Every assignment raises OnDurationChanged, and a value of zero or less detaches the
 * tail carriage from the user train and destroys the joint.
 */
using System;
using UnityEngine;

public class CarriageJoint : TypedModel<JointContext, CarriageJoint>
{
    /// <summary>
    /// False only when the tail has a Tender and the head has an Engine; a missing carriage or part
    /// leaves the joint enabled.
    /// </summary>
    public bool Enabled { get { return !(TailCarriage != null && TailCarriage.Tender != null && HeadCarriage != null && HeadCarriage.Engine != null); } }

    public event Action OnDurationChanged;

    private Carriage _tailCarriage;
    private float _detachDuration;
    private Carriage _headCarriage;

    public Carriage HeadCarriage
    {
        get { return _headCarriage; }
        set
        {
            _headCarriage = value;
            // The value must be non-null, because its tail link cell and tail joint offset are
            // read at once.
            HeadSlot = new CellSlot
            {
                cell = _headCarriage.CarriageLinkTail,
                offset = _headCarriage.TailJointOffset
            };
        }
    }

    public Carriage TailCarriage
    {
        get { return _tailCarriage; }
        set
        {
            _tailCarriage = value;
            TailSlot = new CellSlot
            {
                cell = _tailCarriage.CarriageLinkHead,
                offset = _tailCarriage.HeadJointOffset
            };
        }
    }

    public override Vector3 Position
    {
        get { return (HeadSlot.Position + TailSlot.Position) * 0.5f; }
    }
    
    public override Vector3 Direction
    {
        get { return (HeadSlot.cell.Direction + TailSlot.cell.Direction) * 0.5f; }
    }


    public CellSlot HeadSlot { get; private set; }
    public CellSlot TailSlot { get; private set; }
    public float DetachDuration
    {
        get { return _detachDuration; }
        set {
                _detachDuration = value;
                if (OnDurationChanged != null)
                {
                    OnDurationChanged();
                }
                // Listeners see the final value before the detach. DisconnectTailCarriage runs
                // before Destroy because it still reads TailCarriage.
                if (value <= 0.0f)
                {
                    DisconnectTailCarriage();
                    Destroy();
                }
              }
    }

    public float BaseDetachDuration { get; private set; }

    protected override CarriageJoint InitWithContext(JointContext context)
    {
        // BaseDetachDuration keeps the starting value while DetachDuration counts down from it;
        // this assignment also raises OnDurationChanged.
        BaseDetachDuration = DetachDuration = context.detachDuration;

        Position = Vector3.zero;

        return this;
    }

    public void DisconnectTailCarriage()
    {
        OnDurationChanged = null;

        // Detaches the tail carriage only while it still has a parent; -1 is the value Destroy
        // gives a removed model.
        if(TailCarriage.ParentId != -1)
            Train.userTrain.DetachCarriage(TailCarriage);
    }

    public override void Destroy()
    {
        OnDurationChanged = null;
        ParentId = -1;
        base.Destroy();
    }

    public class Factory
        : BaseFactory<CarriageJoint, CarriageJointView, JointController, JointContext, JointHolder, CarriageJoint.Factory>
    {
        public const string DefaultUri = "Database/System/InteractiveObj/Context/Joint_Context";

        protected override CarriageJoint InternalCreateModel(JointContext context)
        {
           return new CarriageJoint().InitWithContextMain(context);
        }
    }
}
