/*
 * Defines a non-stackable grid item that ignores projectiles, penetration and effects, along with
 * its factory. The factory builds the model from a context plus save data. CreateVCFromModel then
 * places the model in a grid cell and creates its view and controller. The model's CellPosition
 * decides the cell: a column of -1 picks the middle empty cargo cell, and any other value uses the
 * saved column and row.
 */
using UnityEngine;
using System;

public class BigItem : GridItem<BigItemContext, BigItem>
{
	public class Factory : BaseFactory<BigItem, BigItemView, BigItemController, BigItemContext, BigItemContextHolder, BigItem.Factory>
	{
		public Factory ()
		{

		}

		protected override BigItem InternalCreateModel(BigItemContext context)
		{
			// Only the overload that takes save data builds models; this one throws.
			throw new NotImplementedException("CreateModel(BigItemContext context) is deprecated. Use CreateModel(BigItemContext context, int ID)");
		}

		protected override BigItem InternalCreateModel(BigItemContext context, ItemSaveData saveData)
		{
			var item = new BigItem();
			item.InitWithContextMain (context);
			item.ApplyModifiers (saveData);
			return item;
		}

		/// <summary>
		/// Создает view and controller для Big Item в указанном месте
		/// </summary>
		/// <returns><c>true</c>, если item создано, <c>false</c> в другом случае.</returns>
		/// <param name="model">Назначенная за них модель</param>
		/// <param name="parentTransform">Родительский трансформ</param>
		/// <param name="index">Индекс для представления</param>
		public bool CreateVCFromModel(BigItem model, Transform parentTransform, int index = 0, BigItemContext context = null)
		{
			// A model that already has a view is left alone, and false is returned.
			if (model.HasView)
			{
				return false;
			}

			Grid grid = ItemManager.GridById(model.GridId);
			Cell cell = model.CellPosition.col == -1 ? grid.GetMidEmtpyCell(ECellType.Cargo) : grid[model.CellPosition.col, model.CellPosition.row];

			if (cell == null)
			{
				Debug.LogError("Item " + model.Id + ": Could not create view - no empty cell found");
				return false;
			}
			// Storing the chosen cell replaces a -1 column with a real position, and the transform
			// is then set from that cell.
			model.CellPosition = new CellPositionContext(cell);
			model.InitTransform(cell.Position, cell.Direction);

			BigItemView view;
			BigItemController controller;
			if (CreateViewController(model, out view, out controller))
			{
				// The cell is occupied and HasView set only when the view and controller were
				// created. When parentTransform is given, the parent of the view's transform
				// parent is moved under it.
				cell.Occupy(model);
				model.HasView = true;
				if (parentTransform != null)
				{
					view.transform.parent.parent = parentTransform;
				}
			}

			return true;
		}

		public override bool CreateVCFromModel(BigItem model, int index = 0, BigItemContext context = null)
		{
			return CreateVCFromModel(model, null, index, context);
		}
	}

	protected override BigItem InitWithContext(BigItemContext context)
	{
		InitItem (context);
		InitGridItem (context);
		return this;
	}

    public void ApplyModifiers(GridItemSaveData saveData)
    {
        ApplyGridModifiers(saveData);
    }

	public override EItemType Type
	{
		get
		{
			return EItemType.BigItem;
		}
	}

	public override object Parent
	{
		get
		{
			// The item is its own parent.
			return this;
		}
	}

	public override void CheckPenetration(IPenetrableVisitor projectile)
	{
	}

	public override void AcceptProjectile(IDamageableVisitor projectile)
	{
	}

	public override void AcceptEffect (IEffectVisitor effect)
	{
	}

	public override bool IsStackable 
	{
		get { return false; }
	}
}
