/*
 * Unity view for a tender. InitView spawns one SlotMarker prefab per model slot, parented beside
 * the view and showing the slot's skill. Update rescales the coal mesh along z by the coal fill
 * fraction whenever the mass changes. On the first Update, each marker more than 0.01 units away
 * from its slot's current world position is moved onto it.
 */
using UnityEngine;
using System.Collections.Generic;

public class TenderView : BaseView<Tender, TenderContext>
{
    const string SlotMarkerPrefabPath = "UI/SlotMarker";
    [HideInInspector]
    public Transform coalTransform;
    
    /// <summary>
    /// Starts at 0, so a tender that begins with zero coal keeps the prefab's scale until the mass
    /// first changes.
    /// </summary>
    float                                       _lastCoalAmount;
    Vector3                                     _initScale;
    bool                                        _adjusted;
    List<Transform>                             _slotMarkers;

    public override void InitView(Tender tender, TenderContext context = null)
    {
        base.InitView(tender, context);
        
        // The coal's starting scale counts as the full-tender scale; coalTransform must be set
        // before InitView because it is hidden from the inspector.
        _initScale = coalTransform.localScale;
        _slotMarkers =  new List<Transform>();
        
        foreach (var slot in tender.Slots)
        {
            // Created at the slot's world position, facing the camera's flat forward direction,
            // and then reparented and placed at the slot's initial offset in the parent's local
            // space.
            GameObject go = Object.Instantiate(Preloader.LoadGameObject(SlotMarkerPrefabPath), slot.Position, BaseInputManager.CameraFlatForward);
            Transform marker = go.transform;
            marker.parent = transform.parent;
            // If the prefab has no SlotMarker, the marker shows no skill icon.
            var skillHolder = marker.GetComponent<SlotMarker>();
            if (skillHolder != null)
            {
                skillHolder.SetSkillKind(slot.SkillKind);
            }
            marker.localPosition = slot.InitialOffset;
            _slotMarkers.Add(marker);
        }
    }

    public void Update()
    {
        // The scale follows the coal mass, growing when coal is added and shrinking when it is used.
        if( _lastCoalAmount != Model.CoalMass && coalTransform != null)
        {
            _lastCoalAmount = Model.CoalMass;
            // For example, CoalMass 30 of CoalMaxMass 120 scales z to a quarter of its initial
            // value, while x and y keep theirs.
            coalTransform.localScale = new Vector3(_initScale.x, _initScale.y, Model.CoalMass / Model.CoalMaxMass * _initScale.z);
        }
        
        if (!_adjusted)
        {
            AdjustSlotPosition();
            _adjusted = true;
        }
    }

    private void AdjustSlotPosition()
    {
        // Markers are matched to slots by index, which relies on InitView having created exactly
        // one marker per slot in the same order.
        for (int i = 0; i < Model.Slots.Length; i++)
        {
            // A squared distance of 0.0001 equals a distance of 0.01 units.
            if ((Model.Slots[i].Position - _slotMarkers[i].position).sqrMagnitude > 0.0001f)
            {
                _slotMarkers[i].position = Model.Slots[i].Position;
            }
        }
    }
    
    protected override void OnDestroyView()
    {
        // Runs the UI teardown instead of the base OnDestroyView.
        OnDestroyUIInternal();
    }
}
