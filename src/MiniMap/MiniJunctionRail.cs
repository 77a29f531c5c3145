/*
 * A minimap junction piece tied to a railroad segment. Its secondRight child marks where the
 * branch track ends. The piece after it is always a double rail that keeps a reference to this
 * junction, so the double rail can later ask which way the switch is set.
 */
using UnityEngine;

namespace MiniMap
{
    public class MiniJunctionRail : MiniRail
    {
        public Transform secondRight;
        public RailroadSegment _segment;

        public MiniJunctionRail(MinimapPartContext inContext, Transform inParent, Vector3 inPosition, RailroadSegment inJunction)
            : base(inContext, inParent, inPosition)
        {
            secondRight = body.GetTransformInChildren("secondRight");
            _segment = inJunction;
        }

        public override MiniRail CreateNext(Transform inParent)
        {
            return new MiniDoubleRail(
                _minimap.GetContext((_context.type == EMinimapPart.SwitchTop
                                         ? EMinimapPart.TopDouble
                                         : EMinimapPart.BotDouble)),
                inParent,
                right.position,
                this);
        }

        public bool PathSwithed()
        {
            // Index 1 counts as the switched path. MiniDoubleRail and NUMiniMap then treat
            // secondRight, not right, as the track the train follows.
            return _segment.NextPathIndex == 1;
        }
    }
}
