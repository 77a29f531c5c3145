/*
 * Train-exit view extension whose only effect is hiding the tactical point's HP bar.
 */
using UnityEngine;

    public class TrainExitExtensionView : TacticalPointBaseViewExtension
    {
        public TrainExitExtensionView(TrainExitExtensionContext context)
        {
        }

        public override void UpdateView(TacticalPointView view)
        {
        }

        public override void InnerInitViewWithTacticalPointView(TacticalPointView view)
        {
            // TacticalPointView runs this before it checks ShowHpBar, so no bar is created for a
            // train exit.
            view.ShowHpBar = false;
        }

        public override void OnDestroy(TacticalPointView view)
        {
        }
    }
