/*
 * Represents a physical cargo item of one goods type that sits in a grid cell, can be hit by
 * projectiles and effects, and can explode when destroyed. The nested Factory builds a model from
 * a context plus save data, which restores the bought price and grid placement. The view is
 * created in a separate step and placed in the saved cell or, if no cell was saved, in a middle
 * empty cargo cell.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

using Damage.ProjectileBlocks;

public class EconomyItem : GridItem<EconomyItemContext, EconomyItem>
{
  #region Constructor
  public EconomyItem()
  {
    // -1 marks no cell, grid or parent yet; CreateVCFromModel treats column -1 as a request for a
    // free cargo cell.
    CellPosition = new CellPositionContext(-1, -1);
    GridId = ParentId = -1;
  }
  #endregion

  #region Data
  public EEconomyGoodsType goodsType;
  public float boughtPrice;
  #endregion //Data

  #region Properties
  public override EItemType Type { get { return EItemType.EconomyItem; } }
  #endregion Properties

  #region Methods

  protected override EconomyItem InitWithContext(EconomyItemContext context)
  {
    InitItem(context);
    InitGridItem(context);
    goodsType = context.goodsType;
    return this;
  }

  public void ApplyModifiers(EconomyItemSaveData saveData)
  {
    boughtPrice = saveData.boughtPrice;
    ApplyGridModifiers(saveData);
  }

  public override void DestroyViewController()
  {
    if (!HasView) return;
    base.DestroyViewController();
    HasView = false;
  }
#endregion

#region Acceptors
  protected override void DestroyInAction()
  {
    if (IsExplodable)
    {
      // Area effect with radius 1.5 at the item's position. It always spawns and damages every
      // target mask with the item's explosion damage.
      EffectContext context = new EffectContext
      {
        viewUri = new string[] { "Database/System/Projectiles/Effects/View/DummyEffectView" },
        effectType = Damage.ProjectileBlocks.EEffectType.AreaEffect,
        effectRadius = 1.5f,
        effectSpawnChance = 1.0f,
        damageBlockContext = { damage = _explosionDamage, attackMask = ProjectileMaskProvider.DamageAllMask }
      };
      var effectBlock = EffectBlock.Factory.Instance.CreateModel(context);
      effectBlock.PrepareEffect(Position, null);
      EffectsManager.instance.InsertEffect(effectBlock, context);
    }
  }
  public override void CheckPenetration(IPenetrableVisitor projectile)
  {
    // Passes itself back to the visitor so the projectile's handling for this item type runs.
    projectile.Visit(this);
  }
  public override void AcceptProjectile(IDamageableVisitor projectile)
  {
    projectile.Visit(this);
  }
  public override void AcceptEffect(IEffectVisitor effect)
  {
    effect.EffectVisit(this);
  }
  #endregion

  #region Properties
  public override object Parent { get { return this; }}
  public override EDiscountMask DiscountMask { get { return EDiscountMask.None; } }
  public override bool IsStackable { get { return false; } }
  #endregion

#region Factory
  public class Factory : BaseFactory<EconomyItem, EconomyItemView, EconomyItemController, EconomyItemContext, EconomyItemHolder, EconomyItem.Factory>
  {
    #region Methods

    protected override EconomyItem InternalCreateModel(EconomyItemContext context)
    {
      // Only the overload that takes save data builds items.
      throw new NotImplementedException("CreateModel(EconomyItemContext context) is deprecated. Use CreateModel(EconomyItemContext context, int ID)");
    }

    protected override EconomyItem InternalCreateModel(EconomyItemContext context, ItemSaveData savedata)
    {
      EconomyItem item = new EconomyItem();
      item.InitWithContextMain(context);
      item.ApplyModifiers(savedata);
      return item;
    }

    public bool CreateVCFromModel(EconomyItem model, Transform parentTransform, int index = 0, EconomyItemContext context = null)
    {
      // A model gets at most one view; any later call returns false.
      if (model.HasView)
        return false;

      Grid grid = ItemManager.GridById(model.GridId);

      Cell cell = model.CellPosition.col == -1 ? grid.GetMidEmtpyCell(ECellType.Cargo) : grid[model.CellPosition.col, model.CellPosition.row];
      if (cell == null)
      {
        Debug.LogError("Item " + model.Id + ": Could not create view - no empty cell found");
        return false;
      }

      // Stores the chosen cell so later calls reuse it instead of searching again.
      model.CellPosition = new CellPositionContext(cell);
      model.InitTransform(cell.Position, cell.Direction);

      EconomyItemView view;
      EconomyItemController controller;
      if (CreateViewController(model, out view, out controller))
      {
        // The cell is marked occupied only when both the view and the controller were created.
        cell.Occupy(model);
        model.HasView = true;

        if (parentTransform != null)
          view.transform.parent.parent = parentTransform;
      }
      return true;
    }

    public override bool CreateVCFromModel(EconomyItem model, int index = 0, EconomyItemContext context = null)
    {
      return CreateVCFromModel(model, null, index, context);
    }
    #endregion
  }
#endregion //Factory
}
