/*
 * Projectile model assembled from a move block, an effect block with its damage block, and a
 * destruction block. The Factory creates the model, instantiates its view prefab under one shared
 * root, and turns the view toward the move direction. ApplyModifiers sets the owner, modifiers and
 * start position. Update advances movement and runs destruction once the projectile is out of
 * range or has finished moving, hitting and damaging. OnDestruct fires the callback once, clears
 * references and destroys the model.
 */
using System;
using Damage;
using UnityEngine;

namespace Damage.ProjectileBlocks
{
	public sealed class BlockProjectile : TypedModel<BlockProjectileContext, BlockProjectile>
	{
		public class Factory : BaseFactory<BlockProjectile, BlockProjectileView, BlockProjectileController, BlockProjectileContext, BlockProjectileHolder, Factory>
		{
			protected override BlockProjectile InternalCreateModel(BlockProjectileContext context)
			{
				return new BlockProjectile().InitWithContextMain(context);
			}

			public override bool CreateViewController(BlockProjectile model, out BlockProjectileView view, out BlockProjectileController controller, bool viewEnabled = true, int index = 0, BlockProjectileContext projectileContext = null)
			{
				// index chooses which of the model's view URIs to instantiate.
				string text = model.ViewUris[index];
				GameObject gameObject = UnityEngine.Object.Instantiate(Preloader.LoadGameObject(text, false));
				if (gameObject == null)
				{
					Debug.LogWarning("Can't instantiate projectile from URI: " + text);
					view = null;
					controller = null;
					return false;
				}
				gameObject.transform.SetParent(BlockProjectile.ProjectilesRoot, false);
				gameObject.transform.gameObject.SetActive(viewEnabled);
				view = gameObject.GetComponent<BlockProjectileView>();
				// An explicitly passed context takes precedence. Otherwise one is loaded from the
				// model's ContextUri.
				BlockProjectileContext blockProjectileContext = projectileContext ?? GetContextFromUri(model.ContextUri);
				view.InitView(model, blockProjectileContext);
				controller = CreateController(model, view, gameObject.transform.gameObject);
				Quaternion identity = Quaternion.identity;
				// The rotation maps the prefab's forward axis onto the current move direction.
				identity.SetFromToRotation(view.transform.forward, model.MoveBlock.Direction);
				view.transform.localRotation = identity;
				return true;
			}
		}

		private ExpReceiver _damagedealerData;

		private static Transform _projectilesRoot;

		public OnDestructProjectile OnDestructProjectile
		{
			get;
			set;
		}

		public void ApplyModifiers(ProjectileInitContext modifierContext)
		{
			ParentId = modifierContext.ParentId;
			EffectBlock.ParentId = modifierContext.ParentId;
			MoveBlock.ApplyModifiers(modifierContext);
			EffectBlock.ApplyModifiers(modifierContext);
			// Movement starts only after both blocks have taken the modifiers, so it begins at the
			// given position.
			MoveBlock.InitMovement(modifierContext.Position, modifierContext.Direction);
		}

		public ExpReceiver DamageDealerData
		{
			get
			{
				return _damagedealerData;
			}
			set
			{
				_damagedealerData = value;
				// Forwarding the dealer to the damage block lets hits credit it.
				EffectBlock.DamageBlock.SetDamageDealer(value);
			}
		}

		public MoveBlock MoveBlock
		{
			get;
			private set;
		}

		public IDamageableBlock DamageBlock
		{
			get
			{
				// Both this and EffectBlock are resolved through MoveBlock's hit block on every
				// read, so they need MoveBlock to be set.
				return MoveBlock.HitBlock.MainEffectBlock.DamageBlock;
			}
		}

		public EffectBlock EffectBlock
		{
			get
			{
				return MoveBlock.HitBlock.MainEffectBlock;
			}
		}

		public string ProjectileSoundURI
		{
			get;
			private set;
		}

		public DestructionBlock DestructionBlock
		{
			get;
			private set;
		}

		protected override BlockProjectile InitWithContext(BlockProjectileContext context)
		{
			ProjectileSoundURI = context.soundsUri;
			MoveBlock = MoveBlockFactory.Create(context);
			DestructionBlock = DestructionBlockFactory.Create(context, OnDestruct);
			return this;
		}

		public static Transform ProjectilesRoot
		{
			get
			{
				// Created lazily on first use and shared by every projectile view.
				return _projectilesRoot ?? (_projectilesRoot = new GameObject("ProjectilesRoot").transform);
			}
		}

		public void Update(float dt, Vector3 trainVelocity)
		{
			MoveBlock.MoveNext(dt, trainVelocity);
			// Movement runs first, so this check sees the flags from the current step.
			if (MoveBlock.ReachedMaxDistance || (MoveBlock.MoveComplete && MoveBlock.HitComplete && DamageBlock.AllowToDestroy))
			{
				DestructionBlock.Proceed(dt);
			}
		}

		private void OnDestruct()
		{
			// The callback is invoked and then cleared, so it runs at most once. The stuck
			// delegate is dropped at the same time.
			OnDestructProjectile onDestructProjectile = OnDestructProjectile;
			if (onDestructProjectile != null)
			{
				onDestructProjectile();
				MoveBlock.OnStuckDelegate = null;
				OnDestructProjectile = null;
			}
			MoveBlock = null;
			Destroy();
		}
	}
}
