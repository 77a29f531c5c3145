/*
 * Runs a trade screen between the player's party and a dealer. Customize looks up the chest,
 * equipment, info and stat panels once and attaches drop handlers to both chests. The two Show
 * overloads then switch between a player-chest view and a view of one party member's equipment,
 * stats and attributes, rebuild the portrait row and open the dialog. Clicking a crew portrait
 * reopens the dialog in the equipment view for that person, and the item info panel is the info
 * listener while the dialog is open.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;

public class NUTradeDialog : NUDialog<NUTradeDialog>
{
    public Transform customersIconHolder;     // Members of PartyChest
    public NUBaseComponent personPortraitComponent;
    
    public Transform dealerIconHolder;        // Icon of trade partner
    public Transform dealerChestHolder;       // Chest of trade partner

    public Transform equipmetHodler;
    public Transform playerChestHolder;       // Player's Chest

    public Transform itemInfoHolder;

    public Text tradeCaption;
    public Button tradeButton;
    public Sprite defaultChestIcon;

    NUChestComponent _dealerChestComponent;
    NUChestComponent _playerChestComponent;
    NUPersonEquipped _personEquipment;
    NUItemInfoComponent _itemInfo;
    ItemDropHandler _dealerDropHandler;
    ItemDropHandler _playerDropHandler;
    NUPersonStats _personStats;
    NUPersonAttributes _personAttributes;

    Person _dealer;

    List<GameObject> _customers;
    GameObject _dealerPortrait;

    protected override DialogCustomize Customize()
    {

        _customers = new List<GameObject>();
        // Each panel reference is the first matching component under its holder, including
        // components on inactive objects.
        NUChestComponent[] dealerChestComponents = dealerChestHolder.GetComponentsInChildren<NUChestComponent>(true);
        if (dealerChestComponents != null && dealerChestComponents.Length > 0) _dealerChestComponent = dealerChestComponents[0];
        
        // Items dropped onto the dealer chest are routed to its chest component through this
        // handler; the player chest gets the same treatment below.
        _dealerDropHandler = _dealerChestComponent.gameObject.AddComponent<ItemDropHandler>();
        _dealerDropHandler.handler = _dealerChestComponent;

        NUChestComponent[] playerChestComponents = playerChestHolder.GetComponentsInChildren<NUChestComponent>(true);
        if (playerChestComponents != null && playerChestComponents.Length > 0) _playerChestComponent = playerChestComponents[0];
        
        _playerDropHandler = _playerChestComponent.gameObject.AddComponent<ItemDropHandler>();
        _playerDropHandler.handler = _playerChestComponent;

        NUPersonEquipped[] personEquippeds = equipmetHodler.GetComponentsInChildren<NUPersonEquipped>(true);
        if (personEquippeds != null && personEquippeds.Length > 0) _personEquipment = personEquippeds[0];
        
        var infoComponents = itemInfoHolder.GetComponentsInChildren<NUItemInfoComponent>(true);
        if (infoComponents.Length > 0) _itemInfo = infoComponents[0];

        NUPersonAttributes[] attrComponents = transform.GetComponentsInChildren<NUPersonAttributes>(true);
        if (attrComponents != null && attrComponents.Length > 0) _personAttributes = attrComponents[0];
        
        NUPersonStats[] statsComponents = transform.GetComponentsInChildren<NUPersonStats>(true);
        if (statsComponents != null && statsComponents.Length > 0) _personStats = statsComponents[0];

        var result = base.Customize();
        return result;
    }

    public void Show(IContainerItem chest, Person dealer)
    {
        

        _dealer = dealer;

        _playerChestComponent.Init(chest);
        equipmetHodler.gameObject.SetActive(false);
        playerChestHolder.gameObject.SetActive(true);
        // The dealer's inventory is loaded only when the dealer has a store; otherwise the dealer
        // chest keeps whatever it showed before.
        if (dealer.character.Store != null)
            _dealerChestComponent.Init(dealer.character.Inventory);
        UpdateCharacterPanels();
        NUInfoProvider.Listener = _itemInfo; 
        Show();
    }

    public void Show(Person customer, Person dealer)
    {
         
        _dealer = dealer;

        playerChestHolder.gameObject.SetActive(false);
        equipmetHodler.gameObject.SetActive(true);

        _personEquipment.SetCharacter(customer.character, true);
        _personStats.SetCharacter(customer.character);
        _personAttributes.SetCharacter(customer.character);

        // Here the dealer chest is reloaded from the dealer's inventory without the store check
        // used by the other overload.
        if (_dealer != null)
            _dealerChestComponent.Init(dealer.character.Inventory);

        NUInfoProvider.Listener = _itemInfo;
        UpdateCharacterPanels();
        Show();
    }

    private void UpdateCharacterPanels()
    {      
        // Portraits from the previous call are destroyed before new ones are built, so each Show
        // leaves a single set on screen.
        for (int i = 0; i < _customers.Count; i++) // Destroy all 
        {
            Destroy(_customers[i]);
        }
        Destroy(_dealerPortrait);

        var customers = new List<Person>();         // Fetch new persons
        foreach (var personId in Game.personPool.data.controlled)
        {
            var person = Game.personPool.PersonById(personId);
            // A controlled person qualifies when they have a character that is either not tied to
            // a carriage or owned by the player; only the crew members among them get a portrait
            // below.
            if (person.character != null)
                if (!person.character.IsConnectedToCarriage || person.character.IsOwnedByPlayer)
                    customers.Add(person);
        }

        // The first portrait shows the default chest icon and gets no drop or click handler.
        NUBaseComponent defaultIcon = Instantiate(personPortraitComponent);
        defaultIcon.gameObject.transform.SetParent(customersIconHolder, true);
        defaultIcon.gameObject.transform.localScale = Vector3.one;
        NUPersonPortrait personPortrait = defaultIcon.GetComponent<NUPersonPortrait>();
        _customers.Add(defaultIcon.gameObject);
        if (personPortrait != null)
        {
            personPortrait.SetIcon(defaultChestIcon);
        }

        // Create new portraits for returned persons
        for (int i = 0; i < customers.Count; i++)
        {
            var person = customers[i];
            if (person != null && person.character != null && person.character.IsCrewMember)
            {
                NUBaseComponent newObj = Instantiate(personPortraitComponent);
                newObj.gameObject.transform.SetParent(customersIconHolder, true);
                newObj.gameObject.transform.localScale = Vector3.one;

                NUPersonPortrait portrait = newObj.GetComponent<NUPersonPortrait>();
                _customers.Add(newObj.gameObject);
                if (portrait != null)
                {
                    portrait.SetPerson(person);
                }
                // An item dropped on a crew portrait goes to the hero's chest, and clicking the
                // portrait switches to that person's equipment view. person is declared inside the
                // loop, so each closure keeps its own person.
                InitTradePortrait(newObj.gameObject, Game.player.HeroChest, () =>
                {
                    Show(person, _dealer);
                });
            }
        }

        // The dealer portrait gets no drop or click handler.
        if (_dealer != null)
        {
            NUPersonPortrait portrait;
            var _dealerNU = Instantiate(personPortraitComponent);
			_dealerPortrait = _dealerNU.gameObject;
            _dealerPortrait.gameObject.transform.SetParent(dealerIconHolder, true);
            _dealerPortrait.gameObject.transform.localScale = Vector3.one;
            portrait = _dealerPortrait.GetComponent<NUPersonPortrait>();
            portrait.SetPerson(_dealer);
        }
    }

    void InitTradePortrait(GameObject holder, IContainerItem chest, UnityAction onDrop)
    {
        // Does nothing when the portrait has no PersonIcon child. Otherwise the icon gets a drop
        // handler bound to the chest and a Button that calls onDrop when clicked.
        Transform personIcon = holder.transform.FindChild("PersonIcon");
        if (personIcon != null)
        {
            NUPortraitItemDropHandler portraitItemDropHandler = personIcon.gameObject.AddComponent<NUPortraitItemDropHandler>();
            portraitItemDropHandler.Init(chest);
            personIcon.gameObject.AddComponent<ItemDropHandler>().handler = portraitItemDropHandler;

             Button button = personIcon.gameObject.AddComponent<Button>();
             button.onClick.RemoveAllListeners();
             button.onClick.AddListener(onDrop);
        }
    }

    public override void OnCloseAction()
    {
        // Detaches the item info panel so it is no longer the NUInfoProvider listener once the
        // dialog closes.
        NUInfoProvider.Listener = null;
        base.OnCloseAction();
    }
}
