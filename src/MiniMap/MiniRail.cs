/*
 * The base minimap rail segment. Each piece attaches at the previous piece's "Right" child, and by
 * default it continues with another Mid piece.
 */
using UnityEngine;

namespace MiniMap
{
    public class MiniRail : PartPath
    {
        public Transform right;

        public MiniRail(MinimapPartContext inContext, Transform inParent, Vector3 inPosition)
            : base(inContext, inParent, inPosition)
        {
            right = body.GetTransformInChildren("Right");

            // Putting the rail first among its siblings draws it behind the signs and markers in
            // the same panel.
            body.SetAsFirstSibling();
        }

        public virtual MiniRail CreateNext(Transform inParent)
        {
            return new MiniRail(_minimap.GetContext(EMinimapPart.Mid), inParent, right.position);
        }

        public virtual Vector3 GetAttachPoint()
        {
            return right.position;
        }
    }
}
