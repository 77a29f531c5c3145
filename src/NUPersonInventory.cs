/*
 * Shows an item container in a grid held by a child NUChestComponent, with optional type filter
 * toggles. LoadChestComponent takes the first chest found and makes sure it has an ItemDropHandler
 * whose handler is that chest. SetContainer resets the toggles, shows or hides them, sets the
 * chest's filters and then calls Init. While it runs, _initializing is raised so that toggle
 * callbacks fired by those changes are ignored by OnChangeFilters.
 */
using UnityEngine;
using UnityEngine.UI;

public class NUPersonInventory : NUBaseComponent
{
	public Transform inventoryHolder;
    public Text containerName;

	public Toggle rangedWeaponsToggle;
	public Toggle meleeWeaponsToggle;
	public Toggle throwablesToggle;
	public Toggle potionsToggle;
    public Toggle questItemsToggle;

    private NUChestComponent _inventory;
    private bool _showPriceTag;
    private bool _showFilters;
    private bool _initializing = false;
    private int _rows;
    private int _cols;
    private IContainerItem _container;

    public void Awake()
    {
        LoadChestComponent();
    }

    /// <summary>
    /// Inactive children are searched too; if no chest is found, _inventory keeps its earlier
    /// value.
    /// </summary>
    void LoadChestComponent()
    {
        var invs = transform.GetComponentsInChildren<NUChestComponent>(true);
        if (invs != null && invs.Length > 0)
        {
            _inventory = invs[0];
            var dropHandler = _inventory.gameObject.GetComponent<ItemDropHandler>();
            if (dropHandler == null)
            {
                dropHandler = _inventory.gameObject.AddComponent<ItemDropHandler>();
            }
            dropHandler.handler = _inventory;
        }
    }

    /// <summary>
    /// rows and cols default to a 3 by 7 grid.
    /// </summary>
    public void SetContainer(IContainerItem container, bool showPriceTags, bool showFilters = false, int rows = 3, int cols = 7)
    {
        _initializing = true;

        _container = container;
        _rows = rows;
        _cols = cols;

        containerName.text = _container.Name.Localize(ELCategory.Items);

        _showPriceTag = showPriceTags;
        _showFilters = showFilters;

        // Every toggle is switched on before filtering, so a newly shown container starts with
        // every type visible.
        rangedWeaponsToggle.isOn = true;
        meleeWeaponsToggle.isOn = true;
        throwablesToggle.isOn = true;
        potionsToggle.isOn = true;
        questItemsToggle.isOn = true;

        rangedWeaponsToggle.gameObject.SetActive(_showFilters);
        meleeWeaponsToggle.gameObject.SetActive(_showFilters);
        throwablesToggle.gameObject.SetActive(_showFilters);
        potionsToggle.gameObject.SetActive(_showFilters);

        // The chest is looked up again here, so this works even if it runs before Awake.
        LoadChestComponent();
        if (_showFilters)
        {
            // SetFilters takes potions before throwables, unlike the order in which the toggles
            // are declared.
            _inventory.SetFilters(rangedWeaponsToggle.isOn, meleeWeaponsToggle.isOn,
                potionsToggle.isOn, throwablesToggle.isOn, questItemsToggle.isOn);
        }
        else
        {
            _inventory.SetFilters(true, true, true, true, true);
        }
        // Init takes columns before rows; with the defaults it gets 7, then 3.
        _inventory.Init(_container, _showPriceTag, _cols, _rows);

        _initializing = false;

    }

	/// <summary>
	/// Meant for the toggles' change events; it reapplies the filters and rebuilds the chest's
	/// grid.
	/// </summary>
	public void OnChangeFilters()
	{
		if (_initializing)
			return;

		_inventory.SetFilters (
			rangedWeaponsToggle.isOn, 
			meleeWeaponsToggle.isOn,
			potionsToggle.isOn, 
			throwablesToggle.isOn,
			questItemsToggle.isOn);
		_inventory.Rebuild ();

	}
}
