/*
 * Shooting-point view extension whose only effect is hiding the tactical point's HP bar.
 */
using UnityEngine;

    public class ShootingPointExtensionView : TacticalPointBaseViewExtension
    {
        public ShootingPointExtensionView(ShootingPointExtensionContext context)
        {
        }

        public override void UpdateView(TacticalPointView view)
        {
        }

        public override void InnerInitViewWithTacticalPointView(TacticalPointView view)
        {
            // TacticalPointView runs this before it decides whether to build the HP bar, so no bar
            // is created for this point.
            view.ShowHpBar = false;
        }

        public override void OnDestroy(TacticalPointView view)
        {
        }
    }
