/*
 * Hospital view extension with empty constructor, update, initialization and destroy hooks, so the
 * tactical point uses only TacticalPointView's own behavior.
 */
using UnityEngine;

    public class HospitalExtensionView : TacticalPointBaseViewExtension
    {
        public HospitalExtensionView(HospitalExtensionContext context)
        {
        }

        public override void UpdateView(TacticalPointView view)
        {
        }

        public override void InnerInitViewWithTacticalPointView(TacticalPointView view)
        {
        }

        public override void OnDestroy(TacticalPointView view)
        {
        }
    }
