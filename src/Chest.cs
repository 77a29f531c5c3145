/*
 * Models a placeable chest with hit points that holds item ids and accepts only certain item
 * types. It takes damage from projectiles and fire, and removes itself from the item manager when
 * its HP reaches zero. The factory builds it from a context plus save data, then places it in a
 * grid cell and creates its view and controller. A new chest starts unplaced, with grid id -1 and
 * cell (-1, -1); a column of -1 makes CreateVCFromModel choose the middle empty cargo cell.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Chest : GridableContainer<ChestContext, Chest>, IDamageable, IFlammable, IPositionProvider
{
	public class Factory : BaseFactory<Chest, ChestView, ChestController, ChestContext, ChestHolder, Chest.Factory>
	{
		public Factory()
		{
		}

		protected override Chest InternalCreateModel (ChestContext context)
		{
			// Only the overload that takes save data creates chests.
			throw new NotImplementedException("CreateModel(ChestContext context) is deprecated. Use CreateModel(ChestContext context, int ID)");
		}

		protected override Chest InternalCreateModel(ChestContext context, ItemSaveData savedata)
		{
			var model = new Chest();
			model.InitWithContextMain(context);
			model.ApplyModifiers (savedata);
			return model;
		}

		public override bool CreateVCFromModel(Chest model, int index = 0, ChestContext context = null)
		{
			return CreateVCFromModel(model, null, index, context); ;
		}

		public bool CreateVCFromModel(Chest model, Transform parentTransform, int index = 0, ChestContext context = null)
		{
			if (model.HasView)
			{
				return false;
			}

			Grid grid = ItemManager.GridById(model.GridId);
			// Uses the saved cell when a column is set, and otherwise the middle empty cargo cell
			// of the chest's grid.
			Cell cell = model.CellPosition.col == -1 ? grid.GetMidEmtpyCell(ECellType.Cargo) : grid[model.CellPosition.col, model.CellPosition.row];

			if (cell == null)
			{
				Debug.LogError("Item " + model.Id + ": Could not create view - no empty cell found");
				return false;
			}
			model.CellPosition = new CellPositionContext(cell);
			model.InitTransform(cell.Position, cell.Direction);

			ChestView view;
			ChestController controller;
			// The cell is occupied and HasView set only when creation succeeds, yet true is
			// returned whenever a cell was found.
			if (CreateViewController(model, out view, out controller))
			{
				cell.Occupy(model);
				model.HasView = true;
				if (parentTransform != null)
				{
					view.transform.parent.parent = parentTransform;
				}
			}

			return true;
		}
	}

	private float _hp;

	public Chest()
	{
		_holderType = EItemHolderType.PlayerChest;
		CellPosition = new CellPositionContext(-1, -1);
		GridId = -1;
	}

	public float BaseHp
	{
		get;
		private set;
	}

	public virtual float Hp
	{
		get
		{
			return _hp;
		}
		set
		{
            // A dead chest ignores every later HP change.
            if (_isDead)
            {
                return;
            }

            if (MathHelper.AreFloatsNotEqual(_hp, value))
            {
                // Negative values become 0, because Mathf.Clamp raises anything below the minimum
                // of 0.
                _hp = Mathf.Clamp(value, 0.0f, value);

                if (OnHpChanged != null)
					OnHpChanged(_hp, false);

				// At zero, the chest clears the player's reference to it, leaves the item manager
				// and is marked dead, so this runs only once.
				if (MathHelper.IsFloatNull(_hp))
				{
					DestroyInAction ();
					Game.itemManager.Remove (this);
                    _isDead = true;
				}
			}
		}
	}

	private bool _isDead;

	public override EItemType Type
	{
		get
		{
			return EItemType.Chest;
		}
	}

	public override bool IsStackable 
	{
		get { return false; }
	}

	protected override Chest InitWithContext(ChestContext context)
	{	
		InitItem (context);
		GridId = -1;
		Items = new List<int>(context.Items);
		// BaseHp is set before Hp. With a context hp of 0, the setter sees no change from the
		// initial 0, so the chest is not destroyed at creation.
		Hp = BaseHp = context.hp;
		MaxItems = context.maxItems;
		return this;
	}

	private EItemHolderType _holderType;

	public override EItemHolderType HolderType 
	{
		get 
		{
			return _holderType;
		}
	}

	public void SetHolderType(EItemHolderType holderType)
	{
		_holderType = holderType;
	}

	public override bool Accepts(IItemable item)
	{
		// Rejects an item whose id is already held, and any type other than quest items, melee,
		// ranged and throwable weapons, and potions.
		bool alreadyHasItem = Items.Contains(item.Id);
		bool acceptItem = item.Type == EItemType.QuestItem || item.Type == EItemType.MeleeWeapon || item.Type == EItemType.RangeWeapon || item.Type == EItemType.ThrowableItem || item.Type == EItemType.Potion;
		return !alreadyHasItem && acceptItem;
	}

	public override bool AllowsRemoval(IItemable item = null)
	{
		return true;
	}

	public override void DestroyViewController()
	{
		// Teardown is skipped when there is no view, so a second call does nothing.
		if (HasView)
		{
			base.DestroyViewController();
			HasView = false;
		}
	}

	private void DestroyInAction()
	{
		if(Game.player.chestItemId == Id)
			Game.player.chestItemId = -1;
	}

    private void ApplyDamage(float damage)
    {
        Hp -= damage;
    }

    public void AcceptFireDamage(float damage)
    {
        ApplyDamage(damage);
    }

    public void AcceptDamage(float damage, bool isCritical, Vector3 contactPoint = default(Vector3), ExpReceiver expReceiver = null)
    {
        if (isCritical)
		{
            // Critical hits double the damage: 10 becomes 20.
            ApplyDamage(damage * 2.0f);

		}
		else
		{
            ApplyDamage(damage);
		}
    }

	public override List<int> AddContainer(Chest anotherContainer, int quantity)
	{
		//Перемещение предметов из другого контейнера
		List<int> changedItemIds = anotherContainer.Items.GetRange (0,
		                                                            quantity);
		Items.AddRange (changedItemIds);
		//Необходимо обновить NewParentId для item'а
		for (var i = 0; i < changedItemIds.Count; ++i) 
		{
			var item = Game.itemManager.ItemById(changedItemIds[i]);
			// Each moved item gets this chest's id as its parent.
			item.SetParentId(Id);
		}
		//удаление предметов из другого контейнера
		anotherContainer.Items.RemoveRange (0, quantity);
		// Both containers refresh after the move.
		anotherContainer.UpdateContainer ();
		UpdateContainer ();
		return changedItemIds;
	}

	public void CheckPenetration(IPenetrableVisitor projectile)
	{
		projectile.Visit(this);
	}

	public void AcceptProjectile(IDamageableVisitor projectile)
	{
		projectile.Visit(this);
	}

	public void AcceptEffect(IEffectVisitor effect)
	{
		effect.EffectVisit(this);
	}

	//можно считать просто пустая реализация интерфейса
	public void Evade(){}

	public object Parent
	{
		get
		{
			return this;
		}
	}
}
