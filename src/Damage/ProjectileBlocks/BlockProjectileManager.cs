/*
 * Singleton that owns live projectiles and a pool of projectile views for each view URI.
 * Insertions and deletions go first into pending lists. Update destroys the pending removals,
 * moves the pending additions into the active list, then ticks each active projectile with the
 * user train's velocity and queues finished ones for removal on the next Update. This way
 * projectiles can be inserted or marked during a tick without changing the active list mid-loop.
 * ProjectileInit hands out pooled views, Retain returns views to their pool, and DestroyInstance
 * tears everything down.
 */
using UnityEngine;
using System.Collections.Generic;
using Damage.ProjectileBlocks;

public delegate void OnNewProjectileDelegate(BlockProjectile projectile);
namespace Damage.ProjectileBlocks
{
	public class BlockProjectileManager : Singleton<BlockProjectileManager>
	{
        /// <summary>
        /// Gates the log messages in ProjectileInit; with false, a missing context fails with no
        /// message.
        /// </summary>
        private static readonly bool drawDebug = false;

        public BlockProjectileManager()
		{
            // Effects and move blocks reach the collision queries through this property on the
            // singleton instance. The setter lets the physics be replaced.
            BaseCollisionPhysics = new Unity3dCollisionPhysics();
            _projectilePools = new Dictionary<string, ProjectileViewObjectPool>();
        }

        /// <summary>
        /// With true, views go through the pools. With false, every projectile gets a freshly
        /// created view, and Retain destroys returned views.
        /// </summary>
        private static readonly bool useCachePool = true;

        public BaseCollisionPhysics BaseCollisionPhysics
        {
            get;
		    set;
        }

		/// <summary>
		/// Only Update and teardown change the active list. Add and remove requests wait in the two
		/// lists below until the next Update.
		/// </summary>
		public readonly List<BlockProjectile> _activeProjectiles = new List<BlockProjectile>();
        public readonly List<BlockProjectile> _toRemoveProjectiles = new List<BlockProjectile>();
        public readonly List<BlockProjectile> _toAddProjectiles = new List<BlockProjectile>();

        private Dictionary<string, ProjectileViewObjectPool> _projectilePools;
        private OnNewProjectileDelegate _onNewProjectile;

        /// <summary>
        /// Replaces any earlier callback, so there is only one listener.
        /// </summary>
        public void SetOnNewProjectileDelegate(OnNewProjectileDelegate onNewProjectile)
        {
            _onNewProjectile = onNewProjectile;
        }

        public void InsertNewProjectile(BlockProjectile projectile)
        {
            if (_onNewProjectile != null)
            {
                // The listener runs at once, while the projectile is still pending and not yet
                // updated.
                _onNewProjectile.Invoke(projectile);
            }
            _toAddProjectiles.Add(projectile);
        }

        public void MarkForDelete(BlockProjectile projectile)
        {
            // The projectile stays active and keeps updating until the next Update's Cleanup
            // removes and destroys it.
            _toRemoveProjectiles.Add(projectile);
        }

        public void Update(float dTime)
        {
            // Removals run first, so a projectile marked finished in the last tick is destroyed
            // before it could be ticked again.
            Cleanup();
            if (_toAddProjectiles.Count > 0)
            {
                _activeProjectiles.AddRange(_toAddProjectiles);
                _toAddProjectiles.Clear();
            }
            if (_activeProjectiles.Count > 0)
            {
                // The train velocity is passed to every projectile as an offset; it is zero when
                // there is no user train.
                var trainSpeed = Vector3.zero;
                if (Train.userTrain != null)
                {
                    trainSpeed = Train.userTrain.Velocity;
                }
                for (int i = 0; i < _activeProjectiles.Count; i++)
                {
                    var projectile = _activeProjectiles[i];
					projectile.Update(dTime, trainSpeed);
                    if (projectile.DestructionBlock.DestructionComplete)
                    {
                        MarkForDelete(projectile);
                    }
                }
            }
        }

        /// <summary>
        /// Only projectiles whose ParentId equals the turret's Id and that have a move block are
        /// re-aimed, around origin plus the cannon offset.
        /// </summary>
        public void AdjustRotation(Turret turret, Vector3 origin, Quaternion rotation)
        {
            for (int i = 0; i < _activeProjectiles.Count; i++)
            {
                if (_activeProjectiles[i].ParentId == turret.Id && _activeProjectiles[i].MoveBlock != null)
                {
                    _activeProjectiles[i].MoveBlock.AdjustRotation(origin + turret.CannonOffsetPosition, rotation);
                }
            }
        }

		/// <summary>
		/// Takes each marked projectile out of the active list before destroying it, so the list
		/// never holds a destroyed projectile.
		/// </summary>
		private void Cleanup()
        {
            if (_toRemoveProjectiles.Count > 0)
            {
                for (int i = 0; i < _toRemoveProjectiles.Count; i++)
                {
                    _activeProjectiles.Remove(_toRemoveProjectiles[i]);
                    _toRemoveProjectiles[i].Destroy();
                }
                _toRemoveProjectiles.Clear();
            }
        }

        /// <summary>
        /// Destroys every projectile in the given list and then empties the list.
        /// </summary>
        private void Cleanup(List<BlockProjectile> projectiles)
        {
            for (int i = 0; i < projectiles.Count; i++)
            {
                projectiles[i].Destroy();
            }
            projectiles.Clear();
        }

        /// <summary>
        /// The pending removals are processed first because they also leave the active list; a
        /// projectile both marked and active is therefore destroyed once, not twice. Pools are
        /// freed after that and the listener is dropped.
        /// </summary>
        protected override void DestroyInstance()
        {
            Cleanup();
            Cleanup(_toAddProjectiles);
            Cleanup(_activeProjectiles);
            foreach (var pool in _projectilePools)
            {
                pool.Value.Free();
            }
            _projectilePools.Clear();
            _onNewProjectile = null;
        }

		/// <summary>
		/// Resolves the projectile's context from its URI and takes the view URI at index 0. If
		/// that URI's pool yields a view, the view is reparented under the projectile root and
		/// initialised. If the pool is empty, the factory builds a new view and controller. If no
		/// pool exists, an empty one is created and the factory builds the view.
		/// </summary>
		public static void ProjectileInit(BlockProjectile projectile)
		{
		    if (useCachePool)
		    {
		        BlockProjectileView view = null; 
		        BlockProjectileContext verifiedContext = BlockProjectile.Factory.Instance.GetContextFromUri(projectile.ContextUri);
		        if (verifiedContext == null)
		        {
		            if (drawDebug)
		            {
		                Debug.LogWarning("Can't load projectile context for projectile: " + projectile.ContextUri);
		            }
		            // Without a resolved context the projectile gets no view at all.
		            return;
                }
                string uri = verifiedContext.GetViewURI(0);
		        if (Singleton<BlockProjectileManager>.instance._projectilePools.ContainsKey(uri)) 
		        {
		            var projectilePool = Singleton<BlockProjectileManager>.instance._projectilePools[uri];
                    view = projectilePool.GetView();
		            if (view != null)
		            {
		                if (drawDebug)
		                {
		                    Debug.Log("Return retained item for " + uri);
                        }
		                // With false as the second argument, SetParent keeps the view's local
		                // transform values and does not preserve its world pose.
		                view.transform.SetParent(BlockProjectile.ProjectilesRoot, false);
                        view.InitView(projectile, verifiedContext);
		            }
		            else
		            {
		                if (drawDebug)
		                {
		                    Debug.Log("Create required instance of " + uri);
                        }
		                BlockProjectile.Factory.Instance.CreateVCFromModel(projectile);
                    }
		        }
		        else
		        {
		            if (drawDebug)
		            {
		                Debug.Log("Create new pool for " + uri);
                    }
		            // The new pool starts empty; it only fills when Retain hands views back.
		            Singleton<BlockProjectileManager>.instance._projectilePools.Add(uri, new ProjectileViewObjectPool(uri));
                    BlockProjectile.Factory.Instance.CreateVCFromModel(projectile);
		        }
            }
            else
            {
                BlockProjectile.Factory.Instance.CreateVCFromModel(projectile);
            }
		}

        /// <summary>
        /// Files the view under its ViewURI, creating the pool if needed. A pooled view can only be
        /// reused if this URI equals the GetViewURI(0) that ProjectileInit looks up.
        /// </summary>
        public void Retain(BlockProjectileView projectileView)
        {
            if (useCachePool)
            {
                string uri = projectileView.ViewURI;
                if (_projectilePools.ContainsKey(uri))
                {
                    var projectilePool = _projectilePools[uri];
                    projectilePool.Retain(projectileView);
                }
                else
                {
                    _projectilePools.Add(uri, new ProjectileViewObjectPool(uri));
                    _projectilePools[uri].Retain(projectileView);
                }
            }
            else
            {
                Object.Destroy(projectileView.gameObject);
            }
        }
	}
}
