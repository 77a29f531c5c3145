/*
 * Shows a market Chest in a dialog through a child NUChestComponent, with price tags on and the
 * default 5 by 4 grid.
 */
using UnityEngine;

public class NUItemMarketDialog : NUDialog<NUItemMarketDialog>
{
	private NUChestComponent _chestComponent;

	private Chest _chest;

	protected override DialogCustomize Customize()
	{
		NUChestComponent[] componentsInChildren = GetComponentsInChildren<NUChestComponent>(true);
		if (componentsInChildren != null && componentsInChildren.Length > 0)
		{
			_chestComponent = componentsInChildren[0];
		}
		// The drop handler goes on the dialog's own object, not on the component's.
		this.transform.gameObject.AddComponent<ItemDropHandler>().handler = _chestComponent;
		DialogCustomize result = base.Customize();
		result.caption = "Market";
		return result;
	}

	public void Show(Chest chest)
	{
		_chest = chest;
		_chestComponent.Init(_chest, showPriceTags: true);
		Show(true);
	}

	public NUChestComponent GetChest()
	{
		return _chestComponent;
	}
}
