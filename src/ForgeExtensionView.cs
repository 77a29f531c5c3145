/*
 * Forge view extension with empty constructor, update, initialization and destroy hooks, so the
 * tactical point uses only TacticalPointView's own behavior.
 */
using UnityEngine;

    public class ForgeExtensionView : TacticalPointBaseViewExtension
    {
        public ForgeExtensionView(ForgeExtensionContext context)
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
