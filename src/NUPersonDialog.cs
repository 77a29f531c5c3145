/*
 * Runs a conversation with a Person, together with the side panels the conversation can open. Show
 * stores the person and an optional callback, resolves child components once through EnsureInit,
 * picks the dialog text and fills the person panels before NUChat starts. NUChat events then drive
 * the handlers; each one hides all left-side panels via _hideLeftService and enables one of
 * quests, bank, shop, jail, item chooser or teammate stats. OnCloseAction stops the chat, passes
 * the chat's return value to the callback and clears the per-conversation state.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NUPersonDialog : NUDialog<NUPersonDialog>
{
    public TextAssetRef DefaultDialogData;
    public GameObject itemInfoHolder;
    public GameObject reputationHolder;
    public GameObject statsHolder;
    public Toggle skillsToggle;
    public Toggle talkToggle;
    public Toggle inventoryToggle;
    private NUItemInfoComponent _infoComponent;
    public bool TownHallVisit;
    public string TalkingPersonName;

    /// <summary>
    /// The credit, deposit and bank-operation handlers and OnGetCurrentBank read this field, and
    /// close clears it. It must be set before the chat raises a bank event, because the credit and
    /// deposit handlers call methods on it.
    /// </summary>
    public Bank bank;

    private NUPersonPortrait _portrait;
    private NUPersonReputation _reputation;
    private NUPersonAttributes _attributes;
    private NUPersonStats _stats;
    private NUPersonEquipped _equipped;
    private NUPersonSkills _skills;
    private NUPersonPerks _perks;
    private NUPersonInventory _inventory;
    private NUChat _chat;
    private NUQuestList _questList;
    private NUTeammate _teammate;
    private NUTeammate _heroTeammate;

    private bool _initialized;

    private Person _person;
    private ETownBuilding _building;

    public Person TalkingPerson
    {
        get { return this._person; }
    }

    public int TalkingPersonId
    {
        // Returns -1 when no conversation is active, since close clears _person.
        get { return this._person != null ? this._person.UID : -1; }
    }

    public ETownBuilding Building
    {
        get { return this._building; }
    }

    /// <summary>
    /// Each Show stores this callback. It hides the close button while present, and close invokes
    /// it once with false and the chat's return value.
    /// </summary>
    private DialogResultInt CallBackResult { get; set; }

    protected override DialogCustomize Customize()
    {
        return new DialogCustomize("Statistics".Localize());
    }

    /// <summary>
    /// Delegates to the hero teammate panel under Left/Shop, which OnShowInventory fills;
    /// EnsureInit must already have run.
    /// </summary>
    public Person GetActivePerson()
    {
        return _heroTeammate.GetActivePerson();
    }

    public void UpdateWeaponSlots()
    {
        if (_heroTeammate != null)
        {
            _heroTeammate.UpdateItemSelectionInfo();
        }
    }

    /// <summary>
    /// Finds children by fixed hierarchy paths, so renaming or moving a child in the prefab breaks
    /// the lookup. The _initialized guard also stops the chat and quest-list handlers from being
    /// added again on later Show calls, where each event would then run them more than once.
    /// </summary>
    private void EnsureInit()
    {
        if (this._initialized)
            return;

        this._portrait = this.transform.FindChild("Main/MainRow/NUPersonPortrait").gameObject.GetComponent<NUPersonPortrait>();
        this._reputation = this.transform.FindChild("Main/MainRow/Right/Reputation/NUPersonReputation").gameObject.GetComponent<NUPersonReputation>();
        this._attributes = this.transform.FindChild("Main/MainRow/Right/Stats+Attribs/NUPersonAttributes").gameObject.GetComponent<NUPersonAttributes>();
        this._stats = this.transform.FindChild("Main/MainRow/Right/Stats+Attribs/NUPersonStats").gameObject.GetComponent<NUPersonStats>();
        this._equipped = this.transform.FindChild("Main/EquipmentRow/NUPersonEquipped").gameObject.GetComponent<NUPersonEquipped>();
        this._skills = this.transform.FindChild("Main/SkillsRow/Skills/NUPersonSkills").gameObject.GetComponent<NUPersonSkills>();
        this._perks = this.transform.FindChild("Main/SkillsRow/Perks/NUPersonPerks").gameObject.GetComponent<NUPersonPerks>();
        this._infoComponent = itemInfoHolder.transform.FindChild("NUItemInfoComponent").gameObject.GetComponent<NUItemInfoComponent>();
        this._inventory = this.transform.FindChild("Main/InventoryRow/NUPersonInventory").gameObject.GetComponent<NUPersonInventory>();
        this._chat = this.transform.FindChild("Main/Chat/ChatWindow/NUChat").gameObject.GetComponent<NUChat>();
        this._chat.StopChatNotification += this.OnStopChat;
        this._chat.ShowPersonStatsNotification += this.OnShowPersonStats;
        this._chat.ShowQuestNotification += this.OnShowQuest;
        this._chat.ShowTownQuestsNotification += this.OnShowTownQuests;
        this._chat.ShowOrgQuestsNotification += this.OnShowOrgQuests;
        this._chat.UpdateReputationNotification += this.OnUpdateReputation;
        this._chat.ShowBankCreditPanelNotification += this.OnShowCreditPanel;
        this._chat.ShowBankDepositPanelNotification += this.OnShowDepositPanel;
        this._chat.ShowBankOpsNotification += this.OnShowBankOperations;
        this._chat.ShowJailNotification += this.OnShowJail;
        this._chat.GetCurrentBankNotification += this.OnGetCurrentBank;
        this._chat.ShowInventoryNotification += this.OnShowInventory;
        this._chat.ShowItemChooserNotification += this.OnShowItemChooser;
        this._chat.HideLeftPanelNotification += this.OnHideLeftPart;

        this._teammate = this.transform.FindChild("Left/Teammate/NUTeammate").gameObject.GetComponent<NUTeammate>();
        GameObject shop = this.transform.FindChild("Left/Shop").gameObject;
        this._heroTeammate = shop.transform.FindChild("NUTeammate").gameObject.GetComponent<NUTeammate>();

        this._questList = this.transform.FindChild("Left/TownQuests/NUQuestList").gameObject.GetComponent<NUQuestList>();
        // Accepting a quest refreshes both the chat's quest finishers and the reputation and quest
        // list.
        this._questList.QuestAcceptedNotification += this._chat.UpdateQuestFinishers;
        this._questList.QuestAcceptedNotification += this.OnUpdateReputation;

        // The buttons row stays hidden except in the inventory view.
        this.transform.FindChild("Main/ButtonsRow").gameObject.SetActive(false);

        this._initialized = true;
    }

    /// <summary>
    /// Does nothing for a null person. _person and the callback are stored, and EnsureInit runs,
    /// before SpawnCharacter(false) is checked. A failed spawn therefore returns with them already
    /// set and the dialog not shown.
    /// </summary>
    public void Show(Person person, ETownBuilding building = ETownBuilding.Unknown, DialogResultInt callBackResult = null)
    {
        if (person == null)
            return;
        this._person = person;
        this.EnsureInit();
        this.CallBackResult = callBackResult;
        CloseButtonShown = callBackResult == null;
        if (person.SpawnCharacter(false) == null)
            return;
        Character character = person.character;
        string caption = UIHelper.LocalizedPersonName(person.name);
        this._building = building;
        // Building is a set of flags checked in a fixed order, and the first match names the
        // caption; for example, TownHall together with Bank gives City Hall. With none of these
        // flags the caption stays the person's localized name.
        if ((this.Building & ETownBuilding.TownHall) != 0)
            caption = "City Hall".Localize(ELCategory.Tooltip);
        else if ((this.Building & ETownBuilding.PostOffice) != 0)
            caption = "Post Office".Localize(ELCategory.Tooltip);
        else if ((this.Building & ETownBuilding.Station) != 0)
            caption = "Ticket Desk".Localize(ELCategory.Tooltip);
        else if ((this.Building & ETownBuilding.Haunt) != 0)
            caption = "Haunt".Localize(ELCategory.Tooltip);
        else if ((this.Building & ETownBuilding.Bank) != 0)
            caption = "Bank".Localize(ELCategory.Tooltip);
        else if ((this.Building & ETownBuilding.Drugstore) != 0)
            caption = "Drugstore".Localize(ELCategory.Tooltip);
        else if ((this.Building & ETownBuilding.ShopGuns) != 0)
            caption = "GunShop".Localize(ELCategory.Tooltip);
        else if ((this.Building & ETownBuilding.ShopItems) != 0)
            caption = "Store".Localize(ELCategory.Tooltip);
        this.SetDialogLocalizedCaption(caption);
        this.TalkingPersonName = person.name;

        // The dialog comes from the person's own asset first, then the character's DialogData,
        // then DefaultDialogData. If the chosen asset is missing or its text is empty, nothing is
        // shown.
        TextAsset dialogData = this.DefaultDialogData.obj;
        if (person.dialog.obj != null)
            dialogData = person.dialog.obj;
        else if (character != null && character.DialogData != null)
            dialogData = character.DialogData;

        if (dialogData == null
            || string.IsNullOrEmpty(dialogData.text))
            return;

        // Every conversation starts with all left panels and the Left container hidden; chat
        // events open them later.
        this._hideLeftService();
        this.transform.FindChild("Left").gameObject.SetActive(false);
        this.transform.FindChild("Main/ButtonsRow").gameObject.SetActive(false);

        // Bind item info component
        NUInfoProvider.Listener = this._infoComponent;

        this._portrait.SetPerson(person);
        this._reputation.SetPerson(person);
        this._attributes.SetCharacter(character);
        this._stats.SetCharacter(character);
        this._equipped.SetCharacter(character);
        this._skills.SetPerson(person);
        this._perks.SetCharacter(character);

        // Only a character with a store gets an inventory container, and the inventory toggle is
        // shown and clickable under the same condition.
        if (character != null && character.Store != null)
            this._inventory.SetContainer(character.Inventory, true, true);
        this.skillsToggle.gameObject.SetActive(true);
        this.skillsToggle.isOn = false;
        this.inventoryToggle.isOn = false;
        this.talkToggle.isOn = true;
        this.inventoryToggle.gameObject.SetActive(person.character.Store != null);
        this.inventoryToggle.interactable = person.character.Store != null;

        //Update weapon chooser here
        if (character != null)
        {
            if (character.RangedWeapon != null)
                ItemUIController.Selected = character.RangedWeapon;
            else if (character.MeleeWeapon != null)
                ItemUIController.Selected = character.MeleeWeapon;
            else
                ItemUIController.Selected = null;
        }

        // The camera zooms in only at a station, while OnCloseAction zooms out in every case.
        if (Game.IsStation && character != null)
        {
            StationCameraController.ZoomInForConversation(character.Position, false);
        }

        Dialog dialog = new Dialog(dialogData);
        this._chat.StartChat(dialog, person);

        this.Show();
    }

    /// <summary>
    /// The chat is stopped before its retValue goes to the callback. The callback runs after the
    /// base close and is then cleared so it fires only once, and the person and building are reset
    /// last.
    /// </summary>
    public override void OnCloseAction()
    {
        if (this._chat != null)
            this._chat.StopChat(true);
        this.TownHallVisit = false;
        this.bank = null;
        this.TalkingPersonName = string.Empty;
        this._teammate.UpdateInfo(null);
        this._heroTeammate.UpdateInfo(null);
        this._equipped.SetCharacter(null);
        if (UIManager.IsAlive)
            UIManager.instance.UpdateEventPanel(false);
        StationCameraController.ZoomOut();
        base.OnCloseAction();
        if (this.CallBackResult != null)
        {
            this.CallBackResult(false, this._chat.retValue);
            this.CallBackResult = null;
        }
        // Quest state and dead persons are refreshed on every close.
        Game.questManager.Update(false);
        Game.personPool.UpdateDeadPersons();
        this._person = null;
        this._building = ETownBuilding.Unknown;
    }

    /// <summary>
    /// Talk and inventory show the reputation holder and skills shows the stats holder; each hides
    /// the other.
    /// </summary>
    public void OnTalkToggled(bool on)
    {
        this.reputationHolder.SetActive(on);
        this.statsHolder.SetActive(!on);
    }

    public void OnSkillsToggled(bool on)
    {
        this.statsHolder.SetActive(on);
        this.reputationHolder.SetActive(!on);
    }

    public void OnInventoryToggled(bool on)
    {
        this.reputationHolder.SetActive(on);
        this.statsHolder.SetActive(!on);
    }

    [UsedImplicitly]
    public void OnButtonAssetsClicked()
    {
        UIManager.instance.PlayerStaff.Show();
    }

    [UsedImplicitly]
    public void OnButtonQuestsClicked()
    {
        UIManager.instance.JournalDialog.Show();
    }

    /// <summary>
    /// Ending the chat closes the whole dialog.
    /// </summary>
    public void OnStopChat()
    {
        this.OnCloseAction();
    }

    /// <summary>
    /// Switches the left side to bank operations and restarts the chat.
    /// </summary>
    public void OnBankPanelDone()
    {
        this.OnShowBankOperations();
        this._chat.RestartChat();
    }

    public void OnHideLeftPart()
    {
        this.transform.FindChild("Left").gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides every left sub-panel, shows MainRow and hides ItemInfo. It leaves the Left container
    /// as it is, so each caller sets Left itself.
    /// </summary>
    private void _hideLeftService()
    {
        this.transform.FindChild("Left/QuestInfo").gameObject.SetActive(false);
        this.transform.FindChild("Left/TownQuests").gameObject.SetActive(false);
        this.transform.FindChild("Left/BankPanel").gameObject.SetActive(false);
        this.transform.FindChild("Left/Shop").gameObject.SetActive(false);
        this.transform.FindChild("Left/BankOps").gameObject.SetActive(false);
        this.transform.FindChild("Left/Jail").gameObject.SetActive(false);
        this.transform.FindChild("Left/ItemChooser").gameObject.SetActive(false);
        this.transform.FindChild("Left/Teammate").gameObject.SetActive(false);
        GameObject mainRow = this.transform.FindChild("Main/MainRow").gameObject;
        mainRow.SetActive(true);
        GameObject itemInfo = this.transform.FindChild("Main/ItemInfo").gameObject;
        itemInfo.SetActive(false);
    }

    /// <summary>
    /// Replaces MainRow with ItemInfo and shows the talking person's attributes in the teammate
    /// panel.
    /// </summary>
    public void OnShowPersonStats()
    {
        this._hideLeftService();
        this.transform.FindChild("Left").gameObject.SetActive(true);
        this.transform.FindChild("Left/Teammate").gameObject.SetActive(true);
        GameObject mainRow = this.transform.FindChild("Main/MainRow").gameObject;
        mainRow.SetActive(false);
        GameObject itemInfo = this.transform.FindChild("Main/ItemInfo").gameObject;
        NUItemInfoComponent infoComponent =
            this.transform.FindChild("Main/ItemInfo/NUItemInfoComponent").GetComponent<NUItemInfoComponent>();
        infoComponent.shopping = false;
        // The ItemInfo component becomes the shared listener, in non-shopping mode.
        NUInfoProvider.Listener = infoComponent;
        itemInfo.SetActive(true);
        this._teammate.UpdateInfo(this._person, false, NUTeammate.EShowType.PersonAttributes);
    }

    public void OnShowQuest(string qid)
    {
        this._hideLeftService();
        this.transform.FindChild("Left/QuestInfo").gameObject.SetActive(true);
        NUQuest nuQuest = this.transform.FindChild("Left/QuestInfo/QuestRow/NUQuest").gameObject.GetComponent<NUQuest>();
        nuQuest.UpdateQuestInfo(qid);
        this.transform.FindChild("Left").gameObject.SetActive(true);
    }

    /// <summary>
    /// A null orgName is passed through to UpdateQuests unchanged.
    /// </summary>
    public void UpdateQuestList(string orgName = null)
    {
        NUQuestList nuQuestList = this.transform.FindChild("Left/TownQuests/NUQuestList").gameObject.GetComponent<NUQuestList>();
        nuQuestList.UpdateQuests(orgName);
    }

    public void OnShowTownQuests(string orgName = null)
    {
        this._hideLeftService();
        this.transform.FindChild("Left/TownQuests").gameObject.SetActive(true);
        this.UpdateQuestList(orgName);
        this.transform.FindChild("Left").gameObject.SetActive(true);
    }

    /// <summary>
    /// Takes the same steps as OnShowTownQuests, except that the organisation name has no default.
    /// </summary>
    public void OnShowOrgQuests(string orgName)
    {
        this._hideLeftService();
        this.transform.FindChild("Left/TownQuests").gameObject.SetActive(true);
        this.UpdateQuestList(orgName);
        this.transform.FindChild("Left").gameObject.SetActive(true);
    }

    private NUBankPanel _showBankPanel()
    {
        this._hideLeftService();
        this.transform.FindChild("Left/BankPanel").gameObject.SetActive(true);
        this.transform.FindChild("Left").gameObject.SetActive(true);
        NUBankPanel bankPanel = this.transform.FindChild("Left/BankPanel/NUBankPanel").gameObject.GetComponent<NUBankPanel>();
        return bankPanel;
    }

    /// <summary>
    /// Both bank handlers open the same panel and differ only in the offer taken from the current
    /// bank.
    /// </summary>
    public void OnShowCreditPanel()
    {
        NUBankPanel panel = this._showBankPanel();
        panel.SetOperation(this.bank, this.bank.GetCreditOffer());
    }

    public void OnShowDepositPanel()
    {
        NUBankPanel panel = this._showBankPanel();
        panel.SetOperation(this.bank, this.bank.GetDepositOffer());
    }

    public void OnShowBankOperations()
    {
        this._hideLeftService();
        this.transform.FindChild("Left/BankOps").gameObject.SetActive(true);
        this.transform.FindChild("Left").gameObject.SetActive(true);
        NUBankOps nuBankOps = this.transform.FindChild("Left/BankOps/NUBankOps").gameObject.GetComponent<NUBankOps>();
        nuBankOps.SetBank(this.bank);
    }

    /// <summary>
    /// Ignored outside a station.
    /// </summary>
    public void OnShowJail()
    {
        if (!Game.IsStation)
            return;
        this._hideLeftService();
        this.transform.FindChild("Left/Jail").gameObject.SetActive(true);
        this.transform.FindChild("Left").gameObject.SetActive(true);
        NUJailPanel nuJailPanel = this.transform.FindChild("Left/Jail/NUJailPanel").gameObject.GetComponent<NUJailPanel>();
        nuJailPanel.Init();
    }

    /// <summary>
    /// Lets the chat query the bank set by the caller; it is null after close.
    /// </summary>
    public Bank OnGetCurrentBank()
    {
        return this.bank;
    }

    /// <summary>
    /// Does nothing when no person is talking. Otherwise it refreshes the reputation and filters
    /// the town quest list by the person's organisation.
    /// </summary>
    public void OnUpdateReputation()
    {
        if (this._person != null)
        {
            this._reputation.SetPerson(this._person);
            NUQuestList nuQuestList = this.transform.FindChild("Left/TownQuests/NUQuestList").gameObject.GetComponent<NUQuestList>();
            nuQuestList.UpdateQuests(this._person.org.Name);
        }
    }

    public void OnUpdateBankOperations()
    {
        NUBankOps nuBankOps = this.transform.FindChild("Left/BankOps/NUBankOps").gameObject.GetComponent<NUBankOps>();
        nuBankOps.UpdateInfo();
        this._chat.RestartChat();
    }

    /// <summary>
    /// Spawns a character for each team member that lacks one before the hero teammate panel reads
    /// them. It then switches the toggles to the inventory view and hides the skills toggle.
    /// </summary>
    public void OnShowInventory(Inventory inventory)
    {
        this._hideLeftService();

        foreach (var person in Game.personPool.Team())
        {
            if (person.character == null)
                person.SpawnCharacter();
        }
        this._heroTeammate.UpdateInfo(Game.personPool.Hero(), true, NUTeammate.EShowType.AllPanels);

        this.transform.FindChild("Left").gameObject.SetActive(true);
        this.transform.FindChild("Left/Shop").gameObject.SetActive(true);
        this.transform.FindChild("Main/ButtonsRow").gameObject.SetActive(true);

        this.skillsToggle.gameObject.SetActive(false);
        this.skillsToggle.isOn = false;
        this.talkToggle.isOn = false;
        this.inventoryToggle.isOn = true;
    }

    /// <summary>
    /// The chooser component is initialised again each time before it is shown.
    /// </summary>
    public void OnShowItemChooser()
    {
        this._hideLeftService();
        GameObject chooser = this.transform.FindChild("Left/ItemChooser").gameObject;
        NUItemChooserComponent component = chooser.transform.FindChild("NUItemChooserComponent").gameObject.GetComponent<NUItemChooserComponent>();
        component.Init(false, 5, 4);
        this.transform.FindChild("Left").gameObject.SetActive(true);
        chooser.SetActive(true);
    }

    /// <summary>
    /// Clears the weapon preselection made in Show whenever the dialog is disabled.
    /// </summary>
    private void OnDisable()
    {
        ItemUIController.Selected = null;
    }
        
}
