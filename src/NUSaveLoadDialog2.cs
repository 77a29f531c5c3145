/*
 * Builds and drives the save, load and continue-from-victory dialog. Each rebuild destroys the
 * previous entries, reads every game's slots from SaveGameProvider.Slots(), and drops or keeps
 * each one through _scanSlot according to the mode and its save type. The kept slots become UI
 * rows sorted newest first, either as one flat list (_updateSlots) or grouped per game
 * (_updateSlotsWithGames). The grouped view is used when the session debug flag is on and the
 * dropdown shows entry 0. A toggle change sets _current, and the main button, Enter or a double
 * click then saves into it or loads it. Show must run first so that _mode and the callback are set
 * before the list is built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// <para>Нюансы:</para>
/// <para>Mode.Load: 1) список строится так, чтобы последний сейв – в самом верху списка.</para>
/// </summary>
public class NUSaveLoadDialog2 : NUDialog<NUSaveLoadDialog2>
{
	/// <summary>
	/// Upper bound on listed saves: in Save mode the empty "free" slot is offered only while the
	/// list, or the current game's group, holds fewer entries than this.
	/// </summary>
	public static int MaxNumberOfSlots = 50;

	/// <summary>
	/// Number of rows the scroll area shows at once; _ensureVisible scrolls only when there are
	/// more than this.
	/// </summary>
	public static int VisibleSlots = 5;

	public Button actionButton;

	public Button deleteButton;	

	public GameObject gameTemplate;
	public GameObject gameNameObj;
	public GameObject dlcHeaderObj;

	public Dropdown gameName;
	/// <summary>
	/// Game ids that line up index for index with the dropdown options and with _gameNames; index 0
	/// is "All Games" with an empty id.
	/// </summary>
	private List<string> _gameIds = new List<string>();
	private List<string> _gameNames = new List<string>();
	/// <summary>
	/// Dropdown selection; -1 means not yet resolved, 0 means all games grouped, and a higher value
	/// filters the flat list to _gameIds[index].
	/// </summary>
	int _currentGameIdx = -1;

	public SaveLoadSlot template;
	/// <summary>
	/// Slot whose toggle is on; null disables the action button, and a non-null slot with a null
	/// .slot is the unsaved free slot.
	/// </summary>
	private SaveLoadSlot _current;
	/// <summary>
	/// Previous click target, so a double click counts only when both clicks hit the same slot.
	/// </summary>
	private SaveLoadSlot _lastClicked;
	protected float _lastTimeCkicked;

	public enum EMode
	{
		Load,
		Save,
		ContinueFromVictory
	}

	private static string DebugColor = "#EE5555";

	private EMode _mode;

	/// <summary>
	/// Flat-view rows, kept ordered newest first so each list index matches the row's sibling
	/// position minus two.
	/// </summary>
	private readonly List<SaveLoadSlot> _slots = new List<SaveLoadSlot>();

	/// <summary>
	/// Grouped-view sections, ordered by the write time of each section's newest slot.
	/// </summary>
	private readonly List<GameSection> _games = new List<GameSection>();

	/// <summary>
	/// Receives (false, 0) on close, (true, 1) after a save and (true, 2) before a load.
	/// </summary>
	private DialogResultInt CallBackResult { get; set; }

	public void Awake()
	{
		if (SpecialModifiersDebugFlags.Context.visibleGameSessions)
		{
			gameNameObj.SetActive(true);
		}

		// With -1, the next _updateButtons picks the dropdown entry whose id equals
		// Options.CurrentGameGuid instead of keeping an older choice.
		_currentGameIdx = -1; // force refresh :/
		_updateButtons();
	}


    /// <summary>
    /// Clones the hidden template next to itself so it lands in the same container. A non-null path
    /// stamps the file's write time into systime, which both views sort by. A null path, as used
    /// for the free slot, leaves systime unset.
    /// </summary>
    private SaveLoadSlot _createSlot(string path)
    {
        SaveLoadSlot slot = Instantiate(template);
        slot.gameObject.SetActive(true);

        // we have to parent it manually, Unity UI can't do this automatically
        slot.transform.SetParent(template.transform.parent);
	    // Reparenting can change the clone's scale, so it is reset to 1.
	    slot.transform.localScale = Vector3.one; 


		slot.toggle.interactable = true;

        if (path != null)
        {
            var time = File.GetLastWriteTime(path);
            slot.systime = time;
	        slot.systemInfo.text  = UIHelper.HoursToString(time.TimeOfDay, true) + ", " + UIHelper.DateToString(time);
        }


        slot.dialog = this;

        return slot;
    }

	/// <summary>
	/// Returns null for slots the current mode must not list. Victory needs ContinueFromVictory
	/// with DLC1 enabled, and DLC1Victory needs ContinueFromVictory with DLC2 enabled. Current and
	/// Quick appear only in Load, User is hidden only in ContinueFromVictory, and MenuAndCrash
	/// needs the session debug flag. Types not named here, such as Auto, pass in every mode.
	/// </summary>
	private SaveLoadSlot _scanSlot(SaveGameProvider.Slot s)
    {
		switch(s.type)
		{
		case ESaveType.Victory:
			if(_mode != EMode.ContinueFromVictory || SpecialModifiers.Context.enableDLC1 == false)
				return null;
			break;
		case ESaveType.DLC1Victory:
			if(_mode != EMode.ContinueFromVictory || SpecialModifiers.Context.enableDLC2 == false)
				return null;
			break;
		case ESaveType.Current:
		case ESaveType.Quick:
			if(_mode != EMode.Load)
				return null;
			break;
		case ESaveType.User:
			if(_mode == EMode.ContinueFromVictory)
				return null;
			break;
		case ESaveType.MenuAndCrash:
			if(SpecialModifiersDebugFlags.Context.visibleGameSessions == false)
                return null;
			break;
		}

		// Missing save data or an empty station caption marks the slot as corrupted; an empty
		// SimpleSaveData stands in so the code below can read its fields.
		bool error = false;
		string path = s.Path;

        SimpleSaveData ssd = s.ssd;
        if (ssd == null || string.IsNullOrEmpty(ssd.stationCaption))
        {
            ssd = new SimpleSaveData();
            error = true;
        }

        SaveLoadSlot slot = _createSlot(path);
        slot.slot = s;

        // The screenshot is applied and wrapped in a centre-pivot sprite covering the whole
        // texture; without one the image keeps the template's look.
        var tex = ssd.screen == null ? null : ssd.screen.GetTexture();
		if(tex != null)
		{
			tex.Apply();

			slot.image.color = Color.white;

			slot.image.sprite = UnityEngine.Sprite.Create(tex, new UnityEngine.Rect(0, 0, tex.width, tex.height), new UnityEngine.Vector2(.5f, .5f));
		}

		if(error)
		{
			slot.info.text = "<color=" + DebugColor + ">" + "Corrupted".Localize () + "</color>\n";
		}
		else
		{
			slot.sceneName = ssd.sceneName;

			// gameTime holds a DateTime in binary form, so the row shows in-game date and time,
			// while systemInfo shows the file's write time.
			var time = DateTime.FromBinary(ssd.gameTime);
			slot.info.text = ssd.stationCaption;
			slot.info2.text  = UIHelper.DateToString(time) + ", " + UIHelper.HoursToString(time.TimeOfDay, true);
		}

		// system info
		var sessionName = (ssd.gameProgress == EGameProgress.PlayingSandbox ? "NG_FreeGame" : "NG_Campaign").Localize ();
		// Only Quick, Auto and Victory get an event label. For example, a quick save in a campaign
		// shows the localized "Campaign, Quick-saved", and a user save shows only the session
		// name.
		var eventName = s.type == ESaveType.User? null : s.type == ESaveType.Quick? "Quick-saved" : s.type == ESaveType.Auto? "Auto-saved" : s.type == ESaveType.Victory? "Victory" : null;
		if(!string.IsNullOrEmpty(eventName))
			eventName = eventName.Localize ();
		var systemInfo = sessionName + (eventName == null? string.Empty : ", " + eventName);

		slot.systemInfo2.text = systemInfo;

		if (error)
        {
            slot.cannotLoadReason = "Save file is corrupted".Localize();
        }
        else
        {
            // A null reason means the slot can be loaded; OnMainButtonPressed refuses any slot
            // with a non-null reason.
            slot.cannotLoadReason = SaveGameProvider.IsCorrectSaveData(ssd);
        }
        return slot;
    }

	/// <summary>
	/// Produces the station caption followed by the player's money in brackets, e.g. "Caption
	/// (1,000)"; used as the default name for a new save.
	/// </summary>
	public static string DefaultSlotDesc()
	{
		string slotDesc = Game.wmNodeManager.CurrentStationCaption.Localize(ELCategory.Name) + " (" +  UIHelper.MoneyToString(Game.player.Money, true, false, false);

		slotDesc += ")";

        return slotDesc;
	}

	/// <summary>
	/// Grouped view only when the debug flag is on and "All Games" is chosen; otherwise the flat
	/// list, filtered when a single game is chosen.
	/// </summary>
	private void _updateScrollArea()
	{
		if (SpecialModifiersDebugFlags.Context.visibleGameSessions && _currentGameIdx == 0)
		{
			_updateSlotsWithGames();
		}
		else
		{
			_updateSlots();
		}
	}
    /// <summary>
    /// Rebuilds the flat list. Both kinds of old rows are destroyed because the previous build may
    /// have used the other layout. Selection and buttons are reset before the new rows are made.
    /// </summary>
    private void _updateSlots()
    {
		// clean games
		foreach(var gs in _games)
		{
			Destroy(gs.obj);
		}
		_games.Clear();

		foreach (SaveLoadSlot slot in _slots)
        {
            Destroy(slot.gameObject);
		}
        _slots.Clear();

        _current = _lastClicked = null;
        actionButton.interactable = false;
        deleteButton.interactable = false;


		SaveLoadSlot lastSlot = null;

	    // Tracks the newest write time seen; only saves newer than the timeline start can become
	    // the preselected slot.
	    var lt = GameTimeLine.startDate;
        foreach (var kvGame in SaveGameProvider.Slots())
        {
			// With a specific game chosen (index above 0), only that game's saves are listed; -1
			// and 0 list every game.
			if(SpecialModifiersDebugFlags.Context.visibleGameSessions && _currentGameIdx > 0 && kvGame.Key != _gameIds[_currentGameIdx])
				continue;

			foreach(var s in kvGame.Value)
			{
	            SaveLoadSlot slot = _scanSlot(s);

	            if (slot == null)
	                continue;

	            var sst = slot.systime;

	            // In Load mode the most recently written save is preselected, so the latest save
	            // sits at the top and is already chosen.
	            if(_mode == EMode.Load)
	            {
	                if (lt < sst)
	                {
	                    lt = sst;
	                    lastSlot = slot;
	                }
	            }

	            bool slotWasPlaced = false;

	            // Insertion sort, newest first: the slot goes before the first older entry. For
	            // example, with rows written at 12:00 and 10:00, an 11:00 slot is inserted at
	            // index 1.
	            for (int i = 0; i < _slots.Count; i++)
	            {
	                var ss = _slots[i];

	                if (slot.systime > ss.systime)
	                {
	                    // Sibling positions are offset by two so the first two children of the
	                    // container stay ahead of the slot rows.
	                    slot.transform.SetSiblingIndex(i + 2);
	                    _slots.Insert(i, slot);

	                    slotWasPlaced = true;

	                    break;
	                }
	            }

				if(!slotWasPlaced)
	            {
	                slot.transform.SetSiblingIndex(_slots.Count + 2);
	                _slots.Add(slot);
	            }
	        }
        }

        // Save game mode. Create "free slot"
        bool createFreeChoise = (_mode == EMode.Save) && (_slots.Count < MaxNumberOfSlots);
        // Saving with room left adds an empty slot whose name field holds DefaultSlotDesc(); it
        // takes index 0 and becomes the selection.
        if (createFreeChoise)
        {
            SaveLoadSlot freeChoise = _createSlot(null);

            freeChoise.info.text = string.Empty;
            freeChoise.info2.text = string.Empty;

			freeChoise.systemInfo.text = string.Empty;
			freeChoise.systemInfo2.text = string.Empty;

			// The free slot swaps its screenshot area for the name input.
			freeChoise.transform.FindChild("FreeSlot").gameObject.SetActive(true);
            freeChoise.transform.FindChild("ScreenShot").gameObject.SetActive(false);

            InputField nameInput = freeChoise.transform.FindChild("FreeSlot/Input").GetComponent<InputField>();
            nameInput.text = DefaultSlotDesc();

            lastSlot = freeChoise;

			_slots.Insert(0, freeChoise);
            freeChoise.transform.SetSiblingIndex(2);
		}

		// Outside Load mode, or when no save is newer than the timeline start, the top row is
		// selected instead.
		if(lastSlot == null && _slots.Count > 0)
			lastSlot = _slots[0];

        if (lastSlot != null)
        {
			// Turning the toggle on goes through OnSelectionChanged, which sets _current and
			// enables the action button.
			lastSlot.toggle.isOn = true;

			ScrollRect scroll = transform.FindChild("ScrollArea").GetComponent<ScrollRect>();
            // A normalized position of 1 scrolls to the top, where the selected newest or free
            // slot sits.
            scroll.verticalNormalizedPosition = 1f;
        }

        // Runs last so the button captions and the delete state reflect the selection made above.
        _updateButtons();
    }
	/// <summary>
	/// Grouped rebuild: one section per game key from SaveGameProvider.Slots(), each section sorted
	/// newest first, then the sections are sorted by their newest slot. The section of the running
	/// game is pinned on top when it holds the free slot.
	/// </summary>
	private void _updateSlotsWithGames()
	{
		// clean games
		foreach(var gs in _games)
		{
			Destroy(gs.obj);
		}
		_games.Clear();

		foreach (SaveLoadSlot slot in _slots)
        {
            Destroy(slot.gameObject);
		}
        _slots.Clear();

        _current = _lastClicked = null;
        actionButton.interactable = false;
        deleteButton.interactable = false;


		SaveLoadSlot lastSlot = null;

	    var lt = GameTimeLine.startDate;
		// Remembers the section that received the free slot so it can be moved to the top after
		// sorting.
		GameSection freeChoiceContainer  = null;
        foreach (var kvGame in SaveGameProvider.Slots())
        {
			// create GameSection
			var go = Instantiate<GameObject> (gameTemplate);
	        go.gameObject.SetActive(true);
	        go.transform.SetParent(gameTemplate.transform.parent);
	        go.transform.localScale = Vector3.one; 

			// The section title comes from the template until a listed slot with a game name, or
			// the free slot, replaces it.
			var gs = new GameSection
			{
				obj = go,
				guid = kvGame.Key,
				name = go.transform.FindChild("Name").GetComponent<Text>(),
				listObj = go.transform.FindChild("List").gameObject,
				slots = new List<SaveLoadSlot>()
			};

			// scan slots
			foreach(var s in kvGame.Value)
			{
	            SaveLoadSlot slot = _scanSlot(s);

	            if (slot == null)
	                continue;

				// Each slot with a game name overwrites the title, so the section shows the name
				// from the last such slot scanned.
				if(s.ssd != null && !string.IsNullOrEmpty(s.ssd.gameName))
				{
					gs.name.text = s.ssd.gameName;
				}

	            var sst = slot.systime;

	            if(_mode == EMode.Load)
	            {
	                if (lt < sst)
	                {
	                    lt = sst;
	                    lastSlot = slot;
	                }
	            }

	            // sort in active group
				slot.transform.SetParent(gs.listObj.transform);
	            // Same newest-first insertion as the flat list, but positions inside the section's
	            // own list need no offset.
	            bool slotWasPlaced = false;
	            for (int i = 0; i < gs.slots.Count; i++)
	            {
	                var ss = gs.slots[i];

	                if (slot.systime > ss.systime)
	                {
	                    slot.transform.SetSiblingIndex(i);
	                    gs.slots.Insert(i, slot);

	                    slotWasPlaced = true;

	                    break;
	                }
	            }
	            if(!slotWasPlaced)
	            {
	                slot.transform.SetSiblingIndex(gs.slots.Count );
	                gs.slots.Add(slot);
	            }
	        }

	        // Save game mode. Create "free slot"
			var createFreeChoise = (_mode == EMode.Save) && gs.guid == Game.Instance.gameGuid && (gs.slots.Count < MaxNumberOfSlots);
	        // The free slot goes only into the section whose key matches the running game's id, so
	        // it appears only when Slots() returns that key.
	        if (createFreeChoise)
	        {
				freeChoiceContainer = gs;

				gs.name.text = Game.Instance.gameName;

	            SaveLoadSlot freeChoise = _createSlot(null);

	            freeChoise.info.text = string.Empty;
	            freeChoise.info2.text = string.Empty;

				freeChoise.systemInfo.text = string.Empty;
				freeChoise.systemInfo2.text = string.Empty;

				freeChoise.transform.FindChild("FreeSlot").gameObject.SetActive(true);
	            freeChoise.transform.FindChild("ScreenShot").gameObject.SetActive(false);

	            InputField nameInput = freeChoise.transform.FindChild("FreeSlot/Input").GetComponent<InputField>();
	            nameInput.text = DefaultSlotDesc();

	            lastSlot = freeChoise;

				// The free slot is placed first in its section and is preselected, overriding any
				// Load-mode choice.
				gs.slots.Insert(0, freeChoise);
				freeChoise.transform.SetParent(gs.listObj.transform);
	            freeChoise.transform.SetSiblingIndex(0);
			}

			// Only the first section that has slots can set this fallback, because later sections
			// see lastSlot already set.
			if(lastSlot == null && gs.slots.Count > 0)
				lastSlot = gs.slots[0];

			// remove empty games
			if (gs.slots.Count == 0 && !createFreeChoise)
			{
				// Sections with nothing listed are dropped before sorting, so they never reach
				// _games.
				Destroy(gs.obj);
				continue;
			}

			// sort games
			bool objWasPlaced = false;
            // A section goes before the first existing section whose newest slot is older; ties
            // and empty sections fall through to the end.
            for (int i = 0; i < _games.Count; i++)
            {
                var g = _games[i];

                if (gs.slots.Count > 0 && g.slots.Count > 0 && gs.slots[0].systime > g.slots[0].systime)
                {
                    // Section positions also start two children in, matching the flat layout.
                    go.transform.SetSiblingIndex(i + 2);
                    _games.Insert(i, gs);

                    objWasPlaced = true;

                    break;
                }
            }
			if(!objWasPlaced)
            {
                go.transform.SetSiblingIndex(_games.Count + 2);
                _games.Add(gs);
            }
        }

        if (lastSlot != null)
        {
			lastSlot.toggle.isOn = true;

			ScrollRect scroll = transform.FindChild("ScrollArea").GetComponent<ScrollRect>();
            scroll.verticalNormalizedPosition = 1f;
        }

		// put active / free slot container on top
		if(freeChoiceContainer != null)
		{
			// Moving the free-slot section to child index 2 puts it first after the two leading
			// children, whatever its sort position.
			freeChoiceContainer.obj.transform.SetSiblingIndex(2);
		}

        _updateButtons();
	}
	/// <summary>
	/// Entry point: sets mode, callback, caption and DLC header, then builds the list before the
	/// dialog becomes visible.
	/// </summary>
	public void Show(EMode mode, DialogResultInt callBackResult = null)
    {
        _mode = mode;
        CallBackResult = callBackResult;

	    SetDialogLocalizedCaption(_mode == EMode.Load ? "Load Game".Localize() : _mode == EMode.ContinueFromVictory ? "Play DLC Game".Localize(ELCategory.DLC1) : "Save Game".Localize());

		dlcHeaderObj.SetActive(_mode == EMode.ContinueFromVictory);
        _updateScrollArea();

        Show();
    }

    public void OnDeleteButtonPressed()
    {
        OnDeleteButtonPressed(_current);
    }

    /// <summary>
    /// Asks for confirmation and deletes only when the dialog reports yes with value 1; a null
    /// argument falls back to the current selection. The chosen slot is captured by the callback,
    /// so a later selection change does not affect which slot is freed.
    /// </summary>
    public void OnDeleteButtonPressed(SaveLoadSlot slot)
    {
        if (slot == null)
        {
            slot = _current;
        }

      	UIManager.instance.InfoDialog.Show("Attention".Localize(),
				"Saved Game Removal".Localize(),
            "Are you sure you want to delete saved game in this slot?".Localize() + "\n\n" + slot.info.text + "\n",
            "Delete".Localize(),
			"Cancel".Localize(), null,
            new DialogResultInt((bool yes, int value) =>
            {
                if (yes && value == 1)
                {
                    SaveGameProvider.FreeSlot(slot.slot);
                    // Rebuilding drops the deleted row and resets the selection.
                    _updateScrollArea();
                }
            }));
    }

    /// <summary>
    /// Sets the action caption from mode and selection: "Overwrite" for an existing save, "Save"
    /// for the free slot, and "Load" in both other modes. With the debug flag on it also rebuilds
    /// the game dropdown.
    /// </summary>
    private void _updateButtons()
    {
		var text = actionButton.transform.FindChild("Text").GetComponent<Text>();

        if (_mode == EMode.Save)
        {
            if (_current != null && _current.slot != null)
            {
				var converter = UIHelper.FindConverterForSystemLocalize(ELCategory.UGUI, text);
				if (converter != null)
				{
					converter.SetCaption("Overwrite");
				}
            }
            else
            {
				var converter = UIHelper.FindConverterForSystemLocalize(ELCategory.UGUI, text);
				if (converter != null)
				{
				    converter.SetCaption("Save");
				}
            }
        }
        else
        {
			var converter = UIHelper.FindConverterForSystemLocalize(ELCategory.UGUI, text);
			if (converter != null)
		    {
		        converter.SetCaption("Load");
		    }
        }

        // Delete is allowed only for rows backed by an existing save, never for the free slot.
        deleteButton.interactable = (_current != null && _current.slot != null);

		if(SpecialModifiersDebugFlags.Context.visibleGameSessions)
		{
			// build list of options
			_gameIds.Clear();
			_gameNames.Clear();
			_gameNames.Add("All Games");
			_gameIds.Add(string.Empty);

			foreach (var kvGame in SaveGameProvider.Slots())
			{
				// Games with no slots, or whose first slot has no save data, get no dropdown
				// entry, so indexes after them shift.
				if(kvGame.Value.Count <= 0 || kvGame.Value[0].ssd == null)
					continue;

				_gameIds.Add(kvGame.Key);
				_gameNames.Add(kvGame.Value[0].ssd.gameName);

				// Resolves -1 once to the running game's entry; a resolved index is kept even if
				// the list order changes.
				if(_currentGameIdx == -1 && kvGame.Key == Options.CurrentGameGuid)
				{
					_currentGameIdx = _gameIds.Count - 1;
				}
			}
			gameName.ClearOptions();

			List<Dropdown.OptionData> data = new List<Dropdown.OptionData>();
			for(int i = 0; i < _gameIds.Count; i ++)
			{
				data.Add(new Dropdown.OptionData(_gameNames[i]));
			}

			gameName.AddOptions(data);

			// While still unresolved, the dropdown shows "All Games".
			gameName.value = _currentGameIdx == -1 ? 0 : _currentGameIdx;
			gameName.RefreshShownValue();
		}
    }

    /// <summary>
    /// Handles both toggle on and off; turning another toggle off clears _current only if it was
    /// that slot.
    /// </summary>
    public void OnSelectionChanged(SaveLoadSlot slot)
    {
        if (slot.toggle.isOn)
            _current = slot;
        else if (_current == slot)
            _current = null;

        actionButton.interactable = (_current != null);
        _updateButtons();
    }

    public void OnSlotClicked(SaveLoadSlot slot)
    {
        // A double click on the same slot runs the main action as if the button were pressed; the
        // stored click time is zeroed afterwards.
        if (UIHelper.IsDoubleClick(ref _lastTimeCkicked) &&
            _lastClicked == slot)
        {
            _lastClicked = null;
            _lastTimeCkicked = 0;
            OnMainButtonPressed();
        }

        _lastClicked = slot;
    }

    public void OnStringEntered(string slotName)
    {
    }

    /// <summary>
    /// Writes into the selected slot. The free slot has no provider slot, so a new User slot is
    /// allocated for the running game first. The list is then rebuilt, the caller notified with
    /// (true, 1) and the dialog hidden.
    /// </summary>
    private void _save(string userInfo = null)
    {
        SaveGameProvider.Slot slot = _current.slot;

        if (slot == null)
        {
            slot = SaveGameProvider.AllocateSlot(Game.Instance.gameGuid, ESaveType.User);
        }

        Game.player.SaveProgress(slot, true, userInfo);

        if (SpecialModifiersDebugFlags.Context.CopyPathSaveFileToClipboard)
        {
            SavePathToClipBoard();
        }

        // check "user info"
        if (userInfo != null && slot.ssd != null)
        {
            // The entered description is copied onto the slot's save data before the rebuild, so
            // the new row shows it as its caption.
            slot.ssd.stationCaption = userInfo;
        }


        _updateScrollArea();

        // to send action buttonpress
        if (CallBackResult != null)
        {
            CallBackResult(true, 1);
        }

        base.Show(false);

        UIManager.instance.InfoPanel.AddText("Game saved".Localize(ELCategory.UGUI), false);
    }

    /// <summary>
    /// Save mode asks for a description first and saves only if that dialog is confirmed. Load mode
    /// refuses slots with a cannotLoadReason, then closes, notifies and starts loading the slot's
    /// scene.
    /// </summary>
    public void OnMainButtonPressed()
    {
        // safety checks
        if (_current == null)
            return;

        if (_mode == EMode.Save)
        {
            // save
            bool overwrite = _current.slot != null;
            string title = overwrite ? "Overwrite Saved Game".Localize() : "Save Game".Localize();
            string messageText = "Please enter short description for this slot and confirm save".Localize();
            // Overwriting offers the existing caption as default text; a new save offers
            // DefaultSlotDesc().
            string defaultText = overwrite ? _current.info.text : DefaultSlotDesc();

            UIManager.instance.GetTextDialog.Show(title, defaultText,
                (bool result, string text) =>
                {
                    if (!result) return;

                    _save(text);
                }, null, messageText, overwrite ? "Overwrite".Localize() : "Save".Localize());
        }
        else
        {
            // load

            if (_current.cannotLoadReason != null)
            {
				// The stored reason is localized here and the load is abandoned.
				UIManager.instance.InfoDialog.Show("Attention".Localize(), null, "\n" + _current.cannotLoadReason.Localize() + "\n", "Continue".Localize(), null, null, null);
                return;
            }

            // deactivate top scene object
            base.OnCloseAction();
            // The base close is called instead of this class's override, so the caller does not
            // get the (false, 0) cancel before the (true, 2) load. Raycasters on the active
            // scene's root objects are disabled so its UI takes no clicks while the load runs.
            var arr = SceneManager.GetActiveScene().GetRootGameObjects();
            foreach (var go in arr)
            {
                var cu = go.GetComponent<GraphicRaycaster>();
                if (cu != null)
                {
                    cu.enabled = false;
                }
            }

            // callback
            if (CallBackResult != null)
            {
                CallBackResult(true, 2); // Load
            }

            var sceneName = _current.sceneName;
            if (string.IsNullOrEmpty(sceneName))
            {
                // Saves without a scene name load the world map scene.
                sceneName = SpecialModifiers.Context.WorldMapSceneName;
            }

            NUScreenLoader.LoadScene(sceneName, _current.slot);
        }
    }

    /// <summary>
    /// Any close that goes through this override counts as a cancel for the caller.
    /// </summary>
    public override void OnCloseAction()
    {
        if (CallBackResult != null)
        {
            CallBackResult(false, 0);
        }
        base.OnCloseAction();
    }


    /// <summary>
    /// Copies the last save path to the system clipboard and, when the UI exists and the message
    /// flag is on, reports it in the info panel.
    /// </summary>
    private static void SavePathToClipBoard()
    {
        GUIUtility.systemCopyBuffer = SaveGameProvider.LastSavePath;

        if (UIManager.IsAlive == false || !SpecialModifiersDebugFlags.Context.ShowMessageCopyToClipboard)
            return;

        var sb = new StringBuilder();
        sb.AppendLine("Path to save file was copied to clipboard");
        sb.Append(SaveGameProvider.LastSavePath);

        UIManager.instance.InfoPanel.AddText(sb.ToString(), false);
    }

    [UsedImplicitly]
    private void Update()
    {
        // Enter on either keyboard or keypad acts like the main button; OnMainButtonPressed
        // returns at once when nothing is selected.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            OnMainButtonPressed();
        }
    }

    /// <summary>
    /// Scrolls just enough to bring a row into view. The normalized position runs from 1 at the top
    /// to 0 at the bottom, over countHidden steps.
    /// </summary>
    private void _ensureVisible(SaveLoadSlot slot)
    {
        ScrollRect scroll = transform.FindChild("ScrollArea").GetComponent<ScrollRect>();
        // Child 0 of the content is not a row, so indexes and counts are shifted by one.
        int index = slot.transform.GetSiblingIndex() - 1; // first is text
        int count = scroll.content.transform.childCount - 1; // first is text

        if (index < 0 || count <= VisibleSlots)
            return;

        // For example, with 10 rows and 5 visible, 5 rows are hidden; position 1 gives offset 5
        // and visBegin 0, so rows 0 to 4 show.
        int countHidden = count - VisibleSlots;

        float offset = scroll.verticalNormalizedPosition * countHidden;
        float visBegin = countHidden - offset;

        // A row above the view becomes the first visible row. From position 0.4 (rows 3 to 7), row
        // 1 gives (5 - 1) / 5 = 0.8.
        if (index < Mathf.CeilToInt(visBegin))
        {
            visBegin = index;
            float newPos = (countHidden - visBegin) / countHidden;
            scroll.verticalNormalizedPosition = newPos;
        }
        else if (index >= Mathf.FloorToInt(count - offset))
        {
            // A row below the view becomes the last visible row. From position 1, row 7 gives
            // offset 10 - 7 - 1 = 2 and a position of 0.4, showing rows 3 to 7.
            offset = count - index - 1;
            float newPos = offset / countHidden;
            scroll.verticalNormalizedPosition = newPos;
        }
    }

    /// <summary>
    /// Dropdown handler; index 0 rebuilds grouped, and any other index rebuilds the flat list
    /// filtered to that game.
    /// </summary>
    public void OnGameChanged(int idx)
    {
		_currentGameIdx = idx;

		if(_currentGameIdx == 0)
		{
			_updateSlotsWithGames();
		}
		else
		{
        	_updateSlots();
		}
	}

	/// <summary>
	/// One game's block in the grouped view: its provider key, the cloned section object, its
	/// title, the container for its rows, and its rows newest first.
	/// </summary>
	class GameSection {
		public string guid;		
		public GameObject obj;
		public Text name;	
		public GameObject listObj;	
		public List<SaveLoadSlot> slots;
	}
}
