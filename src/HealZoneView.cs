/*
 * Shows a heal zone with one marker per slot from its context and a text of remaining repair kit
 * HP over its base amount. InitView places the markers under this transform at each slot's local
 * position and passes the slot's skill kind to markers that have a SlotMarker component. The
 * markers are destroyed together with the view's UI.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HealZoneView : BaseView<HealZone, HealZoneContext>
{
	private const string SlotMarkerPrefabPath = "UI/SlotMarker"; 
    #region Local Fields
    private Transform _cachedTransform;
    /// <summary>
    /// Starts at -1, so the first Update writes the text unless the HP is exactly -1.
    /// </summary>
    private float _prevRepKit = -1;
    private List<Transform> _slotMarkers;
    #endregion

    #region Fields
    public Text repairAmountText;

    public HoverableComponent hoverable;
    #endregion

	public override void InitView( HealZone model, HealZoneContext context )
    {
        _cachedTransform = transform;

        base.InitView( model, context );

        _slotMarkers = new List<Transform>();

        var slots = context.Slots;
        for (int i = 0, count = slots.Length; i < count; i++)
        {
            var slot = slots[i];
            var go = Instantiate( Preloader.LoadGameObject (SlotMarkerPrefabPath) ).transform;

            go.parent = _cachedTransform;
            go.transform.localPosition = slot.position;

            var marker = go.GetComponent<SlotMarker>();
            if ( marker != null )
            {
                marker.SetSkillKind( slot.slotSkillKind );
            }

            _slotMarkers.Add(go);
		}
	}

    void Update()
    {
        if ( repairAmountText != null && Model != null )
        {
            if ( MathHelper.AreFloatsNotEqual( _prevRepKit, Model.RepairKitHp ) )
            {
                _prevRepKit = Model.RepairKitHp;
                // "####0" prints a whole number with no decimals, so 12.6 of 50 reads "13/50".
                repairAmountText.text = Model.RepairKitHp.ToString( "####0" ) + "/" + Model.RepairKitBaseHp;
            }
        }
    }

    protected override void OnDestroyUIInternal()
    {
        base.OnDestroyUIInternal();

        if ( Model != null && Model.Slots != null )
        {
            // Loops over Model.Slots but indexes _slotMarkers, which InitView filled from
            // context.Slots, so the two must have the same length.
            for ( int i = 0; i < Model.Slots.Length; i++ )
            {
                if ( _slotMarkers[i] != null )
                {
                    Destroy( _slotMarkers[i].gameObject );
                }
            }
        }
    }
}
