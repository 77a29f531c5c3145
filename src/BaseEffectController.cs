/*
 * Ties effect blocks to their views and effect contexts through the shared controller base.
 */
using Damage.ProjectileBlocks;

public class BaseEffectController : BaseController<EffectBlock, BaseEffectView, EffectContext>
{
}
