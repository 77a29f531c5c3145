/*
 * Wraps an NUMember panel in a dialog and adds the surrounding behaviour: caption, talk button,
 * perk button, station camera zoom and pausing in the action scene. Show stores the options and
 * calls UpdateInfo, which pushes the person into the NUMember and then narrows its inventory and
 * talk permissions. The pause state from before the first UpdateInfo is stored once, and
 * OnCloseAction uses it to decide whether to resume. The perk button is shown or hidden every
 * frame from the count of unspent levels.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NUMemberDialog : NUDialog<NUMemberDialog>
{
    public TextAssetRef defaultDialogData;
    public Button talkButton;
	public GameObject skillsHolder;

    private Button _perkButton;
    private TextAsset _dialogData;
    private Person _person;
    private NUMember _member;
    /// <summary>
    /// Records whether the game was already paused before this dialog paused it. It is valid only
    /// while _pauseStateStored is set.
    /// </summary>
    private bool _gameIsPausedBefore;
    private bool _pauseStateStored;
    private bool _cameraZoom;
    private bool _allowTeamInventory;
    private bool _allowTalk;

    void Awake()
    {
        var members = transform.GetComponentsInChildren<NUMember>(true);
        if (members != null && members.Length > 0)
        {
            _member = members[0];
        }

        _perkButton = transform.GetTransformInChildren("PerkButton").GetComponent<Button>();
    }

    /// <summary>
    /// Looks the person up by id. An unknown id gives null, which the other overload ignores.
    /// </summary>
    public void Show(int personUID, bool cameraZoom = true, bool allowTeamInventory = true, bool allowTalk = true)
    {
        Show(Game.personPool.PersonById(personUID), cameraZoom, allowTeamInventory, allowTalk);
    }

    public void Show(Person person, bool cameraZoom = true, bool allowTeamInventory = true, bool allowTalk = true)
    {
        if (person == null)
            return;

        // A person without a character gets one spawned, because every panel below reads the
        // character.
        if (person.character == null)
			person.character = person.SpawnCharacter(false);

        _cameraZoom = cameraZoom;
        _allowTeamInventory = allowTeamInventory;
        _allowTalk = allowTalk;
        _person = person;
        UpdateInfo();
        base.Show();
    }

    public void UpdateInfo()
    {
        CloseButtonShown = true;
        Character character = _person.character;

        SetDialogLocalizedCaption(UIHelper.LocalizedPersonName(character.Name));

        _dialogData = defaultDialogData.obj;
        if (_person.dialog != null)
        {
            _dialogData = _person.dialog.obj;
        }

        // Talk needs non-empty dialog text and a non-protagonist character, and it works only at a
        // station.
        var ibstBool = _dialogData != null && !string.IsNullOrEmpty(_dialogData.text) && !character.IsProtagonist && Game.IsStation;
        talkButton.interactable = ibstBool;

        // The "Left" part stays hidden until OnTalkButtonClicked opens it. OnStopChat hides it
        // again.
        transform.FindChild("Left").gameObject.SetActive(false);

        var members = transform.GetComponentsInChildren<NUMember>(true);
        if (members != null && members.Length > 0)
        {
            _member = members[0];
            // The member panel is set with everything allowed first, and then the two setters
            // apply this dialog's restrictions.
            _member.SetPerson(_person, false, true, true);
            _member.SetTeamInventoryAllowed(_allowTeamInventory);
            _member.SetTalkAllowed(_allowTalk);
        }

        // perk button
        if (_perkButton != null)
        {
            // Removing the listeners first keeps repeated UpdateInfo calls from adding the handler
            // more than once. The button starts hidden, and Update shows it when perks are
            // pending.
            _perkButton.onClick.RemoveAllListeners();
            _perkButton.onClick.AddListener(OnPerkButtonClick);
            _perkButton.gameObject.SetActive(false);
        }

        if (Game.IsStation && _cameraZoom)
            StationCameraController.ZoomInForConversation(_person.character.Position, false);

        if (Game.IsAction)
        {
            // Only the first UpdateInfo since the last close records the pause state. A later
            // call, such as one from prev/next, would otherwise record the pause set here as the
            // previous state.
            if (!_pauseStateStored)
            {
                _gameIsPausedBefore = Game.IsPaused;
                _pauseStateStored = true;
            }
            Game.Pause();
        }
    }

    public override void OnCloseAction()
    {
        NUInfoProvider.Listener = null;
        UIManager.instance.CharacterPanel.Deselect();
        var chestDlg = UIManager.instance.ChestDialog;
        chestDlg.OnCloseAction();

        // At a station the click visitor is reset and the camera zooms out. In the action scene
        // the game resumes only if it was not already paused before the dialog opened.
        if (Game.IsStation)
        {
            var clickVisitor = ClickVisitorHolder.CurrentClickVisitor as StationClickVisitor;
            if (clickVisitor != null)
                clickVisitor.Reset(false);

            StationCameraController.ZoomOut();
        }
        else if (Game.IsAction && !_gameIsPausedBefore)
        {
            Game.Resume(false);
        }

        _pauseStateStored = false;
        base.OnCloseAction();
    }

    public bool CameraZoomAllowed
    {
        get { return _cameraZoom; }
    }

    [UsedImplicitly]
    void Update()
    {
        // Uses the same threshold as NUMember's perk button and runs every frame while the dialog
        // is active.
        if (_person != null && _person.character != null && _person.character.IsOwnedByPlayer)
        {
            int unGainedLevelsCount = _person.character.Level - _person.character.GainLevel;
            _perkButton.gameObject.SetActive(
                unGainedLevelsCount >= BaseSpecialModifiers<SpecialModifiersSkills, SpecialModifiersSkillsContextHolder, SpecialModifiersSkillsContext>.Context.perkDistributionFrequenzy);
        }
    }

    [UsedImplicitly]
    public void OnTalkButtonClicked()
    {
        Dialog dialog = new Dialog(_dialogData);
        var chats = transform.GetComponentsInChildren<NUChat>(true);
        if (chats != null && chats.Length > 0)
        {
            NUChat chat = chats[0];
            chat.StopChatNotification += OnStopChat;
            chat.StartChat(dialog, _person); 
        }

        transform.FindChild("Left").gameObject.SetActive(true);
    }

    private void OnPerkButtonClick()
    {
        IPerk[] perkList = _person.character.GeneratePerkDistribution();
        if (UIManager.IsAlive)
        {
            UIManager.instance.ChoosePerkDialog.Show(_person.character, perkList, (result, perkIndex) =>
            {
                IPerk selectedPerk = perkList[perkIndex];
                _person.character.AddPerk(selectedPerk);

                Show(_person);
                // На случай, если закроется и тот и другой. И на случай выборов в станции. 
                UIManager.instance.MemberDialog.Show(_person);
            },
            () =>
            {
                if (_person.character.Level - _person.character.GainLevel >= SpecialModifiersSkills.Context.perkDistributionFrequenzy)
                {
                    OnPerkButtonClick();
                }
            });
        }
    }

    public void OnStopChat()
    {
        transform.FindChild("Left").gameObject.SetActive(false);
        // IF TRADE PERSON IS DEAD WE DO NOT HAVE A RIGHT TO TRADE WITH HIM
        if (!_person.character.IsOwnedByPlayer)
        {
            // When the character is not owned by the player, the dialog closes and dead persons
            // are refreshed.
            OnCloseAction();
            Game.personPool.UpdateDeadPersons();
        }
    }

    [UsedImplicitly]
    public void OnPrevButtonClicked()
    {
        // Neighbours come from the character panel, and a null result leaves the dialog unchanged.
        // Show(person) uses its defaults, so zoom, team inventory and talk are all re-enabled.
        Person person = UIManager.instance.CharacterPanel.PrevMember(_person);
        if (person == null)
            return;

        Show(person);
        if (Game.IsStation)
            StationCameraController.ZoomInForConversation(person.character.Position, true);
    }

    [UsedImplicitly]
    public void OnNextButtonClicked()
    {
        Person person = UIManager.instance.CharacterPanel.NextMember(_person);
        if (person == null)
            return;

        Show(person);
        if (Game.IsStation)
            StationCameraController.ZoomInForConversation(person.character.Position, true);
    }

    public void OnMainAblilityChanged()
    {
        var abilities = transform.GetComponentsInChildren<NUPersonAbilityPanel>(true);
        if (abilities != null && abilities.Length > 0)
        {
            abilities[0].SetCharacter(_person.character);
        }
    }
}
