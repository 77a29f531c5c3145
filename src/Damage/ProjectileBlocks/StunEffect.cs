using Damage.ProjectileBlocks;
using UnityEngine;

namespace Damage.ProjectileBlocks
{
    /// <summary>
    /// Area effect that, on top of AreaEffect's damage and kill counting, stuns characters for the
    /// effectVariable time and flags transports as stunned.
    /// </summary>
    public class StunEffect : AreaEffect
    {
        private float _stunEffectTime;

        public StunEffect()
        {
        }

        protected override EffectBlock InitWithContext(EffectContext context)
        {
            _stunEffectTime = context.effectVariable;
            return base.InitWithContext(context);
        }

        public override void EffectVisit(Transport transport)
        {
            transport.stunned = true;
        }

        public override void EffectVisit(Character character)
        {
            character.SetStunTime(_stunEffectTime);
            // AreaEffect does not override this visit, so this call reaches EffectBlock's empty
            // default.
            base.EffectVisit(character);
        }
    }
}
