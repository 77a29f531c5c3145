/*
 * Shows a train engine by placing a marker object for each of its slots and attaching a
 * TrainEngineStateView for engine sounds. Markers are created in InitView. On the first Update
 * they are snapped to the slots' current positions. Destroying the view also releases the engine's
 * sounds.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrainEngineView : BaseView<TrainEngine, TrainEngineContext>
{
    private const string SlotMarkerPrefabPath = "UI/SlotMarker";

    private List<Transform> _slotMarkers;
    private TrainEngineStateView _trainEngineStateView;
    private bool _adjusted;

    public override void InitView(TrainEngine engine, TrainEngineContext context = null)
    {
        base.InitView(engine, context);
        _slotMarkers = new List<Transform>();

        foreach (var slot in engine.Slots)
        {
            // The marker is spawned at the slot's world position and faces the flat camera
            // direction. The localPosition assignment below then replaces that position.
            var slotMarker =
                Instantiate(Preloader.LoadGameObject(SlotMarkerPrefabPath, false),
                            slot.Position,
                            BaseInputManager.CameraFlatForward)
                    .transform;

            // Markers sit beside the engine under its parent, not under the engine itself.
            slotMarker.parent = transform.parent;

            var slotRender = slotMarker.GetComponent<SlotMarker>();

            if (slotRender != null)
            {
                slotRender.SetSkillKind(slot.SkillKind);
            }


            // Applied after reparenting, so InitialOffset is measured in the parent's space.
            slotMarker.localPosition = slot.InitialOffset;
            _slotMarkers.Add(slotMarker);
        }

        _trainEngineStateView = new TrainEngineStateView(transform, engine);
    }

    public void Update()
    {
        if (!_adjusted)
        {
            AdjustSlotPosition();
            _adjusted = true;
        }
    }

    private void AdjustSlotPosition()
    {
        for (int i = 0; i < Model.Slots.Length; i++)
        {
            // Markers were added in slot order, so index i pairs slot i with marker i. A
            // squared-distance threshold of 0.0001 means markers closer than 0.01 units are left
            // alone.
            if ((Model.Slots[i].Position - _slotMarkers[i].position).sqrMagnitude > 0.0001f)
            {
                _slotMarkers[i].position = Model.Slots[i].Position;
            }
        }
    }

    protected override void OnDestroyView()
    {
        _trainEngineStateView.OnDestroy();
        base.OnDestroyView();
    }
}
