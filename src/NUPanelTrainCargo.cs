/*
 * Lists the cargo in the train as pooled item rows, one per item id, each with an icon, a count
 * and a tooltip, or shows an empty-cargo panel. UpdateInfo runs on each UI-manager event update
 * and when Toggle opens the panel. It frees and hides every pooled row, then takes one row per
 * cargo entry from GetUIItem, which reuses a free row or instantiates the template.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NUPanelTrainCargo : NUBaseObject, IEventUpdateable
{
    public GameObject template;
	public GameObject noItemsPanel;
	
	/// <summary>
	/// A row's isEnabled flag means it is free for reuse; rows in use have it set to false.
	/// </summary>
	private readonly List<GoodsUIItem> _items = new List<GoodsUIItem>();

	public static NUPanelTrainCargo Create()
	{
		GameObject panelGo = Instantiate(BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.PrefTrainCargo);
		panelGo.transform.SetParent(UIManager.instance.NURoot, false);
		return panelGo.GetComponent<NUPanelTrainCargo>();
	}

	[UsedImplicitly]
	private void Awake()
	{
		UIManager.instance.SubscribeForUpdate(this);
	}

	public void UpdateInfo()
	{
		for (int v = 0; v < _items.Count; v++)
		{
			_items[v].isEnabled = true;
			_items[v].gameObject.SetActive(false);
		}

		Dictionary<int, List<int>> items = Game.itemManager.CargoInTrain();

	    // An empty cargo dictionary shows the empty-cargo panel and leaves every row hidden.
	    if (items.Keys.Count > 0)
        {
            noItemsPanel.gameObject.SetActive(false);
        	foreach (KeyValuePair<int, List<int>> kvp in items)
            {
                GoodsUIItem ui = GetUIItem();
	            ItemContext itemContext = ItemDataBase.GetItemContext(kvp.Key);
	            if (itemContext != null)
	            {
					ui.icon.sprite = itemContext.icon;
					// The count is the length of the entry's list; a list of three ids gives "x
					// 3".
					ui.count.text = "x " + kvp.Value.Count;
					ui.tooltip.text = itemContext.name.Localize(ELCategory.Items);
					ui.tooltip.isLocalized = true;
	            }
            }
        }
	    else
	    {
			noItemsPanel.gameObject.SetActive(true);
	    }
	}

	private GoodsUIItem GetUIItem()
	{
		GoodsUIItem go = null;
		bool found = false;
		for (int i = 0; i < _items.Count; i++)
		{
			if (_items[i].isEnabled)
			{
				found = true;
				_items[i].gameObject.SetActive(true);
				_items[i].isEnabled = false;
				go = _items[i];
				break;
			}
		}
		if (!found)
		{
			go = Instantiate(template).GetComponent<GoodsUIItem>();
			// Parented keeping its world position, then its scale is reset to one.
			go.gameObject.transform.SetParent(transform, true);
			go.gameObject.transform.localScale = Vector3.one;
			go.isEnabled = false;
			go.gameObject.SetActive(true);
			_items.Add(go);
		}
		return go;
	}

    public void Toggle()
	{
        if (!gameObject.activeSelf)
		{
		    // Refreshed before it becomes visible, so old rows are not shown.
		    UpdateInfo();
		}
		gameObject.SetActive(!gameObject.activeSelf);
	}

	public void OnEventUpdate()
	{
		UpdateInfo();
	}

	[UsedImplicitly]
	private void OnDestroy()
	{
		if (UIManager.IsAlive) { UIManager.instance.UnSubscribeForUpdate(this); }
	}

	public override void Show(bool showState = true)
	{
		if (gameObject.activeSelf != showState)
		{
			gameObject.SetActive(showState);
		}
	}
}
