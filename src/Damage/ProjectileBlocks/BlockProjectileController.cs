/*
 * Controller that ties BlockProjectile models to BlockProjectileView views and
 * BlockProjectileContext configs, with no behaviour of its own.
 */
using Damage.ProjectileBlocks;
using UnityEngine;

namespace Damage.ProjectileBlocks
{
	public class BlockProjectileController : BaseController<BlockProjectile, BlockProjectileView, BlockProjectileContext>
	{
		public BlockProjectileController()
		{
		}
	}
}
