/*
 * A minimap part that scrolls left as the train moves, follows the minimap's per-frame vertical
 * shift, and finishes once it passes destroyMarker.
 */
using UnityEngine;

namespace MiniMap
{
    public class PartPath : Part
    {
        public PartPath(MinimapPartContext inContext, Transform inParent, Vector3 inPosition)
            : base(inContext, inParent)
        {
            body.position = inPosition;
        }

        public override bool Update()
        {
            float speedMs = Train.userTrain.Speed;
            Vector3 p = body.position;

            // Example: at 10 m/s, a 0.02 s frame and MovementScale 5, the part moves 1 unit left.
            p.x -= speedMs*Time.deltaTime*_minimap.MovementScale;
            p.y += _minimap.yOffset;

            body.position = p;

            return p.x < _minimap.destroyMarker.position.x;
        }
    }
}
