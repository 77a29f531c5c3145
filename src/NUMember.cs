/*
 * Drives the panel for a single crew member. SetPerson hands the person and character to the first
 * sub-panel of each kind found among the children. It also sets up the inventory, the dialog text,
 * the tabs, the prev/next buttons, the selected weapon and the perk button. Prev/next walk the
 * team list in a circle, landing only on teammates beside the current one. Inside an
 * NUMemberDialog they re-show through that dialog, and anywhere else they call SetPerson directly.
 * Chat and perk selection both run in other components and call back here when they finish.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NUMember : NUBaseComponent
{
    public GameObject itemInfoHolder;
    public Toggle skillsToggle;
    public Toggle inventoryToggle;
    public Toggle talkToggle;
    public Button perkButton;
    public Button prevButton;
    public Button nextButton;
    /// <summary>
    /// Holds the dialog text used when the person has none of their own.
    /// </summary>
    public GameObject[] selections;
    public TextAssetRef defaultDialogData;

    private NUItemInfoComponent _infoComponent;
    /// <summary>
    /// Makes the tabs default to Skills only on the first SetPerson. Later calls keep whichever tab
    /// the user chose.
    /// </summary>
    private bool _togglesInited = false;

    private Person _person;
    private TextAsset _dialogData;
    private bool _showInventoryPrices;
    private bool _allowTeamInventory;
    private bool _allowTalk;

    /// <summary>
    /// A null person, or a person without a character, is ignored and the previous state is kept.
    /// Each sub-panel lookup includes inactive children and uses the first match only.
    /// </summary>
    public void SetPerson(Person person, bool showInventoryPrices = false, bool allowTeamInventory = true, bool allowTalk = true)
    {
        if (person == null || person.character == null)
        {
            return;
        }

        _allowTeamInventory = allowTeamInventory;
        _allowTalk = allowTalk;

        _person = person;
        _showInventoryPrices = showInventoryPrices;
        Character character = _person.character;

        var portraits = transform.GetComponentsInChildren<NUPersonPortrait>(true);
        if (portraits != null && portraits.Length > 0)
        {
            portraits[0].SetPerson(_person);
        }

        var personAttributes = transform.GetComponentsInChildren<NUPersonAttributes>(true);
        if (personAttributes != null && personAttributes.Length > 0)
        {
            personAttributes[0].SetCharacter(character);
        }

        var stats = transform.GetComponentsInChildren<NUPersonStats>(true);
        if (stats != null && stats.Length > 0)
        {
            stats[0].SetCharacter(character);
        }

        var equipped = transform.GetComponentsInChildren<NUPersonEquipped>(true);
        if (equipped != null && equipped.Length > 0)
        {
            equipped[0].SetCharacter(character, false);
        }

        var skills = transform.GetComponentsInChildren<NUPersonSkills>(true);
        if (skills != null && skills.Length > 0)
        {
            skills[0].SetPerson(_person);
        }

        NUItemInfoComponent[] icor = itemInfoHolder.GetComponentsInChildren<NUItemInfoComponent>(true);
        if (icor.Length > 0)
        {
            // When the holder contains no info component, _infoComponent keeps its earlier value.
            _infoComponent = icor[0];
        }

        var perks = transform.GetComponentsInChildren<NUPersonPerks>(true);
        if (perks != null && perks.Length > 0)
        {
            perks[0].SetCharacter(character);
        }

        var pIcon = transform.FindChild("Main/InventoryRow/NUPersonInventory").gameObject.GetComponent<NUPersonInventory>();
        if (pIcon != null)
        {
            // The inventory row always shows the player's HeroChest, not a container belonging to
            // the person.
            pIcon.SetContainer(Game.player.HeroChest, _showInventoryPrices, true, 10, 7);
        }

        // The person's own dialog replaces the default one when present.
        _dialogData = defaultDialogData.obj;
        if (_person.dialog != null)
        {
            _dialogData = _person.dialog.obj;
        }

        NUInfoProvider.Listener = _infoComponent;

        if (!_togglesInited)
        {
            _togglesInited = true;

            skillsToggle.isOn = true;
            inventoryToggle.isOn = false;
            talkToggle.isOn = false;
        }

        // Talk is usable only when it is allowed, the person is not the hero, and the dialog text
        // is non-empty.
        talkToggle.interactable = _allowTalk && person != Game.personPool.Hero() && _dialogData != null && !string.IsNullOrEmpty(_dialogData.text);
        inventoryToggle.interactable = _allowTeamInventory;
        // A Talk tab that can no longer be used falls back to Skills.
        if (!talkToggle.interactable && talkToggle.isOn)
        {
            skillsToggle.isOn = true;
            talkToggle.isOn = false;
        }

        // A Talk tab that stays on starts a chat with the newly set person.
        if (talkToggle.isOn)
            OnTalkButtonToggled(true);

        // Prev/next are disabled when no other teammate beside this one is reachable, or when the
        // person is under medical treatment.
        bool prevNextEnabled = (_nextTeammate(_person) != _person && !_person.IsOnMedicalTreatment);
        prevButton.interactable = prevNextEnabled;
        nextButton.interactable = prevNextEnabled;

        // A ranged weapon is selected in preference to a melee weapon. With neither, the selection
        // is cleared.
        if (_person.character.RangedWeapon != null)
        {
            ItemUIController.Selected = _person.character.RangedWeapon;
        }
        else if (_person.character.MeleeWeapon != null)
        {
            ItemUIController.Selected = _person.character.MeleeWeapon;
        }
        else
        {
            ItemUIController.Selected = null;
        }

        _updatePerkButton();
    }

    public void SetTeamInventoryAllowed(bool allowTeamInventory)
    {
        _allowTeamInventory = allowTeamInventory;
        inventoryToggle.interactable = allowTeamInventory;
        // When the Inventory tab is open and inventory becomes disallowed, the panel switches back
        // to Skills.
        if (inventoryToggle.isOn && !allowTeamInventory)
        {
            skillsToggle.isOn = true;
            talkToggle.isOn = false;
            inventoryToggle.isOn = false;
        }
    }

    public void SetTalkAllowed(bool allowTalk)
    {
        _allowTalk = allowTalk;
        talkToggle.interactable = allowTalk && _person != Game.personPool.Hero();
        if (talkToggle.isOn && !allowTalk)
        {
            skillsToggle.isOn = true;
            talkToggle.isOn = false;
            inventoryToggle.isOn = false;
        }
    }

    /// <summary>
    /// Shows the button once the unspent levels reach the perk frequency. For example, at Level 7
    /// with GainLevel 4 and a frequency of 3, 7 − 4 = 3 ≥ 3, so it is shown. For characters not
    /// owned by the player the button is left unchanged.
    /// </summary>
    private void _updatePerkButton()
    {
        if (_person != null && _person.character != null && _person.character.IsOwnedByPlayer)
        {
            int unGainedLevelsCount = _person.character.Level - _person.character.GainLevel;
            perkButton.gameObject.SetActive(unGainedLevelsCount >=
                                            BaseSpecialModifiers<SpecialModifiersSkills, SpecialModifiersSkillsContextHolder, SpecialModifiersSkillsContext>.Context.
                                                perkDistributionFrequenzy);
        }
    }
    
    public void OnMainAblilityChanged(Person person)
    {
        var abilities = transform.GetComponentsInChildren<NUPersonAbilityPanel>(true);
        if (abilities != null && abilities.Length > 0)
        {
            abilities[0].SetCharacter(person.character);
        }
    }

    /// <summary>
    /// Returns p when p is not in the team. Otherwise it steps forward, wrapping at the end, until
    /// it finds a teammate beside p or comes back to p. For example, in [A, B, C] with p = B, where
    /// C is not beside B and A is, it checks C, wraps to A and returns A. If no one qualifies, the
    /// result is p.
    /// </summary>
    private Person _nextTeammate(Person p)
    {
        int i = 0;
        var team = Game.personPool.Team();
        for (; i < team.Count; i++)
            if (team[i] == p)
                break;
        if (i >= team.Count)
            return p;

        do
        {
            if ((++i) == team.Count)
                i = 0;
        } while (team[i] != p && !team[i].IsBeside(p));

        return team[i];
    }
    /// <summary>
    /// Mirrors _nextTeammate but steps backward, wrapping from index 0 to the last index.
    /// </summary>
    private Person _prevTeammate(Person p)
    {
        int i = 0;
        var team = Game.personPool.Team();
        for (; i < team.Count; i++)
            if (team[i] == p)
                break;
        if (i >= team.Count)
            return p;

        do
        {
            if ((--i) < 0)
                i = team.Count - 1;
        } while (team[i] != p && !team[i].IsBeside(p));

        return team[i];
    }

    [UsedImplicitly]
    public void OnPrevButtonClicked()
    {
        Person person = null;
        person = _prevTeammate(_person);
        // A result equal to the current person means no one else is reachable.
        if (person == _person)
            return;

        // Inside a member dialog the switch goes through that dialog so its camera and pause
        // handling run. The current zoom and permissions are kept.
        var nuMemberDialog = _fatherDialog() as NUMemberDialog;
        if (nuMemberDialog != null)
        {
            nuMemberDialog.Show(person, nuMemberDialog.CameraZoomAllowed, _allowTeamInventory, _allowTalk);
        }
        else
        {
            SetPerson(person, _showInventoryPrices, _allowTeamInventory, _allowTalk);
        }
    }

    [UsedImplicitly]
    public void OnNextButtonClicked()
    {
        Person person = null;
        person = _nextTeammate(_person);
        if (person == _person)
            return;

        var nuMemberDialog = _fatherDialog() as NUMemberDialog;
        if (nuMemberDialog != null)
        {
            nuMemberDialog.Show(person, nuMemberDialog.CameraZoomAllowed, _allowTeamInventory, _allowTalk);
        }
        else
        {
            SetPerson(person, _showInventoryPrices, _allowTeamInventory, _allowTalk);
        }
    }

    [UsedImplicitly]
    public void OnTalkButtonToggled(bool on)
    {
        // Turning the tab off does nothing here. Turning it on with non-empty dialog text starts a
        // chat with this person in the first NUChat, and OnStopChat is called when it ends.
        if (on && _dialogData != null && !string.IsNullOrEmpty(_dialogData.text))
        {
            Dialog dialog = new Dialog(_dialogData);
            var chats = transform.GetComponentsInChildren<NUChat>(true);
            if (chats != null && chats.Length > 0)
            {
                NUChat chat = chats[0];
                chat.StopChatNotification += OnStopChat;
                chat.StartChat(dialog, _person); 
            }
        }
    }

    [UsedImplicitly]
    public void OnPerkButtonClicked()
    {
        IPerk[] perkList = _person.character.GeneratePerkDistribution();
        if (UIManager.IsAlive)
        {
            // perkIndex indexes perkList. After a perk is added, the panel is refreshed with
            // prices off and team inventory and talk allowed, and the portrait is updated.
            UIManager.instance.ChoosePerkDialog.Show( _person.character, perkList, (result, perkIndex) =>
            {
                IPerk selectedPerk = perkList[perkIndex];
                _person.character.AddPerk(selectedPerk);
                SetPerson(_person, false, true, true);
                UIManager.instance.CharacterPanel.UpdatePortrait(_person);
            },
            () =>
            {
                // After the perk dialog closes, it reopens while enough levels remain unspent for
                // another perk, so several pending perks are picked one after another.
                if (_person.character.Level - _person.character.GainLevel >= SpecialModifiersSkills.Context.perkDistributionFrequenzy)
                {
                    OnPerkButtonClicked();
                }
                
            });
        }
    }

    /// <summary>
    /// Walks up from the parent, not from this object, and returns the first NUDialogBase found, or
    /// null at the root.
    /// </summary>
    private NUDialogBase _fatherDialog()
    {
        var parentTransform = transform.parent;
        NUDialogBase fatherDialog = parentTransform.GetComponent<NUDialogBase>();
        while (parentTransform != null && fatherDialog == null)
        {
            parentTransform = parentTransform.parent;
            if (parentTransform != null)
            {
                fatherDialog = parentTransform.GetComponent<NUDialogBase>();
            }
        }
        return fatherDialog;
    }

    public void OnStopChat()
    {
        // IF TRADE PERSON IS DEAD WE DO NOT HAVE A RIGHT TO TRADE WITH HIM
        if (!_person.IsTeammate)
        {
            if (_nextTeammate(_person) != _person)
                OnNextButtonClicked();
            else
            {
                var memberDialog = _fatherDialog() as NUMemberDialog;
                if(memberDialog != null)
                    memberDialog.OnCloseAction();
            }
            Game.personPool.UpdateDeadPersons();
            if (UIManager.instance.PlayerStaff.IsActive)
                UIManager.instance.PlayerStaff.UpdateInfo();
        }
    }
}
