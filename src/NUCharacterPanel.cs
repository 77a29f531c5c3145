/*
 * Builds and drives a row of character portraits for crew, passengers and persons outside the
 * train, using pooled Portrait wrappers around copies of template objects. Rebuild sorts person
 * UIDs from the game's person pool into three temporary lists, then fills portraits through
 * GetPortrait, which reuses inactive wrappers before instantiating new ones. Update refreshes
 * every portrait each frame and animates the passenger scroll strip, while IsDirty compares
 * controlled-character counts with the last rebuild so redraws happen only when counts or slot
 * minimums change. Keyboard digits, Tab, Next, Prev, NextMember and PrevMember walk the lists
 * using shared cursor fields. Awake must run first, because it fills _personLists, which Next
 * cycles through.
 */
using System;
using System.Collections.Generic;
using Zallelia.Dbtool.Client;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking.Types;
using UnityEngine.UI;
using Object = UnityEngine.Object;


public class NUCharacterPanel : NUBaseObject, ILocalized
{
	/// <summary>
	/// Number of passenger slots that fit in the viewport; above this the prev/next arrows appear
	/// and the strip scrolls.
	/// </summary>
	private const Int32 MaxVisiblePassangersCount = 5;

	public GameObject bigMate;
	public GameObject passengerMate;
	public GameObject outTrainedTemplate;
	public GameObject smallEnd;
	public GameObject passengersPrevPanel;
	public GameObject passengersNextPanel;
	public Button passengersPrevButton;
	public Button passengersNextButton;
	public GameObject passengerSpacer;
	public GameObject passengerBegin;
	public GameObject passengerEnd;
	public GameObject passengerPanel;
	public ScrollRect scrollrect;
	public RectTransform viewportTransform;
	public Sprite vacancySprite;
	public Sprite passangerSprite;
	public Sprite deadSprite;
	public Sprite passengerTalkSprite;
	public Sprite lvlUpSprite;
	public Sprite dialogSprite;
	public Sprite heroFrame;
	public Sprite crewFrame;
	public GameObject topPanel;
	public Color abilityReadyColor;
	public Color abilityNotReadyColor;
	public Material gsMaterial;

	/// <summary>
	/// Number of passenger slots Rebuild creates, whether filled or vacant; changed only through
	/// SetMinButtonsCount.
	/// </summary>
	private int _minPassengersCount;
	/// <summary>
	/// Tells which list _currentIdx points into: true for crew portraits, false for passenger
	/// portraits.
	/// </summary>
	private bool _sel;
	/// <summary>
	/// Width of one passenger portrait, measured from the template in Awake; one scroll step moves
	/// the content by this amount.
	/// </summary>
	private float _itemWidth;
	/// <summary>
	/// Lowest scroll position; it is never assigned, so it stays zero and the prev arrow is
	/// disabled at the first slot.
	/// </summary>
	private int _minPassengerPos;
	/// <summary>
	/// Current scroll position in whole slots; Update eases the content toward -_itemWidth times
	/// this value.
	/// </summary>
	private int _curPassengerPos;
	/// <summary>
	/// List the Tab/Next cursor is in; this cursor (_currentList, _selecionIndex, _listIndex) is
	/// separate from the _currentIdx/_sel pair used by Select, Prev and Deselect.
	/// </summary>
	private IList<Portrait> _currentList;
	private int _selecionIndex;
	private int _listIndex;
	/// <summary>
	/// Set when SetMinButtonsCount changes a slot count, so IsDirty reports true until Rebuild
	/// clears it.
	/// </summary>
	private bool _isDirtyButtonsCount;
	/// <summary>
	/// Number of crew slots Rebuild creates; defaults to one so at least the hero seat is shown.
	/// </summary>
	private int _minCrewMembersCount = 1;
	/// <summary>
	/// Index of the selected portrait in the list chosen by _sel, or -1 for no selection.
	/// </summary>
	private int _currentIdx = -1;
	/// <summary>
	/// Portrait pools per section; they only grow, and unused entries are hidden and reused on the
	/// next rebuild.
	/// </summary>
	private readonly List<Portrait> _crewMembers = new List<Portrait>();
	private readonly List<Portrait> _passengers = new List<Portrait>();
	private readonly List<Portrait> _outTrained = new List<Portrait>();
	/// <summary>
	/// Filled in Awake in the order crew, passengers, out-trained; GetNextList wraps through this
	/// order.
	/// </summary>
	private readonly IList<List<Portrait>> _personLists = new List<List<Portrait>>();
	/// <summary>
	/// Sorted UIDs gathered by the last Rebuild; IsDirty compares their counts with live counts.
	/// </summary>
	private readonly List<int> _crewTemporary = new List<int>();
	private readonly List<int> _passengersTemporary = new List<int>();
	private readonly List<int> _outTrainedTemporary = new List<int>();

	[UsedImplicitly]
	private void Awake()
	{
		CharacterCanUseAbilities = true;
		CanOpenPersonDialog = true;
		LocalizationHelper.RegisterLocalized(this);

		if (passengerMate != null)
		{
			// Measured once; if passengerMate is missing the width stays zero and scrolling does
			// not move the content.
			_itemWidth = passengerMate.GetComponent<RectTransform>().rect.width;
		}

		if (passengersPrevButton != null)
		{
			// Existing listeners are removed first so a click runs only this handler, even if the
			// prefab already had listeners.
			passengersPrevButton.onClick.RemoveAllListeners();
			passengersPrevButton.onClick.AddListener(OnPassengersPrevButtonClick);
		}

		if (passengersNextButton != null)
		{
			passengersNextButton.onClick.RemoveAllListeners();
			passengersNextButton.onClick.AddListener(OnPassengersNextButtonClick);
		}

		if (passengersNextPanel != null)
		{
			passengersNextPanel.gameObject.SetActive(false);
		}

		if (passengersPrevPanel != null)
		{
			passengersPrevPanel.gameObject.SetActive(false);
		}

		// Starting at -1 makes the first Next step land on index 0 of the crew list.
		_selecionIndex = -1;
		_personLists.Add(_crewMembers);
		_personLists.Add(_passengers);
		_personLists.Add(_outTrained);
		_currentList = _personLists[0];
	}

	public bool CharacterCanUseAbilities { get; set; }

	public bool CanOpenPersonDialog { get; set; }

	/// <summary>
	/// Loads the panel prefab and parents it under the UI root with worldPositionStays false so it
	/// keeps its local layout; returns null when the prefab cannot be loaded.
	/// </summary>
	public static NUCharacterPanel Create()
	{
		NUCharacterPanel p = null;
		GameObject go = Preloader.LoadGameObject("Database/System/DialogSystem/NewGUI/NUCharacterPanel");
		if (go != null)
		{
			GameObject newGO = Object.Instantiate(go);
			newGO.transform.SetParent(UIManager.instance.NURoot, false);
			p = newGO.GetComponent<NUCharacterPanel>();
		}
		return p;
	}

	#region Visitor pattern support

	/// <summary>
	/// Runs every frame, refreshing every pooled portrait, including hidden ones, which return
	/// early when they hold no person.
	/// </summary>
	public void Update()
	{
		for (var i = 0; i < _crewMembers.Count; i++) _crewMembers[i].Update();
		for (var i = 0; i < _passengers.Count; i++) _passengers[i].Update();
		for (var i = 0; i < _outTrained.Count; i++) _outTrained[i].Update();

		// Counts portraits, not persons, so vacant passenger seats created by a nonzero minimum
		// also keep the section visible.
		var isVisiblePassangerSection = _passengers.Count > 0;
		if (passengerPanel.activeSelf != isVisiblePassangerSection)
			passengerPanel.SetActive(isVisiblePassangerSection);

		// The strip is animated only while the arrows are shown, that is with more than five
		// passenger slots. The lerp covers 20% of the remaining distance per frame: moving from 0
		// toward -200 gives -40 on the first frame, then -72.
		if (passengersNextPanel.gameObject.activeSelf)
		{
			scrollrect.content.anchoredPosition = Vector2.Lerp(scrollrect.content.anchoredPosition, new Vector2(-_itemWidth * _curPassengerPos, 0), 0.2f);
		}
	}

	/// <summary>
	/// Collects crew persons from filled crew portraits plus out-of-train persons who are teammates
	/// and neither in medical treatment nor imprisoned; passengers are not included.
	/// </summary>
	public List<Person> GetTeammates()
	{
		List<Person> retList = new List<Person>();
		for (int i = 0; i < _crewMembers.Count; i++)
		{
			if ( _crewMembers[i].person != null)
				retList.Add(_crewMembers[i].person);
		}
		for (int i = 0; i < _outTrained.Count; i++)
		{
			var trainedPerson = _outTrained[i].person;
			if (trainedPerson != null && trainedPerson.IsTeammate && !trainedPerson.IsOnMedicalTreatment && !trainedPerson.IsImprisoned)
			{
				retList.Add(trainedPerson);
			}
		}
		return retList;
	}

	/// <summary>
	/// Redraws only when IsDirty reports a change, unless forced is true.
	/// </summary>
	public void Rebuild(bool forced = false)
	{
		if (IsDirty() || forced)
		{
			// Every pooled portrait is hidden and emptied first, so any slot not requested again
			// below stays hidden and vacant.
			HidePortraits();
			ClearPortraits();

			_crewTemporary.Clear();
			_passengersTemporary.Clear();
			_outTrainedTemporary.Clear();

			// During action every person in the train is split by IsTeammate; at a station, town
			// persons in the train are split the same way and the rest go to the out-trained list.
			if(Game.IsAction)
			{
				List<Person> personsInTrain =  Game.personPool.PersonsInTrain();
				foreach (Person person in personsInTrain)
				{
					int uid = person.UID;
					if ( person.IsTeammate)
					{
						_crewTemporary.Add(uid);
					}
					else
					{
						_passengersTemporary.Add(uid);
					}
				}
			}
			else // is in Station
			{
				List<Person> persons = Game.personPool.TeamAndPassengersInTown();
				foreach (Person person in persons)
				{
					int uid = person.UID;
					if (person.IsInTrain)
					{
						if (person.IsTeammate)
						{
							_crewTemporary.Add(uid);
						}
						else
						{
							_passengersTemporary.Add(uid);
						}
					}
					else
					{
						_outTrainedTemporary.Add(uid);
					}
				}
			}

			// Sorting by UID keeps the portrait order stable between rebuilds.
			_crewTemporary.Sort();
			_passengersTemporary.Sort();
			_outTrainedTemporary.Sort();

			_isDirtyButtonsCount = false;

			// Loops over the minimum crew slot count, not the crew count: with a minimum of 3 and
			// one crew UID, the first slot is filled and two stay vacant; crew beyond the minimum
			// get no portrait.
			for (int i = 0; i < _minCrewMembersCount; i++)
			{
				Portrait portrait = GetPortrait(false, false);

				// Each slot starts vacant and is filled only when a UID exists at that index.
				portrait.SetPerson(null);
				if ( _crewTemporary.Count > i)
				{
					Person person = Game.personPool.PersonById(_crewTemporary[i]);
					portrait.SetPerson(person);
				}

				portrait.Show();
			}

			// Passenger slots follow the same rule, using _minPassengersCount.
			for (int i = 0; i < _minPassengersCount; i++)
			{
				Portrait portrait = GetPortrait(true, false);

				portrait.SetPerson(null);
				if (_passengersTemporary.Count > i)
				{
					Person person = Game.personPool.PersonById(_passengersTemporary[i]);
					portrait.SetPerson(person);
				}

				portrait.Show();
			}

			// Out-trained portraits have no minimum: exactly one per collected UID.
			for (int i = 0; i < _outTrainedTemporary.Count; i++)
			{
				Portrait portrait = GetPortrait(true, true);

				portrait.SetPerson(null);
				Person person = Game.personPool.PersonById(_outTrainedTemporary[i]);
				portrait.SetPerson(person);

				portrait.Show();
			}

			// Moves smallEnd to the sibling index equal to the out-trained portrait count and
			// shows it only when at least one person is outside the train.
			smallEnd.transform.SetSiblingIndex(_outTrained.Count);
			smallEnd.SetActive(_outTrainedTemporary.Count > 0);

			passengerBegin.SetActive(false);
			passengerEnd.SetActive(false);
		}
	}

	/// <summary>
	/// Counts controlled persons that have a character: those not connected to a carriage count as
	/// out-trained, the rest as player-owned or other. Persons without a character are skipped. Any
	/// count differing from the last rebuild, for example 2 player-owned against 3 stored crew
	/// UIDs, or a pending slot change, makes the panel dirty.
	/// </summary>
	private bool IsDirty()
	{
		int heroCount = 0;
		int enemyCount = 0;
		int outtrainedCount = 0;

		foreach ( var currentId in Game.personPool.data.controlled)
		{
			Person person = Game.personPool.PersonById(currentId);
			if (person.character != null)
			{
				if (!person.character.IsConnectedToCarriage)
				{
					outtrainedCount++;
					continue;
				}

				if (person.character.IsOwnedByPlayer)
				{
					heroCount++;
				}
				else
				{
					enemyCount++;
				}
			}
		}

		return heroCount != _crewTemporary.Count || enemyCount != _passengersTemporary.Count || outtrainedCount != _outTrainedTemporary.Count || _isDirtyButtonsCount;
	}

	private void ClearPortraits()
	{
		ClearPortraitInternal(_crewMembers);
		ClearPortraitInternal(_passengers);
		ClearPortraitInternal(_outTrained);

		// Portrait contents changed, so any stored selection index is no longer meaningful.
		_currentIdx = -1;
	}

	private void HidePortraits()
	{
		HidePortraitInternal(_crewMembers);
		HidePortraitInternal(_passengers);
		HidePortraitInternal(_outTrained);

		_currentIdx = -1;
	}

	private static void ClearPortraitInternal(List<Portrait> portraits)
	{
		for (int i = 0, count = portraits.Count; i < count; ++i)
		{
			portraits[i].SetPerson(null);
		}
	}

	private static void HidePortraitInternal(List<Portrait> portraits)
	{
		for (int i = 0, count = portraits.Count; i < count; ++i)
		{
			portraits[i].Hide();
		}
	}

	/// <summary>
	/// Searches crew portraits only and returns the position of the matching portrait's action
	/// anchor, or Vector3.zero when no crew portrait holds that controller.
	/// </summary>
	public Vector3 GetOffsetFor(PersonController actor)
	{
		for (var i = 0; i < _crewMembers.Count; i++)
		{
			var portrait = _crewMembers[i];
			if (portrait != null && portrait.person != null && portrait.person.characterController != null &&
				portrait.person.characterController == actor)
			{
				return portrait.GetOffset();
			}
		}
		return Vector3.zero;
	}

	/// <summary>
	/// isOutTrained takes priority over isPassenger. The first inactive pooled portrait is shown
	/// and returned, and showing it marks it active so the next call skips it; a new portrait is
	/// created and appended only when none is free.
	/// </summary>
	Portrait GetPortrait(bool isPassenger, bool isOutTrained)
	{
		if (isOutTrained)
		{
			for (int i = 0; i < _outTrained.Count; i++)
			{
				if (!_outTrained[i].IsActive)
				{
					_outTrained[i].Show();
					return _outTrained[i];
				}
			}
		}
		else if (isPassenger)
		{
			for (int i = 0; i < _passengers.Count; i++)
			{
				if (!_passengers[i].IsActive)
				{
					_passengers[i].Show();
					return _passengers[i];
				}
			}
		}
		else
		{
			for (int i = 0; i < _crewMembers.Count; i++)
			{
				if (!_crewMembers[i].IsActive)
				{
					_crewMembers[i].Show();
					return _crewMembers[i];
				}
			}
		}

		var portrait = AddPortrait(isPassenger, isOutTrained);
		if (isOutTrained)
			_outTrained.Add(portrait);
		else if (isPassenger)
			_passengers.Add(portrait);
		else
			_crewMembers.Add(portrait);

		return portrait;
	}

	Portrait AddPortrait(bool isPassenger, bool isOutTrained)
	{
		// Out-trained, passenger and crew portraits each have their own template; the copy is
		// placed next to its template and its local scale is reset, since SetParent keeps world
		// scale by default.
		var template = isOutTrained ? outTrainedTemplate : (isPassenger ? passengerMate : bigMate);
		var go = Object.Instantiate(template);
		var t = go.transform;
		t.SetParent(template.transform.parent);
		t.localScale = Vector3.one;
		go.SetActive(true);

		// The out-trained flag is not passed; the Portrait detects it from the template lacking an
		// ActionPanelAncor child.
		var portrait = new Portrait(go, this, isPassenger);
		return portrait;
	}

	/// <summary>
	/// Sets the crew and passenger slot minimums. The dirty flag is cleared first, so a call with
	/// unchanged counts also drops any pending slot change.
	/// </summary>
	public void SetMinButtonsCount(int count, int passengerCount, bool rebuild = false)
	{
		_isDirtyButtonsCount = false;
		if (_minCrewMembersCount != count)
		{
			_minCrewMembersCount = count;
			_isDirtyButtonsCount = true;
		}

		if (_minPassengersCount != passengerCount)
		{
			_minPassengersCount = passengerCount;
			_isDirtyButtonsCount = true;

			// With seven passenger slots, 7 > 5 shows both arrows, hides the spacer and sizes the
			// viewport to min(7, 5) = 5 portrait widths.
			var singlePassangerSection = _minPassengersCount > MaxVisiblePassangersCount;
			passengersPrevPanel.gameObject.SetActive(singlePassangerSection);
			passengersNextPanel.gameObject.SetActive(singlePassangerSection);
			passengerSpacer.gameObject.SetActive(!singlePassangerSection);

			var scrollViewWidth = Mathf.Min(_minPassengersCount, MaxVisiblePassangersCount)* passengerMate.GetComponent<RectTransform>().rect.width;
			viewportTransform.SetWidth(scrollViewWidth);

			// Resets the scroll to the first slot and refreshes the arrow states.
			_curPassengerPos = 0;
			scrollrect.content.anchoredPosition = Vector2.zero;
			CheckButtons();
		}

		// Rebuilds only when asked and a count changed; Rebuild then sees the flag through
		// IsDirty.
		if (_isDirtyButtonsCount && rebuild)
			Rebuild();
	}

	public void UpdatePortrait(Person person)
	{
		var portrait = PortraitByPerson(person);
		if (portrait != null)
		{
			portrait.UpdatePortrait();
		}
	}

	/// <summary>
	/// Matches by reference, checking crew, then passengers, then out-trained; a null person
	/// returns null without searching.
	/// </summary>
	Portrait PortraitByPerson(Person person)
	{
		if (person == null)
			return null;

		for (int i = 0; i < _crewMembers.Count; i++)
		{
			var portrait = _crewMembers[i];
			if (portrait.person == person)
				return portrait;
		}
		for (int i = 0; i < _passengers.Count; i++)
		{
			var portrait = _passengers[i];
			if (portrait.person == person)
				return portrait;
		}

		for (int i = 0; i < _outTrained.Count; i++)
		{
			var portrait = _outTrained[i];
			if (portrait.person == person)
				return portrait;
		}

		return null;
	}

	public void OnPassengersPrevButtonClick()
	{
		// No bound check here; CheckButtons disables the arrow that would leave the valid range.
		_curPassengerPos--;
		CheckButtons();
	}

	public void OnPassengersNextButtonClick()
	{
		_curPassengerPos++;
		CheckButtons();
	}

	/// <summary>
	/// Next stays enabled while the position is below slots minus five: with 8 slots the position
	/// runs 0 to 3, and at 3 the last visible slot is index 7.
	/// </summary>
	void CheckButtons()
	{
		passengersPrevButton.interactable = _curPassengerPos > _minPassengerPos;
		passengersNextButton.interactable = _curPassengerPos < _minPassengersCount - MaxVisiblePassangersCount;
	}

	/// <summary>
	/// Toggles the panel's object only when its state differs from the request.
	/// </summary>
	public override void Show(bool show = true)
	{
		if (gameObject.activeSelf != show)
		{
			gameObject.SetActive(show);
		}
	}

	/// <summary>
	/// Keys are handled only when the dimmer is inactive or the teammate dialog is open; digit keys
	/// select the crew portrait at the mapped index.
	/// </summary>
	public void OnGUI()
	{
		if (!NUDimmer.Activated() || UIManager.instance.TeamMateDialog.IsActive)
		{
			if (Event.current.type == EventType.KeyDown)
			{
				int number = KeyCheckHandler(Event.current.keyCode);
				if (number != -1)
				{
					var portrait = Select(number);
					if (Event.current.alt && portrait != null && portrait.person != null && portrait.person.character != null && portrait.person.character.IsCrewMember)
					{
					}
				}
				if (Event.current.keyCode == SpecialModifiersGUI.Context.reloadWeaponButton)
				{
					for( int i=0; i < _crewMembers.Count; i++)
					{
						Portrait p = _crewMembers[i];
						if (p.person != null && p.person.character != null && p.person.characterController != null && p.person.characterController.Selected && p.person.character.IsCrewMember)
						{
						}
							
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Maps top-row and keypad digits 1 to 9 to indices 0 to 8. Tab advances the Next cursor and
	/// selects that person, returning -1 so no index selection follows.
	/// </summary>
	int KeyCheckHandler(KeyCode keyCode)
	{
		switch (keyCode)
		{
			case KeyCode.Alpha1:
			case KeyCode.Keypad1:
				return 0;
			case KeyCode.Alpha2:
			case KeyCode.Keypad2:
				return 1;
			case KeyCode.Alpha3:
			case KeyCode.Keypad3:
				return 2;
			case KeyCode.Alpha4:
			case KeyCode.Keypad4:
				return 3;
			case KeyCode.Alpha5:
			case KeyCode.Keypad5:
				return 4;
			case KeyCode.Alpha6:
			case KeyCode.Keypad6:
				return 5;
			case KeyCode.Alpha7:
			case KeyCode.Keypad7:
				return 6;
			case KeyCode.Alpha8:
			case KeyCode.Keypad8:
				return 7;
			case KeyCode.Alpha9:
			case KeyCode.Keypad9:
				return 8;
			case KeyCode.Tab:
				Next();
				return -1;
			default:
				return -1;
		}
	}

	/// <summary>
	/// Chooses the crew list when big is true, otherwise passengers. An out-of-range index returns
	/// null; a vacant slot is recorded and returned but not clicked. OnClick(false) bypasses
	/// double-click handling.
	/// </summary>
	Portrait Select(int idx, bool big = true)
	{
		Deselect();

		_sel = big;
		var members = _sel ? _crewMembers : _passengers;
		if (idx < 0 || idx >= members.Count)
		{
			return null;
		}

		_currentIdx = idx;
		var member = members[_currentIdx];
		if (member.person != null)
			member.OnClick(false);

		return member;
	}

	/// <summary>
	/// Records the crew or passenger index of the portrait without clicking it; out-trained
	/// portraits are not searched, and portraits of enemy characters are not recorded.
	/// </summary>
	void Select(Portrait portrait)
	{
		Deselect();

		if (portrait != null && !portrait.person.character.IsEnemy)
		{
			var found = false;
			for (int i = 0; i < _crewMembers.Count; ++i)
			{
				if (_crewMembers[i] == portrait)
				{
					_sel = true;
					_currentIdx = i;
					found = true;
					break;
				}
			}

			if (!found)
				for (int i = 0; i < _passengers.Count; i++)
				{
					if (_passengers[i] == portrait)
					{
						_sel = false;
						_currentIdx = i;
						break;
					}
				}
		}
	}
	
	/// <summary>
	/// Clears the stored index. If it is beyond the current list, an error is logged and the index
	/// is left unchanged.
	/// </summary>
	public void Deselect()
	{
		if (_currentIdx != -1)
		{
			var members = _sel ? _crewMembers : _passengers;
			if (_currentIdx >= members.Count)
			{
				Debug.LogError("Invalid index");
				return;
			}

			_currentIdx = -1;
		}
	}

	/// <summary>
	/// Advances through _personLists with wrap-around: crew to passengers, passengers to
	/// out-trained, out-trained back to crew.
	/// </summary>
	IList<Portrait> GetNextList()
	{
		if (_personLists.Count > _listIndex + 1)
		{
			_listIndex++;
		}
		else
		{
			_listIndex = 0;
		}
		return _personLists[_listIndex];
	}

	/// <summary>
	/// Moves the Tab cursor to the list holding the clicked portrait. The index is taken from the
	/// portrait only when the list changes; within the same list the cursor index is left as it
	/// was.
	/// </summary>
	void UpdateNext(Portrait portrait)
	{
		IList<Portrait> nextList = null;
		if (_crewMembers.Contains(portrait))
		{
			nextList = _crewMembers;
		}
		else if (_passengers.Contains(portrait))
		{
			nextList = _passengers;
		}
		else if (_outTrained.Contains(portrait))
		{
			nextList = _outTrained;
		}
		if (!_currentList.Equals(nextList))
		{
			_currentList = nextList;
			if (_currentList != null)
			{
				_selecionIndex = _currentList.IndexOf(portrait);
			}
		}
	}

	/// <summary>
	/// Steps the Tab cursor forward at most 20 times, skipping empty lists and vacant portraits and
	/// starting the next list at index 0 after the end of the current one. For example, with two
	/// crew portraits and the cursor at 1, the next step moves to passengers index 0. Returns null
	/// if no person turns up within 20 steps.
	/// </summary>
	public Person Next(bool select = true)
	{
		var iteration = 0;
		while (iteration < 20)
		{
			iteration++;
			if (_currentList.Count > _selecionIndex + 1)
			{
				_selecionIndex++;
			}
			else
			{				
				_selecionIndex = 0;
				_currentList = GetNextList();
			}

			if (_currentList.Count == 0)
				continue;

			var member = _currentList[_selecionIndex];
			var person = member.person;
			if (person == null)
				continue;

			if (select)
			{
				member.OnClick(false);
			}
			return person;
		}
		return null;
	}
	
	/// <summary>
	/// With no selection, starts from the last filled passenger, then the last filled crew
	/// portrait, and returns null if both lists hold no person.
	/// </summary>
	public Person Prev(bool select = true)
	{
		if (_currentIdx == -1)
		{
			for (int i = _passengers.Count - 1; i >= 0; i--)
			{
				if (_passengers[i].person != null)
				{
					if (select)
						return Select(i, false).person;

					_currentIdx = i;
					_sel = false;
					return _passengers[i].person;
				}
			} 
			for (int i = _crewMembers.Count - 1; i >= 0; i--)
			{
				if (_crewMembers[i].person != null)
				{
					if (select)
						return Select(i, true).person;

					_currentIdx = i;
					_sel = true;
					return _crewMembers[i].person;
				}
			}
			
			return null;
		}

		// Steps back one slot. Below index 0 it moves to the last slot of the other list, or wraps
		// to the end of the same list when the other is empty: from crew index 0 with three
		// passengers it moves to passenger index 2.
		var idx = _currentIdx - 1;
		var sel = _sel;
		var members = _sel ? _crewMembers : _passengers;
		var other = !_sel ? _crewMembers : _passengers;
		if (idx < 0)
		{
			if (other.Count > 0)
			{
				sel = !sel;
				idx = other.Count - 1;
			}
			else
			{
				idx = members.Count - 1;
			}
		}

		if (select)
			return Select(idx, sel).person;

		_currentIdx = idx;
		_sel = sel;
		return sel ? _crewMembers[idx].person : _passengers[idx].person;
	}

	/// <summary>
	/// A person counts for member cycling when player-owned and not in medical treatment.
	/// </summary>
	bool _personIsValid(Person person)
	{
		return (person != null) && person.character.IsOwnedByPlayer && !person.IsOnMedicalTreatment;
	}

	/// <summary>
	/// Finds current in crew, then out-trained, and returns null when absent. It searches forward
	/// in its own list, then the other list from the start, then its own list from the start. With
	/// crew [A, B invalid, C], A gives C; from C it moves to the first valid out-trained person,
	/// and returns current when no one else is valid.
	/// </summary>
	public Person NextMember(Person current)
	{
		var idx = -1;
		var sel = false;
		for (var i = 0; i < _crewMembers.Count; ++i)
		{
			if (_crewMembers[i].person == current)
			{
				idx = i;
				sel = true;
				break;
			}
		}

		if (idx == -1)
		{
			for (var i = 0; i < _outTrained.Count; ++i)
			{
				if (_outTrained[i].person == current)
				{
					idx = i;
					sel = false;
					break;
				}
			}
		}

		if (idx == -1)
			return null;

		var members = sel ? _crewMembers : _outTrained;
		var other = !sel ? _crewMembers : _outTrained;

		idx++;
		for(;idx < members.Count && !_personIsValid(members[idx].person);idx++){}

		if( idx < members.Count)
			return members[idx].person;

		idx = 0;
		for(; idx < other.Count && !_personIsValid(other[idx].person);idx++){}

		if (idx < other.Count)
			return other[idx].person;

		idx = 0;
		for (; idx < members.Count && !_personIsValid(members[idx].person); idx++) { }

		if (idx < members.Count)
			return members[idx].person;

		return current;
	}

	/// <summary>
	/// Mirror of NextMember going backward: earlier entries in its own list, then the other list
	/// from its end, then its own list from its end, finally current.
	/// </summary>
	public Person PrevMember(Person current)
	{
		var idx = -1;
		var sel = false;
		for (var i = 0; i < _crewMembers.Count; ++i)
		{
			if (_crewMembers[i].person == current)
			{
				idx = i;
				sel = true;
				break;
			}
		}

		if (idx == -1)
		{
			for (var i = 0; i < _outTrained.Count; ++i)
			{
				if (_outTrained[i].person == current)
				{
					idx = i;
					sel = false;
					break;
				}
			}
		}

		if (idx == -1)
			return null;

		var members = sel ? _crewMembers : _outTrained;
		var other = !sel ? _crewMembers : _outTrained;

		idx--;
		for (; idx >= 0 && !_personIsValid(members[idx].person); idx--) { }

		if (idx >= 0)
			return members[idx].person;

		idx = other.Count - 1;
		for (; idx >= 0 && !_personIsValid(other[idx].person); idx--) { }

		if (idx >= 0)
			return other[idx].person;

		idx = members.Count - 1;
		for (; idx >= 0 && !_personIsValid(members[idx].person); idx--) { }

		if (idx >= 0)
			return members[idx].person;

		return current;
	}

	#endregion
	
	/// <summary>
	/// Only an active panel refreshes; each portrait reapplies its person so tooltip and name texts
	/// are localized again.
	/// </summary>
	public void LocalizationChanged()
	{
		if (gameObject.activeSelf)
		{
			foreach (Portrait p in _crewMembers)
			{
				p.UpdateLocalization();
			}
			foreach (Portrait p in _passengers)
			{
				p.UpdateLocalization();
			}
			foreach (Portrait p in _outTrained)
			{
				p.UpdateLocalization();
			}
		}
	}

	[UsedImplicitly]
	private void OnDestroy()
	{
		// Pairs with the registration in Awake.
		LocalizationHelper.UnregisterLocalized(this);
	}

	/// <summary>
	/// Wraps one instantiated portrait object, finding its parts by child name. Out-trained status
	/// comes from the missing action anchor. _gainedLevel caches the level last written so the text
	/// is rebuilt only when it changes, and _lastTimeCkicked is passed by ref to
	/// UIHelper.IsDoubleClick.
	/// </summary>
	private class Portrait
	{
		readonly NUCharacterPanel _panel;
		readonly Transform _healBlock;
		readonly Transform _actionAncor;
		readonly GameObject _go;
		readonly Button _portraitButton;
		readonly Button _dialogButton;
		readonly Image _icon;
		readonly Image _health;
		readonly Image _select;
		readonly Image _treatment;
		readonly Image _jail;
		readonly Image _frame;
		readonly Image _outtrained;
		readonly Image _abilityIndicatorImage;
		readonly Image _mainSkillIcon;
		readonly Text _name;
		readonly Text _level;
		int _gainedLevel;

		readonly bool _isPassenger;
		readonly bool _isOutTrained;
		NUHighlight _imageBlinker;

		readonly NUToolTip _toolTip;
		bool _isActive;

		public Person person;

		float _lastTimeCkicked;

		public Portrait(GameObject portrainGo, NUCharacterPanel characterPanel, bool isPassenger)
		{
			_go = portrainGo;
			_panel = characterPanel;
			_isPassenger = isPassenger;
			_actionAncor = _go.transform.GetTransformInChildren("ActionPanelAncor");
			_isOutTrained = _actionAncor == null;

			// Children named Icon, Frame, PersonName, Damage and Selected are read without null
			// checks, so every template needs them; the other parts are optional.
			_portraitButton = _go.transform.GetTransformInChildren("Icon").GetComponent<Button>();
			if (_portraitButton != null)
			{
				_portraitButton.onClick.AddListener(OnPortraitClick);
			}

			_toolTip = _go.transform.GetTransformInChildren("Icon").GetComponent<NUToolTip>();

			_dialogButton = _go.transform.GetTransformInChildren("DialogButton").GetComponent<Button>();
			if (_dialogButton != null)
			{
				_dialogButton.onClick.AddListener(ShowDialog);
			}

			var levelTransform = _go.transform.GetTransformInChildren("Level");
			if (levelTransform != null)
			{
				_level = levelTransform.GetComponent<Text>();
			}

			var treatment = _go.transform.FindChild("TreatmentIcon");
			_treatment = treatment != null ? treatment.gameObject.GetComponent<Image>() : null;

			var jail = _go.transform.FindChild("JailIcon");
			_jail = jail != null ? jail.gameObject.GetComponent<Image>() : null;

			var outtrainedTransform = _go.transform.GetTransformInChildren("OutTrainedIcon");
			if (outtrainedTransform != null)
			{
				_outtrained = outtrainedTransform.GetComponent<Image>();
				_outtrained.gameObject.SetActive(false);
			}

			var abilityIndicatorImageTransform = _go.transform.GetTransformInChildren("AbilityIndicator");
			if (abilityIndicatorImageTransform != null)
			{
				_abilityIndicatorImage = abilityIndicatorImageTransform.GetComponent<Image>();
			}

			_icon = _go.transform.GetTransformInChildren("Icon").GetComponent<Image>();
			_frame = _go.transform.GetTransformInChildren("Frame").GetComponent<Image>();
			_name = _go.transform.GetTransformInChildren("PersonName").GetComponent<Text>();
			_health = _go.transform.GetTransformInChildren("Damage").GetComponent<Image>();
			_select = _go.transform.GetTransformInChildren("Selected").GetComponent<Image>();
			_healBlock = _go.transform.GetTransformInChildren("HealBlock");
			if (_healBlock != null)
			{
				var healButton = _healBlock.transform.GetTransformInChildren("HealBackground").GetComponent<Button>();
				if (healButton != null)
				{
					healButton.onClick.RemoveAllListeners();
					healButton.onClick.AddListener(OnHealButtonClick);
				}

			}

			var mainSkillIconTransform = _go.transform.GetTransformInChildren("SkillIcon");
			if (mainSkillIconTransform != null)
			{
				_mainSkillIcon = mainSkillIconTransform.GetComponent<Image>();
				// The skill icon starts black until UpdatePortrait or Update assigns a sprite and
				// color.
				_mainSkillIcon.color = Color.black;
				_imageBlinker = mainSkillIconTransform.GetComponent<NUHighlight>();
			}
		}

		public bool IsActive
		{
			get { return _isActive; }
		}

		/// <summary>
		/// Get offset to character actions
		/// </summary>
		public Vector3 GetOffset()
		{
			return _actionAncor.position;
		}

		/// <summary>
		/// Restores button interactivity and hides the selection marker, then either spawns and
		/// refreshes the person or turns the slot into a vacant seat with its tooltip, seat sprite,
		/// disabled buttons and empty health bar.
		/// </summary>
		public void SetPerson(Person characterPerson)
		{
			person = characterPerson;
			// Restores the color tint that Update switches off for dead persons, so a reused slot
			// reacts to hover again.
			_portraitButton.transition = Selectable.Transition.ColorTint;

			var isFiled = (person != null);
			if (_portraitButton != null)
			{
				_portraitButton.interactable = true;
			}

			if (_dialogButton != null)
			{
				_dialogButton.interactable = true;
			}

			if (_select != null)
			{
				_select.gameObject.SetActive(false);
			}

			if (isFiled)
			{
				person.SpawnCharacter(false);
				UpdatePortrait();
			}
			else
			{
				_toolTip.text = _isPassenger ? "Passenger seat".Localize(ELCategory.UGUI) : "Teammate seat".Localize(ELCategory.UGUI);
				_toolTip.isLocalized = true;
				_name.text = string.Empty;
				_icon.sprite = _isPassenger ? _panel.passangerSprite : _panel.vacancySprite;
				if (null != _mainSkillIcon)
				{
					_mainSkillIcon.sprite = SpecialModifiersSkills.Context.GetSkillSpriteByType(ESkillKind.None).skillSprite;
				}
				if (_healBlock != null)
					_healBlock.gameObject.SetActive(false);
				if (_level != null)
					_level.gameObject.SetActive(false);
				if (null != _outtrained)
					_outtrained.gameObject.SetActive(false);
				if (_portraitButton != null)
				{
					_portraitButton.interactable = false;
				}
				if (_dialogButton != null)
				{
					_dialogButton.interactable = false;
				}
				if (null != _abilityIndicatorImage)
				{
					_abilityIndicatorImage.gameObject.SetActive(false);
				}
				if(null != _health)
					_health.fillAmount = 0f;
			}
		}

		/// <summary>
		/// Refreshes the static parts; does nothing without a person or character.
		/// </summary>
		public void UpdatePortrait()
		{
			if (person == null || person.character == null)
				return;

			if (null != _mainSkillIcon)
			{
				if (!_isPassenger)
				{	
					if (Game.IsAction && null != _abilityIndicatorImage)
					{
						_abilityIndicatorImage.gameObject.SetActive(true);
						_abilityIndicatorImage.color = person.character.MainAbility.CanUseAbility ? _panel.abilityReadyColor : _panel.abilityNotReadyColor;
					}
					// Unspent levels are Level minus GainLevel: Level 6 with GainLevel 4 and a
					// frequency of 2 gives 2 >= 2, so the level-up sprite shows and the icon
					// blinks.
					var gainLevel = person.character.Level - person.character.GainLevel;
					bool pointsUnused = gainLevel >= SpecialModifiersSkills.Context.perkDistributionFrequenzy;
					_mainSkillIcon.sprite = pointsUnused ? _panel.lvlUpSprite : _panel.dialogSprite;

					if (null != _imageBlinker)
					{
						if (pointsUnused)
						{
							_imageBlinker.enabled = true;
						}
						else
						{
							_mainSkillIcon.color = _imageBlinker.baseColor;
							_imageBlinker.enabled = false;
						}
					}
				}
				else
				{
					_mainSkillIcon.sprite = _panel.passengerTalkSprite;
				}
			}

			// Out-trained portraits keep their template frame; others show the hero frame for the
			// hero and the crew frame for everyone else.
			if (false == _isOutTrained)
			{
				_frame.sprite = (person == Game.personPool.Hero()) ? _panel.heroFrame : _panel.crewFrame;
			}

			if (_level != null)
			{
				// The character is non-null at this point, so GainLevel is what is shown.
				_level.text = person.character != null ? person.character.GainLevel.ToString() : person.Level.ToString();
				_level.gameObject.SetActiveOnce(true);
			}

			// Shows only the first space-separated word, falling back to the full name when it is
			// empty; underscores become spaces after localization, so a name "A_B C" shows as the
			// localized "A_B" with the underscore turned into a space.
			string[] names = person.name.Split(' ');
			string pname = !string.IsNullOrEmpty(names[0]) ? names[0] : person.name;
			pname = pname.Localize(ELCategory.Name).Replace('_', ' ');
			_name.text = pname;
			_name.color = person.Color;

			if (_icon != null)
			{
				// Clears any grayscale material Update set while the character was off the train.
				if (_icon.material != null)
				{
					_icon.material = null;
				}
				_icon.sprite = person.portrait.obj;
			}

			if (_treatment != null)
			{
				_treatment.gameObject.SetActiveOnce(person.IsOnMedicalTreatment);
			}

			if (_jail != null)
			{
				_jail.gameObject.SetActiveOnce(person.IsImprisoned);
			}
		}

		public void UpdateLocalization()
		{
			SetPerson(person);
		}

		/// <summary>
		/// Per-frame refresh of live state; the selection marker follows the controller's Selected
		/// flag.
		/// </summary>
		public void Update()
		{
			if (person == null)
				return;
			
			var deadOrUndefined = person.character == null;

			var selected = person.characterController != null && person.characterController.Selected;
			_select.gameObject.SetActiveOnce(selected);

			var alive = !deadOrUndefined && person.character.Hp > 0;
			if (alive)
			{
				if (_healBlock != null)
				{
					// The heal block appears only at a station whose town heal service has
					// capacity, for a healable person who is neither in treatment nor imprisoned.
					var activeOnce = (Station.Instance != null && !person.IsOnMedicalTreatment && 
						!person.IsImprisoned && person.CanBeHealed &&
						Station.Instance.CurrentTown.CharacterHealService != null && Station.Instance.CurrentTown.CharacterHealService.MaxEntities > 0);					
					_healBlock.gameObject.SetActiveOnce(activeOnce);
				}
				if(null != _abilityIndicatorImage)
				{
					if (Game.IsAction)
					{
						_abilityIndicatorImage.gameObject.SetActiveOnce(true);
						_abilityIndicatorImage.color = person.character.MainAbility.CanUseAbility ? _panel.abilityReadyColor : _panel.abilityNotReadyColor;
						
						// During action, a character off the train gets a hidden ability
						// indicator, a disabled dialog button and a grayscale icon; reconnecting
						// reverses all three.
						if (person.character.IsConnectedToTrain)
						{
							if (_dialogButton != null && !_dialogButton.interactable)
							{
								_dialogButton.interactable = true;
							}

							if (_icon != null && _icon.material != null)
							{
								_icon.material = null;
							}
						}
						else
						{
							_abilityIndicatorImage.gameObject.SetActiveOnce(false);
							if (_dialogButton != null && _dialogButton.interactable)
							{
								_dialogButton.interactable = false;
							}

							if (_icon != null && _panel.gsMaterial != null && _icon.material != _panel.gsMaterial)
							{
								_icon.material = _panel.gsMaterial;
							}
						}
					}
					else
					{
						_abilityIndicatorImage.gameObject.SetActiveOnce(false);
					}
				}

				if(null != _health)
				{
					// The fill shows damage, not health: RelativeHp 0.75 gives a fill of 0.25; it
					// is assigned only when the value changes.
					var value = 1.0f - person.character.RelativeHp;
					if (_health.fillAmount.AreFloatsNotEqual(value))
					{
						_health.fillAmount = value;
					}
				}
				if (_level != null)
				{
					_level.gameObject.SetActiveOnce(true);

					if (_gainedLevel != person.character.GainLevel)
					{
						_gainedLevel = person.character.GainLevel;
						_level.text = person.character.GainLevel.ToString();
					}
				}
				if (_imageBlinker != null)
				{
					var gainLevel = person.character.Level - person.character.GainLevel;
					// Blinking for unspent levels happens only while connected to the train; the
					// sprite swaps only when the blink state flips.
					var condition = gainLevel >= SpecialModifiersSkills.Context.perkDistributionFrequenzy && person.character.IsConnectedToTrain;
					if (_imageBlinker.enabled != condition)
					{
						_mainSkillIcon.sprite = condition ? _panel.lvlUpSprite : _panel.dialogSprite;
						_imageBlinker.enabled = condition;
					}
				}
			}
			else
			{
				// For a dead or character-less person: blink and ability indicator off, dead
				// sprite unless the game is exiting, hover tint off, dialog disabled and health
				// bar empty.
				if (_imageBlinker != null && _imageBlinker.enabled)
				{
					_imageBlinker.enabled = false;
				}
				if (null != _abilityIndicatorImage)
				{
					_abilityIndicatorImage.gameObject.SetActiveOnce(false);
				}
				if (_panel != null)
				{
					if (!Game.IsExiting)
					{
						_icon.sprite = _panel.deadSprite;
					}

					if (null != _mainSkillIcon)
					{
						_mainSkillIcon.sprite = _panel.dialogSprite;
					}
				}

				if (_portraitButton != null && _portraitButton.transition != Selectable.Transition.None)
				{
					_portraitButton.transition = Selectable.Transition.None;
				}

				if (_dialogButton != null)
				{
					_dialogButton.interactable = false;
				}

				if (_health != null && _health.fillAmount.AreFloatsNotEqual(0f))
				{
					_health.fillAmount = 0f;
				}
			}

			// Dead persons get a gendered death string; others use their own localized tooltip.
			_toolTip.text = person.status == Person.EStatus.Dead ? ((person.gender == Person.EGender.Male) ? "DEAD".Localize(ELCategory.Person) : "FEMALE_DEAD".Localize(ELCategory.Person)) : person.LocalizedToolTipText;
			_toolTip.isLocalized = true;
		}

		private void OnHealButtonClick()
		{
			// Uses the current town's heal service; the heal block is shown only when a station
			// instance exists.
			CharacterHealService service = Station.Instance.CurrentTown.CharacterHealService;
			UIManager.instance.OnPersonHeal(service, person);
		}

		#region Visitor pattern support

		/// <summary>
		/// Clicks are forwarded only for living characters.
		/// </summary>
		private void OnPortraitClick()
		{
			if (person != null && person.character != null && person.character.Hp > 0)
			{
				OnClick();
			}
		}

		/// <summary>
		/// Ignored in station defense mode and for action-mode characters off the train.
		/// IsDoubleClick runs before hookDoubleClick is checked, so keyboard selections also update
		/// the click timestamp. A single click resets the selection visitor and applies it at the
		/// character's position; mouse clicks also move the Tab cursor here.
		/// </summary>
		public void OnClick(bool hookDoubleClick = true)
		{
			if (Game.IsStation && Station.Instance.StationMode == EStationMode.Defense)
			{
				return;
			}

			if (Game.IsAction && person.character != null && !person.character.IsConnectedToTrain)
			{
				return;
			}

			if (person != null)
			{
				if (person.characterController != null && person.character != null)
				{
					if (UIHelper.IsDoubleClick(ref _lastTimeCkicked) && hookDoubleClick)
					{
						_panel.Deselect();
						OnDoubleClick();
						return;
					}
					else
					{
						if (hookDoubleClick)
						{
							_panel.UpdateNext(this);
						}
						SelectionVisitorHolder.CurrentSelectionVisitor.Reset();
						var opt = new InputOptions { hitPosition = person.character.Position };
						person.characterController.Set(SelectionVisitorHolder.CurrentSelectionVisitor, opt);
					}
				}
				else if (person.IsOnMedicalTreatment)
				{
					UIManager.instance.HospitalDialog.InitServivce(Station.Instance.CurrentTown.CharacterHealService);
					UIManager.instance.HospitalDialog.SetSelectedPatient(person);
				}

				// While the teammate dialog is open, any dragged item is dropped and teammates
				// replace the dialog's current person.
				if (UIManager.instance.TeamMateDialog.IsActive && person != null)
				{
					ItemUIController.ForceDropCurrentItem();
					if (person.IsTeammate)
					{
						UIManager.instance.TeamMateDialog.Show(person);
					}
				}
			}
		}

		/// <summary>
		/// Player-owned persons open the teammate dialog, which jumps straight to perk gain when
		/// unspent levels reach the distribution frequency; other persons open the person dialog
		/// only at a station.
		/// </summary>
		private void ShowDialog()
		{
			if (_panel.CanOpenPersonDialog)
			{
				if (Game.IsStation && Station.Instance.StationMode == EStationMode.Defense)
				{
					return;
				}

				if (person != null && person.character != null)
				{
					_panel.Deselect();
					if (person.character.IsOwnedByPlayer)
					{
						UIManager.instance.TeamMateDialog.Show(person);

						var gainLevel = person.character.Level - person.character.GainLevel;
						var condition = gainLevel >= SpecialModifiersSkills.Context.perkDistributionFrequenzy;
						if (condition)
						{
							UIManager.instance.TeamMateDialog.EmulateOnPerkGainButtonClick();
						}
						return;
					}

					if (Game.IsStation)
					{
						UIManager.instance.PersonDialog.Show(person);
						return;
					}
				}
			}
		}

		/// <summary>
		/// At a station a double click deselects the controller and opens the dialog; in action it
		/// moves the camera rig to the character's x and z at the railroad height.
		/// </summary>
		private void OnDoubleClick()
		{
			if (Game.IsStation)
			{
				person.characterController.Selected = false;
				ClickVisitorHolder.CurrentClickVisitor.Reset();
				_panel.Deselect();
				ShowDialog();
			}
			else
			{
				var cameraBase = Camera.main.transform.parent;
				if (cameraBase != null)
				{
					var camLoc = cameraBase.GetComponent<CameraLocomotion>();
					if (null != camLoc && null != person && null != person.character)
					{
						var pos = person.character.Position;
						camLoc.SetTarget(new Vector3(pos.x, Railroad.RailroadYOffset, pos.z));						
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// IsActive mirrors visibility so GetPortrait can tell free pooled portraits from used
		/// ones.
		/// </summary>
		public void Show()
		{
			_isActive = true;
			_go.SetActive(true);
		}

		public void Hide()
		{
			_isActive = false;
			_go.SetActive(false);
		}
	}
}
