/*
 * Tactical-point view extension that, on initialization, instantiates the enemy boost point aura
 * prefab and parents it under the point's view; its update and destroy hooks do nothing.
 */
using UnityEngine;

public class BoostPointExtensionView: TacticalPointBaseViewExtension 
{
	private GameObject _enemyBoostPointAura;
	public BoostPointExtensionView(BoostPointExtensionContext context)
	{}

	public override void UpdateView (TacticalPointView view)
	{
	}

    public override void InnerInitViewWithTacticalPointView(TacticalPointView view)
    {
        _enemyBoostPointAura = Object.Instantiate(Preloader.LoadGameObject(SpecialModifiersCharacter.Context.enemyBoostPointAuraUri));
        if (_enemyBoostPointAura != null)
        {
            // As a child of the view, the aura follows the point wherever TacticalPointView moves
            // it.
            _enemyBoostPointAura.transform.parent = view.transform;
		}
	}

	public override void OnDestroy (TacticalPointView view)
	{
	}
}
