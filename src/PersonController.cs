/*
 * Connects a Character model to its view and owns the character's clickable and damage colliders.
 * InitWithModel wires clickable colliders to this controller and fits the capsule damage collider
 * to a spine bone. It also creates melee and ranged weapon views and subscribes to affiliation
 * changes. Each affiliation change moves the damage collider between the Enemy and Ally layers.
 * That subscription is removed in OnDestroyController. Radius gives a base collider radius,
 * enlarged for enemies that are not connected to a carriage.
 */
using UnityEngine;

public class PersonController : BaseController<Character, CharacterView, CharacterContext>, IHoverable,
    IVisitable, ICollideProvider, IPositionProvider, IInteractable, ISelectable
{
    /// <summary>
    /// TurretController.Attach sets this property and Detach clears it, together with the model's
    /// Turret link.
    /// </summary>
    public TurretController ControlledTurret { get; set; }
    /// <summary>
    /// The damage collider is reparented under this bone, so it follows the skeleton instead of the
    /// view root.
    /// </summary>
    private const string SpineBoneName = "Bip001 Spine";

    private CapsuleCollider _damageableCollider;
    /// <summary>
    /// This holds the radius taken from the weapon modifier context at init. Radius scales it for
    /// unattached enemies.
    /// </summary>
    private float _baseRadius;

    /// <summary>
    /// Reading always returns the view's flag. Writes are dropped unless a CharacterManager exists
    /// and currently allows selecting characters.
    /// </summary>
    public bool Selected
    {
        get { return View.Selected; }
        set
        {
            if (Singleton<CharacterManager>.instance != null && Singleton<CharacterManager>.instance.CanSelectCharacters)
            {
                View.Selected = value;
            }
        }
    }

    public override void InitWithModel( Character model, CharacterView view, GameObject go )
    {
        base.InitWithModel(model, view, go);

        Collider[] colliders = View.GetComponentsInChildren<Collider>(true);

        foreach (var collider in colliders)
        {
            if (collider.gameObject.layer == LayerMask.NameToLayer("Clickable"))
            {
                if (Game.IsStation)
                {
                    // In station mode, clickable box colliders are resized to 1.2 by 2 by 1.2 and
                    // centred 1 unit up, so each spans height 0 to 2.
                    BoxCollider natDolAsKolaider = collider as BoxCollider;
                    if (natDolAsKolaider != null)
                    {
                        natDolAsKolaider.size = new Vector3(1.2f, 2f, 1.2f);
                        natDolAsKolaider.center = new Vector3(0f, 1f, 0f);
                    }
                }

                TappableHolder holder = collider.gameObject.AddComponent<TappableHolder>();
                holder.visitableItem = this;
                holder.hoverableItem = this;
                holder.selectableItem = this;
                holder.interactableItem = this;
            }
            else if (collider.gameObject.layer == LayerMask.NameToLayer("Damageable") ||
                     collider.gameObject.layer == LayerMask.NameToLayer("Ally") ||
                     collider.gameObject.layer == LayerMask.NameToLayer("Enemy"))
            {
                // Only a capsule is used as the damage collider. Any other collider type on these
                // layers only logs a warning.
                _damageableCollider = collider as CapsuleCollider;

                if (_damageableCollider != null)
                {
                    // The prefab radius is replaced by the shared default, and that value becomes
                    // the base that Radius scales.
                    _damageableCollider.radius = SpecialModifiersWeapon.Context.characterColldierDefaultRadius;
                    _baseRadius = _damageableCollider.radius;

                    // Called here so the collider starts on the Enemy or Ally layer at once,
                    // instead of waiting for the first affiliation event.
                    OnChangeAffiliation();

                    view.IniDamagebleCollider(_damageableCollider);
                    // Reparenting is done after the view has been handed the collider. The
                    // DamageableHolder points damage at the model, not at this controller.
                    _damageableCollider.transform.parent = View.transform.GetTransformInChildren(SpineBoneName);
                    _damageableCollider.gameObject.AddComponent<DamageableHolder>().damageableItem = model;
                }
                else
                {
                    Debug.LogWarning("Damageable collider for " + model.Name + " (view) " + View.name +
                                     " is not exits!");
                }
            }
        }
        
		if(model.MeleeWeapon != null)
		{
			// The weapon view is stored on the character view even when creation returns null. The
			// hand switch needs a non-null view for its default hand.
			WeaponView meleeWeaponView = Weapon.Factory.Instance.CreateWeaponVC( model.MeleeWeapon );
			View.meleeWeaponView = meleeWeaponView;
			
			if(meleeWeaponView != null)
			{
				View.SwitchWeapon( EWeapon.MeleeWeapon, meleeWeaponView.defaultWeaponHand );
			}
		    else
		    {
		        Debug.LogWarning("View for weapon " + model.MeleeWeapon.Name + " is exists!");
		    }
		}
		
		if(model.RangedWeapon != null)
		{
			WeaponView rangedWeaponView = Weapon.Factory.Instance.CreateWeaponVC(model.RangedWeapon);
			View.rangedWeaponView = rangedWeaponView;
			
			if(rangedWeaponView != null)
			{
				View.SwitchWeapon( EWeapon.PrimaryWeapon, rangedWeaponView.defaultWeaponHand );
			}
            else
            {
                Debug.LogWarning("View for weapon " + model.RangedWeapon.Name + " is exists!");
            }
        }

        // Subscribing last means the handler only ever runs once the damage collider has been
        // looked up. OnDestroyController removes it.
        Model.OnChangeAffiliation += OnChangeAffiliation;
    }

    private void OnChangeAffiliation()
    {
        if (_damageableCollider != null)
        {
            _damageableCollider.gameObject.layer = Model.IsEnemy ? LayerMask.NameToLayer("Enemy") : LayerMask.NameToLayer("Ally");
        }
    }

    protected override void OnDestroyController()
    {
        Model.OnChangeAffiliation -= OnChangeAffiliation;

        base.OnDestroyController();
    }

    public void Accept( IVisitor visitor, Vector3 hitPoint )
    {
        visitor.Visit( this );
    }

    #region IHoverable implementation

    public void HoverStart( IHoverVisitor visitor )
    {
        visitor.HoverStart( this );
    }

    public void Hover( IHoverVisitor visitor, InputOptions options )
    {
        visitor.Hover( this );
    }

    public void HoverEnd( IHoverVisitor visitor )
    {
        visitor.HoverEnd( this );
    }

    #endregion

    #region ICollideProvider implementation

    public float Radius
    {
        get
        {
            // Only unattached enemies grow. For example, base 0.5, max factor 3 and
            // HitColliderScaleFactor 0.5 give a finished radius of 1.5 and a result of 1.0.
            // Mathf.Lerp clamps the factor to 0..1.
            if (Model.IsEnemy && !Model.IsConnectedToCarriage)
            {
                var finishedRadius = _baseRadius * SpecialModifiersCharacter.Context.maxColliderScaleFactor;
                var resultRadius = Mathf.Lerp(_baseRadius, finishedRadius, Model.HitColliderScaleFactor);

                return resultRadius;
            }
            else
            {
                return _baseRadius;
            }
        }
    }

    public Vector3 Position
    {
        get
        {
            return Model.Position;
        }
    }

    #endregion
    #region ISelectable implementation

    /// <summary>
    /// The extra flag lets callers turn off double-click handling. The two-argument Set passes
    /// true.
    /// </summary>
    public void Set(ISelectionVisitor selectionVisitor, InputOptions inputOptions, bool handleDoubleClick)
    {
        selectionVisitor.Select(this, handleDoubleClick);
    }

    public void Set(ISelectionVisitor selectionVisitor, InputOptions inputOptions)
    {
        Set(selectionVisitor, inputOptions, true);
    }
    #endregion

    #region IInteractable implementation

    public void Action( IActionVisitor actionVisitor, InputOptions inputOptions )
    {
        actionVisitor.Interact( this );
    }

    #endregion

    public override string ToString()
    {
        return base.ToString() + " model: "+ Model.Name;
    }
}
