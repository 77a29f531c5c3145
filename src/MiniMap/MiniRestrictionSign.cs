/*
 * A speed-restriction sign. When it reaches restrictionFreezePoint on the main line, it pauses for
 * as many metres as the restricted segment is long, then scrolls on.
 */
using UnityEngine;

namespace MiniMap
{
    public class MiniRestrictionSign : MiniSign
    {
        private float _lengh;

        public MiniRestrictionSign(MinimapPartContext inContext, Transform inParent, Vector3 inPosition, float inLengh)
            : base(inContext, inParent, inPosition)
        {
            _lengh = inLengh;
        }

        public override bool Update()
        {
            if (_minimap.restrictionFreezePoint.position.x >= body.position.x)
            {
                // Only signs at the clip panel's height pause; signs placed on the branch track at
                // a different height keep scrolling.
                if (Mathf.Abs(body.position.y - _minimap.clipPanel.position.y) < 0.01f)
                {
                    if (_lengh > 0)
                    {
                        Vector3 p = body.position;
                        float speedM = Train.userTrain.Speed * Time.deltaTime;

                        // This adds exactly the shift that PartPath.Update subtracts next, so the
                        // sign's net x stays put while _lengh counts down metres travelled.
                        p.x += speedM * _minimap.MovementScale;
                        _lengh -= speedM;
                        body.position = p;
                    }
                }
            }
            return base.Update();
        }
    }
}
