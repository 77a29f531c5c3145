/*
 * Damages the given targets, then attaches a PoisonAntiBooster to each character among them; the
 * booster's value comes from the context's effectVariable.
 */
using Damage.ProjectileBlocks;
using UnityEngine;

namespace Damage.ProjectileBlocks
{
    public class LocalPoisonEffect : LocalEffect
    {
        /// <summary>
        /// A single booster instance is shared by every character this effect visits.
        /// </summary>
        private readonly PoisonAntiBooster _booster;

        public LocalPoisonEffect()
        {
            _booster = new PoisonAntiBooster(1f);
        }

        protected override EffectBlock InitWithContext(EffectContext context)
        {
            // The booster value is set before base initialisation runs.
            _booster.UpdateBooster(context.effectVariable, 1f);
            return base.InitWithContext(context);
        }

        protected override void ApplyEffect()
        {
            if (Damageables != null)
            {
                // Damage lands before the booster is attached, which is the reverse of
                // LocalFireEffect's order.
                DamageBlock.ApplyDamage(Position, Damageables);
                for (int i = 0; i < Damageables.Length; i++)
                {
                    Damageables[i].AcceptEffect(this);
                }
            }
        }

        public override void EffectVisit(Character character)
        {
            character.AddBooster(_booster);
            base.EffectVisit(character);
        }
    }
}
