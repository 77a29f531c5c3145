/*
 * Connects a Turret model to its view and keeps the ordered list of characters operating it. The
 * first entry is the active Operator. Attach and Detach keep three links in step: the character
 * model's Turret, the PersonController's ControlledTurret and this list. The view's selection flag
 * shows whether any operator remains. Clickable colliders route drag, hover, selection and
 * interaction here. Drag moves change position only in station mode, while direction always
 * follows.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class TurretController : BaseController<Turret, TurretView, TurretContext>, IDraggable, IHoverable,
    IVisitable, ICoursable, IDirectionProvider, IMovable, IPositionProvider, IInteractable, ISelectable
{
    /// <summary>
    /// This is write-only and set from Attach and Detach as "has at least one operator".
    /// </summary>
    public bool Selected
    {
        set { View.Selected = value; }
    }

    /// <summary>
    /// Position 0 is the active operator returned by Operator; PushTop reorders the list.
    /// </summary>
    public List<PersonController> Operators { get; set; }

    public override void InitWithModel( Turret model, TurretView view, GameObject go )
    {
        base.InitWithModel( model, view, go );

        // A new list is created on each init, so any earlier operators are forgotten.
        Operators = new List<PersonController>();

        Collider[] colliders = View.GetComponentsInChildren<Collider>( true );
        foreach (Collider collider in colliders)
        {
            if (collider.gameObject.layer == LayerMask.NameToLayer( "Clickable" ))
            {
                // An existing holder is reused, so repeated init only reassigns the handlers.
                TappableHolder holder = collider.gameObject.GetComponent<TappableHolder>();
                if (holder == null)
                {
                    holder = collider.gameObject.AddComponent<TappableHolder>();
                }
                holder.visitableItem = this;
                holder.dragableItem = this;
                holder.hoverableItem = this;
                holder.selectableItem = this;
                holder.interactableItem = this;
            }
        }
    }

    public void Detach( PersonController turretOperator )
    {
        // Both links are cleared only for a listed operator. The selection flag is recomputed
        // either way.
        if (Operators.Contains( turretOperator ))
        {
            turretOperator.Model.Turret = null;
            turretOperator.ControlledTurret = null;
            Operators.Remove( turretOperator );
        }

        Selected = Operators.Count > 0;
    }

    public void Attach( PersonController turretOperator )
    {
        // Capacity equals the number of model slots. With 2 slots a third Attach is ignored, and
        // attaching an operator twice has no effect.
        if (!Operators.Contains( turretOperator ) && Operators.Count < Model.Slots.Length)
        {
            turretOperator.Model.Turret = Model;
            turretOperator.ControlledTurret = this;
            Operators.Add( turretOperator );
        }

        Selected = Operators.Count > 0;
    }

    public void PushTop( PersonController actor )
    {
        // With zero or one operator the list is left as is. Otherwise the actor is moved to index
        // 0 and becomes Operator.
        if (Operators.Count > 1)
        {
            if (Operators.Contains( actor ))
            {
                Operators.Remove( actor );
            }

            Operators.Insert( 0, actor );
        }
    }

    public PersonController Operator
    {
        get
        {
            // Null means no one is operating the turret.
            return Operators.Count == 0 ? null : Operators[0];
        }
    }

    public void Accept( IVisitor visitor, Vector3 hitPoint )
    {
        visitor.Visit( this );
    }

    #region IDraggable implementation

    public void DragStart( IDragVisitor visitor, Vector3 hitPoint )
    {
        visitor.DragStart( this, hitPoint );
    }

    public void Drag( IDragVisitor visitor, Vector3 hitPoint )
    {
        visitor.Drag( this, hitPoint );
    }

    public void DragEnd( IDragVisitor visitor, Vector3 hitPoint )
    {
        visitor.DragEnd( this, hitPoint );
    }

    public bool IsDraggable
    {
        get
        {
            return true;
        }
    }

    public bool IsDragged
    {
        get;
        set;
    }

    public void SetPosition( Vector3 position )
    {
        // Outside a station, drag moves do not change the turret's position, although SetDirection
        // still applies.
        if (Game.IsStation)
        {
            Model.Position = position;
        }
    }

    public void SetDirection( Vector3 direction )
    {
        Model.Direction = direction;
    }

    #endregion

    #region IPositionProvider implementation

    public Vector3 Position
    {
        get
        {
            return Model.Position;
        }
    }

    public Vector3 Direction
    {
        get
        {
            return Model.Direction;
        }
    }

    #endregion

    #region IHoverable implementation

    public void HoverStart( IHoverVisitor visitor )
    {
        visitor.HoverStart( this );
    }

    public void HoverEnd( IHoverVisitor visitor )
    {
        visitor.HoverEnd( this );
    }

    #endregion

    #region ISelectable implementation

    public void Set( ISelectionVisitor selectionVisitor, InputOptions inputOptions )
    {
        selectionVisitor.Select( this );
    }

    #endregion

    #region IInteractable implementation

    public void Action( IActionVisitor actionVisitor, InputOptions inputOptions )
    {
        actionVisitor.Interact( this );
    }

    #endregion

    #region IHoverable implementation

    public void Hover( IHoverVisitor visitor, InputOptions options )
    {
        visitor.Hover( this );
    }

    #endregion

    protected override void OnDestroyController()
    {
        // Only the list is emptied. The operators' Turret and ControlledTurret links are not
        // cleared here.
        Operators.Clear();

        base.OnDestroyController();
    }
}
