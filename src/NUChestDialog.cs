/*
 * Opens a dialog that shows one Chest through its child NUChestComponent, either as a modal window
 * with a close button or as a non-modal child window brought to the front.
 */
using UnityEngine;

public class NUChestDialog : NUDialog<NUChestDialog>
{
	private NUChestComponent _chestComponent;

	protected override DialogCustomize Customize()
	{
		DialogCustomize result = base.Customize();
		result.caption = "Chest";
		return result;
	}

	public void Show(Chest chest, bool isChildWindow, int colCount = 5, int rowCount = 4)
	{
		Prepare();
		_modal = !isChildWindow;
		CloseButtonShown = !isChildWindow;
		SetDialogLocalizedCaption(chest.Name.Localize(ELCategory.Items));
		_chestComponent.Init(chest, showPriceTags: false, colCount, rowCount);
		if (isChildWindow)
		{
			base.transform.SetAsLastSibling();
		}
		Show(true);
	}

	private void Prepare()
	{
		// Must run before Init. Picks the first NUChestComponent, inactive ones included, and
		// points an ItemDropHandler on that component's object at it, adding one only if it is
		// absent.
		NUChestComponent[] componentsInChildren = GetComponentsInChildren<NUChestComponent>(true);
		if (componentsInChildren.Length > 0)
		{
			_chestComponent = componentsInChildren[0];
		}
		ItemDropHandler itemDropHandler = _chestComponent.gameObject.GetComponent<ItemDropHandler>();
		if (itemDropHandler == null)
		{
			itemDropHandler = _chestComponent.gameObject.AddComponent<ItemDropHandler>();
		}
		itemDropHandler.handler = _chestComponent;
	}

	public override void OnCloseAction()
	{
		base.OnCloseAction();
	}
}
