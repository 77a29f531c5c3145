/*
 * Drives a Unity panel that shows one party member: portrait and level, HP and experience bars
 * with tooltips, attribute rows, skill and ability slots, perks, equipped weapons and the player's
 * chest inventory, plus a column of buttons for switching between teammates. NUTeammateDialog
 * finds its NUTeammate child when shown and calls UpdateInfo with the hero or a chosen person.
 * UpdateInfo stores that person and rebuilds each section in a fixed order, then ends by syncing
 * the selected item. Skill and ability slot widgets are pooled and returned before each rebuild,
 * while attribute rows, perk items and person buttons are destroyed and instantiated again. The
 * static ItemUIController.Selected is shared with the item views: selection sync may set it to one
 * of the person's weapons, and disabling the panel clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class NUTeammate : NUBaseComponent
{
	/// <summary>
	/// Chooses which panels UpdateInfo shows; PersonAttributes keeps only the attribute panel
	/// visible.
	/// </summary>
	public enum EShowType 
	{ 
		AllPanels, 
		PersonAttributes 
	}

	[Header("Colors")]
	public Color clrSkillBarItem;
	public Color clrSelectPersonButton;
	public Color clrDeselectPersonButton;

	[Header("Templates")]
	public GameObject spaceGo;
	public GameObject attributeItem;
	public GameObject skillItem;
	public GameObject abilityItem;
	public GameObject perkItem;
	public GameObject personButtonItem;

	[Header("Roots")]
	public Transform attributeRootTr;
	public Transform skillsRoot;
	public Transform abilitiesRoot;
	public Transform perksRoot;
	public Transform personTableRoot;

	[Header("Attributes")]
	public Image imgPersonIcon;
	public Text txtLevel;
	public Button btnFire;
	public Button btnHeal;
	public Button btnLevelUp;
	public GameObject hpHolder;
	public GameObject expHolder;
	public ImageBlinker levelUpButton;

	[Header("Tabs")]
	public GameObject panelPerson;
	public GameObject panelAttributes;
	public GameObject panelInventory;

	[Header("Persons left panel")]
	public Sprite personButton;
	public Sprite selectedPersonButton;
	public Sprite spriceFrame;
	public Sprite spriceFrameSelected;
	public Sprite spriceFrameHero;
	public Sprite spriceFrameHeroSelected;

	[Header("Labels")]
	public Text txtRanged;
	public Text txtMelee;
	public Text txtBelt;
	public Text txtAbility;
	public Text txtSkills;
	public Text txtPerks;

	[Header("Common")]
	public NUPersonEquipped nuPersonEquipped;
	public NUPersonInventory nuPersonInventory;
	public NUItemInfoComponent nuItemInfoComponent;
	public Image imgHp, imgExp;
	public Image imgHpIcon, imgExpIcon;
	public Text personName;
	public Text txtHp, txtExp;
	public Text noneText;
	public Material gsMaterial;
	public GameObject noPerks;
    /// <summary>
    /// Last mode passed to _showPanels; UpdateInfo reads it to decide whether the item info
    /// component becomes the info listener.
    /// </summary>
    EShowType _showType = EShowType.AllPanels;
	/// <summary>
	/// Person on display; null after the dialog closes, which makes the heal and perk handlers
	/// return early.
	/// </summary>
	Person _person;

    /// <summary>
    /// Remembered so that the teammate buttons reopen another person with the same price mode.
    /// </summary>
    bool _showPrices;

    /// <summary>
    /// Skill and ability widgets are pooled, not destroyed, and each list holds the widgets
    /// currently parented under its root so FillSkills can return them.
    /// </summary>
    SkillItemPool _skillItemPool;
    List<TeammateSkillItem> _skillItems;
    AbilityItemPool _abilityItemPool;
    List<TeammateAbilityItem> _abilityItems;

    void Awake()
    {
        // Each pool is pre-filled with maxSkillSlots widgets, which is the fewest slots FillSkills
        // ever lays out.
        _skillItemPool = new SkillItemPool();
        _skillItemPool.Prepare(skillItem, SpecialModifiersSkills.Context.maxSkillSlots);
        _skillItems = new List<TeammateSkillItem>();

        _abilityItemPool = new AbilityItemPool();
        _abilityItemPool.Prepare(abilityItem, SpecialModifiersSkills.Context.maxSkillSlots);
        _abilityItems = new List<TeammateAbilityItem>();
    }

	void _showPanels(EShowType type)
	{ 
        _showType = type;

		// The attribute panel is visible in every mode; only the person and inventory panels
		// depend on the type.
		panelAttributes.SetActive(true);
		switch(type)
		{
		case EShowType.AllPanels:
			panelPerson.SetActive(true);
			panelInventory.SetActive(true);
			break;
		case EShowType.PersonAttributes:
			panelPerson.SetActive(false);
			panelInventory.SetActive(false);
			break;
		}
	}

	/// <summary>
	/// Turns a value into a 0–1 bar fill: 30 of 120 gives 0.25, 150 of 120 is clamped to 1, and a
	/// zero maximum gives 0 instead of dividing by it.
	/// </summary>
	float SetFillAmount(float val, float maxVal)
	{
		return (maxVal.IsZero())
        	? 0.0f 
        	: UnityEngine.Mathf.Clamp01(val / maxVal);
	}

	public void UpdateInfo(Person person, bool showPrices = false, EShowType showType = EShowType.AllPanels)
	{
		// Both components are looked up again by child path on every call and replace whatever was
		// set in the inspector.
		nuPersonInventory = transform.FindChild("MainPanel/panelInventory/Inventory/NUPersonInventory").GetComponent<NUPersonInventory>();
		nuItemInfoComponent = transform.FindChild("MainPanel/panelInventory/ItemInfo/NUItemInfoComponent").GetComponent<NUItemInfoComponent>();
		
		_person = person;
		
		// A null person only clears the equipped-items view; every other section keeps its last
		// content.
		if (_person == null)
		{
			FillWeapon(null);
			return;
		}

		_showPrices = showPrices;
        
		UIManager.instance.TeamMateDialog.Caption = UIHelper.LocalizedPersonName(_person.Name);
		// The character is spawned before any Fill step, since they all read person.character.
		_person.SpawnCharacter(false);
        
		// Order matters: FillPersonIcon disables the level-up button and FillExp then decides
		// whether to enable it again.
		_showPanels(showType);
		FillLabels();
		FillPersonsPanel(_person);
		FillPersonIcon(_person);
		FillHp(_person.character);
		FillExp(person);
		personName.text = person.LocalizedName; 
		FillAttributes(_person.character);
		FillSkills(person);
		FillPerks(person);
		FillWeapon(_person.character);
		FillInventory(_showPrices);

		// Item details and shop prices are wired up only when the inventory panel is shown.
		if (_showType == EShowType.AllPanels)
        {
            nuItemInfoComponent.shopping = showPrices;

            NUInfoProvider.Listener = nuItemInfoComponent;
		}
	
		UpdateItemSelectionInfo();	    
	}

	/// <summary>
	/// Each section heading is its localized caption followed by a question glyph.
	/// </summary>
	void FillLabels()
	{
		txtRanged.text = "Ranged".Localize(ELCategory.UGUI) + " " + UIHelper.unicodeQuestion;
		txtMelee.text = "Melee".Localize(ELCategory.UGUI) + " " + UIHelper.unicodeQuestion;
		txtBelt.text = "Belt".Localize(ELCategory.UGUI) + " " + UIHelper.unicodeQuestion;
		txtAbility.text = "Additional ability".Localize(ELCategory.UGUI) + " " + UIHelper.unicodeQuestion;
		txtSkills.text = "Skills".Localize(ELCategory.UGUI) + " " + UIHelper.unicodeQuestion;
		txtPerks.text = "Perks".Localize(ELCategory.UGUI) + " " + UIHelper.unicodeQuestion;
	}

	/// <summary>
	/// Keeps the shared selection pointing at something this person can use. When the selection is
	/// one of the person's weapons, a belt item or a chest item, the info view is refreshed.
	/// Otherwise the ranged weapon is selected, falling back to melee, and shown if there is one.
	/// </summary>
	public void UpdateItemSelectionInfo()
	{
	    bool isSelectedItemInventoryItem = Game.player.HeroChest.Contains(ItemUIController.Selected);
	    bool isSelectedItemBeltItem = _person.character.Belt.Contains(ItemUIController.Selected);
	    bool isSelectedItemEquippedItem = _person.character.MeleeWeapon != null && _person.character.MeleeWeapon == ItemUIController.Selected;
	    bool isSelectedItemShotgunItem = _person.character.RangedWeapon != null && _person.character.RangedWeapon == ItemUIController.Selected;
	    
	    if (ItemUIController.Selected == null ||
	        (!isSelectedItemInventoryItem || !isSelectedItemBeltItem))
	    {
	        if (isSelectedItemEquippedItem || isSelectedItemShotgunItem || 
	            isSelectedItemBeltItem || isSelectedItemInventoryItem)
	        {
                nuItemInfoComponent.Refresh();
	        }
	        else
	        {
	            ItemUIController.Selected = _person.character.RangedWeapon ?? _person.character.MeleeWeapon;

	            if (ItemUIController.Selected != null)
	            {
	                nuItemInfoComponent.Set(ItemUIController.Selected);
	            }
	        }
	    }
		else if (ItemUIController.Selected == null)
		{
			ItemUIController.Selected = _person.character.RangedWeapon ?? _person.character.MeleeWeapon;
		}
		else
		{
			nuItemInfoComponent.Refresh();
		}
	}

    /// <summary>
    /// Rebuilds only the skill and ability slots for the person already on display.
    /// </summary>
    public void UpdateSkillsForActivePerson()
    {
        FillSkills(_person);
    }

	void FillPersonIcon(Person person)
	{
		imgPersonIcon.sprite = person.Icon;

		txtLevel.text = person.character.Level.ToString();
		
		// Dismissing is offered only for a player-controlled person who is not the hero, and only
		// while at a station.
		bool btnFireEnable = person.IsPlayerControlled
			&& !person.group.IsSet(Person.EGroup.Hero) && Game.IsStation ;

		btnFire.gameObject.SetActive(btnFireEnable);

		// Starts disabled; FillExp enables it when enough levels are pending.
		btnLevelUp.interactable = false;
	}

	public Person GetActivePerson()
	{
		return _person;
	}

	/// <summary>
	/// Asks for confirmation with the person's name highlighted. Only a yes answer with value 1
	/// dismisses the person, and the panel then switches to the hero, because the dismissed person
	/// can no longer be shown.
	/// </summary>
	public void OnClickButtonFire()
	{
		StringBuilder sbQuestion = new StringBuilder();
		sbQuestion.Append("Are you sure, that you want to dissmis {name}?".Localize());
		sbQuestion.Replace("{name}", UIHelper.LocalizedPersonName(_person.name).SetColor(UIHelper.ClrHighlight));
		UIManager.instance.InfoDialog.Show(
			"Warning".Localize(),
			string.Empty,
			sbQuestion.ToString(), 
			"Yes".Localize(), 
			"No".Localize(), 
			null, 
		    (yes, value) => { if (yes && value == 1) { _person.Fire(); UpdateInfo(Game.personPool.Hero(), false); } }
        );
    }

	/// <summary>
	/// At a station the request goes to the current town's heal service; anywhere else a message
	/// reports that no hospital is near.
	/// </summary>
	public void OnClickButtonHeal()
	{
		if (_person == null) { return; }
		if (Game.IsStation)
		{
			CharacterHealService healService = Station.Instance.CurrentTown.CharacterHealService;
			UIManager.instance.OnPersonHeal(healService, _person);
		}
		else
		{
			Message message = new Message();
			message.caption = "Healing".Localize();
			message.text.Add("No hospital nearby".Localize());
			message.buttonYesText = "Ok".Localize();
			UIManager.messagePool.AddMessage(message);
		}
	}

	/// <summary>
	/// HP text rounds current HP up, so 12.2 of 50 reads "13/50". The heal button and the red icon
	/// tint need both missing HP and a player-controlled person.
	/// </summary>
	void FillHp(Character character)
	{
		txtHp.text = string.Format("{0}/{1}", Mathf.CeilToInt(character.Hp), character.BaseHp);
		imgHp.fillAmount = SetFillAmount(character.Hp, character.BaseHp);

		bool enableHealButton = character.Hp < character.BaseHp && _person.IsPlayerControlled;
		btnHeal.interactable = enableHealButton;
		// Tooltip components are added on first use and reused later, so repeated refreshes never
		// stack them.
		NUToolTip healTooltip = btnHeal.gameObject.GetComponent<NUToolTip>();
		if (healTooltip == null)
		{
			healTooltip = btnHeal.gameObject.AddComponent<NUToolTip>();
		}
		healTooltip.text = "Heal button".Localize(ELCategory.Tooltip);
		healTooltip.isLocalized = true;
		healTooltip.setPointAtEndOfString = false;

		imgHpIcon.color = enableHealButton ? Color.red : Color.gray;

		NUToolTip hpTooltip = hpHolder.gameObject.GetComponent<NUToolTip>();
		if (hpTooltip == null)
		{
			hpTooltip = hpHolder.gameObject.AddComponent<NUToolTip>();
		}
		StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append("Current health points / maximal health points".Localize(ELCategory.UGUI));
		stringBuilder.Append(System.Environment.NewLine);
		stringBuilder.Append(System.Environment.NewLine);
	    var sr = SpecialModifiersCharacter.Context;
	    var col = SpecialModifiersWeapon.Context.skillPositiveColor;
		// HP from strength is (OriginStrength + PerkStrength) × hpCoefficient; for example 8 + 2
		// strength with a coefficient of 5 shows 50.
		int totalStrength = character.OriginStrength + character.PerkStrength;
		stringBuilder.Append("HP FROM BASE STRENGTH".Localize(ELCategory.Tooltip) + ": " + (totalStrength * sr.hpCoefficient).ToString().SetColor(col));
		if (character.StrengthBoost > 0)
		{
			stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("HP FROM BOOSTER".Localize(ELCategory.Tooltip) + ": " + (character.StrengthBoost * sr.hpCoefficient).ToString().SetColor(col));
		}
        if (character.SurviveSkill.SkillLevel > 0 && character.SurviveSkillBaseHp > 0)
        {
	        stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("HP FROM SURVIVE SKILL".Localize(ELCategory.Tooltip) + ": " + ("+" + character.SurviveSkillBaseHp.ToString("F1")).SetColor(col));
        }
        // Scans the consumed potions from the end of the list and stops at the first that restores
        // HP, so at most one restore line is shown with its rate and remaining time.
        for (int i = character.ConsumedPotions.Count - 1; i >= 0; i--)
        {
            IConsumable cons = character.ConsumedPotions[i];
            if ((cons.PotionType & EConsumableType.RestoreHP) != 0)
            {
                stringBuilder.Append(Environment.NewLine);
                stringBuilder.Append("POTION RESTORE HP".Localize(ELCategory.Tooltip) + ": " + ("+" + cons.HPRestoreBoost).SetColor(col) + " " + "hp/s".Localize(ELCategory.Tooltip) + " " + "left".Localize(ELCategory.Tooltip) + " " + cons.TTL.ToString("F").SetColor(col));
                break;
            }
        }
		hpTooltip.text = stringBuilder.ToString();
		hpTooltip.isLocalized = true;
	}

	void FillExp(Person person)
	{
		// The bar shows progress within the current level: with base 1000, Exp 1300 and next level
		// 1600 the text reads "300/600".
		int baseExp = SpecialModifiersSkills.Context.GetExperienceByCharacterLevel(_person.character.Level);
		txtExp.text = (int)(person.character.Exp - baseExp) + "/" + (person.character.NextLevelExperience - baseExp);
		imgExp.fillAmount = (person.character.Exp - baseExp) / (person.character.NextLevelExperience - baseExp);

		if (_person != null && _person.character != null &&
			_person.character.IsOwnedByPlayer)
		{
			// Pending levels are Level minus GainLevel. With Level 7, GainLevel 4 and a frequency
			// of 3, the difference of 3 enables the button. Blinking follows this test alone,
			// while clicking also needs the person to be a teammate.
			int perkCount = _person.character.Level - _person.character.GainLevel;
			bool enable = perkCount >= SpecialModifiersSkills.Context.perkDistributionFrequenzy;
			btnLevelUp.interactable = enable && person.IsTeammate;
			if (enable)
			    {
				levelUpButton.StartBlink();
			}
			else
			{
				levelUpButton.StopBlink();
			}
			imgExpIcon.color = enable ? Color.white : Color.gray;
		}
		else
		{
			btnLevelUp.interactable = false;
			levelUpButton.StopBlink();
		}

		NUToolTip levelUpTooltip = btnLevelUp.gameObject.GetComponent<NUToolTip>();
		if (levelUpTooltip == null)
		{
			levelUpTooltip = btnLevelUp.gameObject.AddComponent<NUToolTip>();
		}
		levelUpTooltip.text = "Level up button".Localize(ELCategory.Tooltip);
		levelUpTooltip.isLocalized = true;
		levelUpTooltip.setPointAtEndOfString = false;

		NUToolTip expTooltip = expHolder.gameObject.GetComponent<NUToolTip>();
		if (expTooltip == null)
		{
			expTooltip = expHolder.gameObject.AddComponent<NUToolTip>();
		}
		StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append("Current experience / next level".Localize(ELCategory.UGUI));
		expTooltip.text = stringBuilder.ToString();
		expTooltip.isLocalized = true;
	}

	/// <summary>
	/// Builds a perk choice from the character's generated distribution. Picking one adds that
	/// perk, refreshes the portrait in the character panel and rebuilds this panel in full mode.
	/// </summary>
	public void OnPerkButtonClicked()
	{
		if (_person == null) { return; }
		
		IPerk[] perkList = _person.character.GeneratePerkDistribution();
	    if (UIManager.IsAlive)
	        UIManager.instance.ChoosePerkDialog.Show(_person.character, perkList, (result, perkIndex) => {
	            IPerk aquiredPerk = perkList[perkIndex];
	            _person.character.AddPerk(aquiredPerk);
	            UIManager.instance.CharacterPanel.UpdatePortrait(_person);
	            UpdateInfo(_person, false, EShowType.AllPanels);
	        }, () => {
	            // On close of the perk dialog, it opens again while enough unspent levels remain for
	            // another perk, so several pending perks are picked one after another.
	            if (_person.character.Level - _person.character.GainLevel >= SpecialModifiersSkills.Context.perkDistributionFrequenzy)
	                StartCoroutine(ShowPerkWindow());
	        });
	}
    
    /// <summary>
    /// Runs OnPerkButtonClicked as a coroutine step, so the dialog is reopened from the close
    /// callback of the previous one.
    /// </summary>
    IEnumerator ShowPerkWindow()
    {
        OnPerkButtonClicked();
        yield return new WaitForSeconds(1.0f);
    }

	/// <summary>
	/// Adds a spacer prefab as the last child of the given root.
	/// </summary>
	void AddSpace(Transform rootTr)
	{
		GameObject go = GameObject.Instantiate(spaceGo);
		go.transform.SetParent(rootTr, false);
	}

	/// <summary>
	/// Instantiates one attribute row under the attribute root; its tooltip text is marked
	/// localized so the tooltip shows it as given.
	/// </summary>
	void AddAttributeItem(string caption, string value, string txtToolTip)
	{
		GameObject go = GameObject.Instantiate(attributeItem);
		Transform itemTr = go.transform;
		itemTr.SetParent(attributeRootTr, false);
		TeammateAttributeItem item = go.GetComponent<TeammateAttributeItem>();
		item.attributeCaption.text = caption;
		item.attributeValue.text = value;
		item.attributetooltip.text = txtToolTip;
		item.attributetooltip.isLocalized = true;
	}

	/// <summary>
	/// Clears the old rows, then adds strength, agility and intellect followed by a spacer. A value
	/// is drawn in the buff color when its boost is above zero.
	/// </summary>
	void FillAttributes(Character character)
	{
		if (character == null) { return; }

		attributeRootTr.DeleteAllChildren(1);

        Color buffClr = UIHelper.GetColor(0, 162, 232, 255); // "#00A2E8";
		string strength = character.Strength.ToString();
		if (character.StrengthBoost > 0)
		{
			strength = strength.SetColor(buffClr);
		}
		AddAttributeItem("STRENGTH".Localize(ELCategory.UGUI), strength, ItemHelper.ItemInfoToString(character.GetStrengthInfo(), ": ", " "));

		string agility = character.Agility.ToString();
		if (character.AgilityBoost > 0)
		{
			agility = agility.SetColor(buffClr);
		}
		AddAttributeItem("AGILITY".Localize(ELCategory.UGUI), agility, ItemHelper.ItemInfoToString(character.GetAgilityInfo(), ": ", " "));

		string intellect = character.Intellect.ToString();
		if (character.IntellectBoost > 0)
		{
			intellect = intellect.SetColor(buffClr);
		}
		AddAttributeItem("INTELLECT".Localize(ELCategory.UGUI), intellect, ItemHelper.ItemInfoToString(character.GetIntellectInfo(), ": ", " "));

		AddSpace(attributeRootTr);
	}

    /// <summary>
    /// The refresh callback given to each widget calls FillSkills again, so a change made in one
    /// slot redraws every slot.
    /// </summary>
    void AddSkillItem(Person person, ICommonSkill skill, ESkillItemType itemType, int slotIndex)
    {
        TeammateSkillItem item = _skillItemPool.Get();
        item.transform.SetParent(skillsRoot, false);
        item.Set(person, skill, itemType, () => FillSkills(person), slotIndex);
        _skillItems.Add(item);
    }

    void AddAbilityItem(Person person, ICommonSkill skill, ESkillItemType itemType, int slotIndex)
    {
        TeammateAbilityItem item = _abilityItemPool.Get();
        item.transform.SetParent(abilitiesRoot, false);
        item.Set(person, skill, () => FillSkills(person), itemType, slotIndex);
        _abilityItems.Add(item);
    }

    /// <summary>
    /// Returns every pooled widget, then lays out at least maxSkillSlots slots, numbered from 1.
    /// Active skills fill the first slots, then empty Enabled slots up to MaxSkillSlotsCount, then
    /// Disabled slots. With 4 slots, 2 enabled and 1 active skill the result is Active, Enabled,
    /// Disabled, Disabled. If there are more active skills than slots, every slot is Active.
    /// </summary>
    public void FillSkills(Person person)
    {
        if (person == null || person.character == null)
            return;

        _skillItems.ForEach(si => _skillItemPool.Retain(si));
        _skillItems.Clear();

        _abilityItems.ForEach(ai => _abilityItemPool.Retain(ai));
        _abilityItems.Clear();

        int maxSkillSlots = SpecialModifiersSkills.Context.maxSkillSlots;
        int enabledSkillSlots = person.character.MaxSkillSlotsCount;
        List<ICommonSkill> activeSkills = person.character.GetActiveSkills();


        int max = Mathf.Max(maxSkillSlots, activeSkills.Count);
        for (int i = 0; i < max; ++i)
        {
            if (enabledSkillSlots > i || activeSkills.Count > 0)
            {
                if (activeSkills.Count > 0)
                {
                    // The active list is used as a queue: the first entry is placed and then
                    // removed, so the Count test above means skills are still left.
                    ICommonSkill skillItem = activeSkills[0];
                    AddSkillItem(person, skillItem, ESkillItemType.Active, i + 1);
                    // Every slot gets both a skill widget and an ability widget of the same type
                    // and index, which keeps the two lists parallel.
                    AddAbilityItem(person, skillItem, ESkillItemType.Active, i + 1);
                    activeSkills.RemoveAt(0);
                }
                else
                {
                    AddSkillItem(person, null, ESkillItemType.Enabled, i + 1);
                    AddAbilityItem(person, null, ESkillItemType.Enabled, i + 1);
                }
            }
            else
            {
                AddSkillItem(person, null, ESkillItemType.Disabled, i + 1);
                AddAbilityItem(person, null, ESkillItemType.Disabled, i + 1);
            }
        }
    }
	
	/// <summary>
	/// Rebuilds the perk list from the character and weapon perk lists and shows the "none"
	/// placeholder instead when no active perk is found.
	/// </summary>
	void FillPerks(Person person)
	{
		perksRoot.DeleteAllChildren(0);
		if(person.character != null)
		{
			int perkCount = 0;		
			PerkStorage perkStorage = SpecialModifiersSkills.Context.perkStorage;
            perkCount += LoadPerkItem(perkStorage.specialAbilityCharacterPerks, person.character.specialCharacterPerkList);
            perkCount += LoadPerkItem(perkStorage.specialAbilityWeaponPerks, person.character.specialWeaponPerkList);
					
			noPerks.gameObject.SetActive(perkCount == 0);
			perksRoot.transform.gameObject.SetActive(!(perkCount == 0));

			noneText.text = "DLG_None".Localize(ELCategory.UGUI);
		}                
	}

    /// <summary>
    /// Each ValuePair's index selects a perk in storage; indices past the end and inactive perks
    /// are skipped. The pair's value goes to the item together with the displayed person's
    /// character, and the return is the number of items added.
    /// </summary>
    int LoadPerkItem<T>(IList<T> storage, IList<ValuePair> perkIndexStorage) where T : IPerk
    {
        int perkCount = 0;
        for (int i = 0; i < perkIndexStorage.Count; ++i)
        {
            ValuePair index = perkIndexStorage[i];
            if (index.index < storage.Count)
            {
                IPerk perk = storage[index.index];
                if (perk.IsActive)
                {
                    ++perkCount;
                    GameObject go = GameObject.Instantiate(perkItem);
                    go.transform.SetParent(perksRoot, false);
                    TeammatePerkItem perkItemControl = go.GetComponent<TeammatePerkItem>();
                    perkItemControl.Set(perk, index.value, _person.character);
                }
            }
        }
        return perkCount;
    }
	
	/// <summary>
	/// One button per teammate from the character panel, with the shown person marked as selected.
	/// </summary>
	void FillPersonsPanel(Person currentPerson)
	{
	    personTableRoot.DeleteAllChildren();
		List<Person> teammates = UIManager.instance.CharacterPanel.GetTeammates();
		foreach(Person person in teammates)
		{
			AddPersonButtonItem(person, person == currentPerson);
		}
	}
	
	void AddPersonButtonItem(Person person, bool isSelected = false)
	{
		GameObject go = GameObject.Instantiate(personButtonItem);
		Transform itemTr = go.transform;
		itemTr.SetParent(personTableRoot, false);
		Image frameImage = itemTr.FindChild("imgFrame").GetComponent<Image>();
		// The hero gets its own frame sprites; the selected button's frame and icon are scaled to
		// 1.2.
		frameImage.sprite = isSelected ? spriceFrameSelected : spriceFrame;
        if (Game.personPool.Hero() == person)
        {
            frameImage.sprite = isSelected ? spriceFrameHeroSelected : spriceFrameHero;
        }
		Image itemImage = itemTr.FindChild("imgIcon").GetComponent<Image>();
		itemImage.sprite = person.Icon;
		Vector3 newScale = Vector3.one * 1.2f;
		if (isSelected)
		{
			frameImage.transform.localScale = newScale;
			itemImage.transform.localScale = newScale;
		}
		else
		{
			frameImage.transform.localScale = Vector3.one;
			itemImage.transform.localScale = Vector3.one;
		}

		Button btnItem = itemTr.GetComponent<Button>();
		if (btnItem != null)
		{
			btnItem.onClick.RemoveAllListeners();
			// Old listeners are removed before adding one that reopens this panel for that person
			// with the current price mode.
			btnItem.onClick.AddListener(() => { UpdateInfo(person, _showPrices); });
		}

		// During action, a person whose character is not connected to the train gets a grayed icon
		// and a disabled button.
		if (Game.IsAction && person.character != null && !person.character.IsConnectedToTrain)
		{
			if (btnItem != null)
			    {
				btnItem.interactable = false;
			}
			if (itemImage != null)
			{
				itemImage.material = gsMaterial;
			}
		}
	}
	
	void FillWeapon(Character character)
	{
		nuPersonEquipped.SetCharacter(character);
	}
	
	/// <summary>
	/// The inventory always shows the player's hero chest, whichever person is selected.
	/// </summary>
	void FillInventory(bool showPrices = false)
	{
		nuPersonInventory.SetContainer(Game.player.HeroChest, showPrices);
	}

    /// <summary>
    /// Clears the shared selection so the next opening chooses a weapon again in
    /// UpdateItemSelectionInfo.
    /// </summary>
    void OnDisable()
	{
		ItemUIController.Selected = null;
	}
}

/// <summary>
/// Dialog wrapper that finds its NUTeammate child, including an inactive one, when shown and
/// forwards the public calls to it; most forwarding methods do nothing before a teammate has been
/// found.
/// </summary>
public class NUTeammateDialog : NUDialog<NUTeammateDialog>
{
    NUTeammate _teammate;
    /// <summary>
    /// Sets the dialog's base caption from a localized game-logic key; UpdateInfo later replaces it
    /// with the person's name.
    /// </summary>
    protected override DialogCustomize Customize()
    {
        return new DialogCustomize("Mr. Wolfgang".Localize(ELCategory.GameLogic));
    }

    public Person GetActivePerson()
    {
        return _teammate.GetActivePerson();
    }

	public void EmulateOnPerkGainButtonClick()
	{
		if (_teammate != null)
		{
			_teammate.OnPerkButtonClicked();
		}
	}

    public void UpdateSkillsForActivePerson()
    {
        if (_teammate != null)
        {
            _teammate.UpdateSkillsForActivePerson();
        }
    }

    void Awake()
    {
    }

    /// <summary>
    /// A plain show always opens on the hero.
    /// </summary>
    public override void Show(bool isShow = true)
    {
        base.Show(isShow);
        _teammate = GetComponentInChildren<NUTeammate>(true);
        if (_teammate != null && isShow)
        {
            _teammate.UpdateInfo(Game.personPool.Hero());
        }        
    }

    /// <summary>
    /// Spawns the given person's character and sets the caption before filling the panel; a null
    /// person only shows the dialog.
    /// </summary>
    public void Show(Person person)
    {
		base.Show(true);
        if (person != null)
        {
            person.SpawnCharacter(false);
            Caption = UIHelper.LocalizedPersonName(person.Name);
            _teammate = GetComponentInChildren<NUTeammate>(true);
            if (_teammate != null)
            {
                _teammate.UpdateInfo(person);
            }
        }
    }

    /// <summary>
    /// Re-syncs the selected item after weapon slots change outside this panel.
    /// </summary>
    public void UpdateWeaponSlots()
    {
        if (_teammate != null)
        {
            _teammate.UpdateItemSelectionInfo();
        }
    }

    /// <summary>
    /// Clears the panel's person before the base close runs, so later clicks on heal or perk
    /// buttons return early.
    /// </summary>
    public override void OnCloseAction()
    {
        _teammate.UpdateInfo(null);
        base.OnCloseAction();
    }
}
