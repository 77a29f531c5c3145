/*
 * A minimap rail piece laid after a junction, for the stretch where both tracks are drawn side by
 * side. It keeps chaining double pieces until the mini train passes the junction. Then it goes
 * back to single Mid rails, starting from whichever branch end the junction currently selects.
 */
using UnityEngine;

namespace MiniMap
{
    public class MiniDoubleRail : MiniRail
    {
        private readonly MiniJunctionRail _switch;

        public MiniDoubleRail(MinimapPartContext inContext, Transform inParent, Vector3 inPosition, MiniJunctionRail inSwith)
            : base(inContext, inParent, inPosition)
        {
            _switch = inSwith;
        }

        public override MiniRail CreateNext(Transform inParent)
        {
            if (_minimap.miniTrain.position.x > _switch.body.position.x)
            {
                // When the switch is set, the main line continues from the lower branch end
                // (secondRight), so new rails line up with the path the train took.
                Vector3 position = _switch.PathSwithed() ? _switch.secondRight.position : _switch.right.position;

                return new MiniRail(_minimap.GetContext(EMinimapPart.Mid),
                    inParent,
                    position);
            }
            return new MiniDoubleRail(_minimap.GetContext(_context.type),
                inParent,
                right.position,
                _switch);
        }
    }
}
