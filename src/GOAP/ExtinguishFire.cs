/*
 * Has a character put out a fire: each step calls Character.Extinguish and ends once that returns
 * leftover time. UpdatePath aims the green path at the fire, and the debug text reports the fire's
 * HP.
 */
using UnityEngine;

namespace GOAP
{
    public class ExtinguishFire : BaseAction<ExtinguishFire>
    {
        private Fire _fire;

        public static ExtinguishFire Instantiate(Character character, Fire fire,
            OnActionCompleteDelegate onComplete = null)
        {
            ExtinguishFire action = SmartObject<ExtinguishFire>.Allocate();
            action.Init(character, onComplete);
            action._fire = fire;
            return action;
        }

        protected override float Process(float dt)
        {
            return _character.Extinguish(_fire, dt);
        }

        public override string DebugContextInformation()
        {
            return base.DebugContextInformation() + string.Format("Fire_HP({0:F2})", _fire.Hp);
        }

        public override bool UpdatePath()
        {
            _character.Target = _fire.Position;
            _character.PathColor = Color.green;
            return true;
        }
    }
}
