/*
 * Runs a new-game dialog with two pages. On the game-type page the player picks storyline or
 * sandbox and names the session. On the difficulty page one DifficultyOption row is listed per
 * enabled option context. Show resets the dialog to storyline at preset level 2, and
 * _updateGameType refreshes the texts, tints, each row's sandbox flag and a suggested game name.
 * SetDifficultyLevel pushes a preset onto every row while _dontUpdateDifficulty makes
 * _updateDifficulty return early, then recomputes the percentage and preset name once. The main
 * button either leaves the difficulty page or writes the choices to Options and starts loading the
 * game.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NUNewGameDialog3 : NUDialog<NUNewGameDialog3>, ILocalized
{
	public Toggle storylineToggle;
	public Toggle sandboxToggle;
	public TintEffect[] storylineTint;
	public TintEffect[] sandboxTint;
	public Text typeText;
	public Text typeDescText;
	public Button mainButton;
	public Button leftButton;
	public Button rightButton;

	public GameObject buttonHardcoreIcon;

	public Text mainButtonText;

	//Difficulty elements
	public Text difficultyText;
	public Text difficultyNameText;
	public DifficultyOption template;
	public GameObject checkOptions;

	public GameObject gameTypeRootGo;
	public GameObject gameDifficultyRootGo;
	public GameObject difficultyOptionRootGo;
	public GameObject checksRootGo;
	public GameObject btnDifficultyGo;
	public GameObject gameNameObj;
	public InputField gameName;
	/// <summary>
	/// True while the free game (sandbox) type is chosen; read by _updateGameType,
	/// _updateDifficulty and the start path in OnButtonClicked.
	/// </summary>
	bool _sandBox;

	/// <summary>
	/// The difficulty page counts as open exactly when the option root is active; OnButtonClicked
	/// and OnCloseAction use this to step back to the type page instead of acting.
	/// </summary>
	public bool IsShowDifficulty
	{
		get
		{
			return difficultyOptionRootGo.activeSelf;
		}
	}

	/// <summary>
	/// Rows kept sorted by ascending context.order; rebuilt from scratch by _createOptions.
	/// </summary>
	readonly List<DifficultyOption> _options = new List<DifficultyOption>();

	/// <summary>
	/// Clones the template under the template's own parent and activates the clone. The scale is
	/// reset because SetParent keeps the world transform, which can leave a non-unit local scale.
	/// </summary>
	private DifficultyOption _createOption(DifficultyOptionContext oc)
	{
		DifficultyOption result = Instantiate(template);
		result.gameObject.SetActive(true);
		result.transform.SetParent(template.transform.parent);
		result.transform.localScale = Vector3.one;
		result.Init(this, oc);
		return result;
	}

	/// <summary>
	/// Preset index; the left and right buttons keep it within 0 to 4.
	/// </summary>
	private int _currentDifficulty;
	/// <summary>
	/// While set, _updateDifficulty does nothing, so bulk changes in SetDifficultyLevel trigger one
	/// recompute at the end.
	/// </summary>
	private bool _dontUpdateDifficulty;
	/// <summary>
	/// One-shot latch so repeated clicks cannot start more than one game load; re-armed by Show.
	/// </summary>
	private bool _enableButtonClick;

	/// <summary>
	/// Going back to the type page re-runs _updateGameType, which also restores the start-button
	/// label that the difficulty page replaced with "Ok".
	/// </summary>
	private void ShowDifficulty(bool show)
	{
		if (show)
		{
			gameTypeRootGo.SetActive(false);
			difficultyOptionRootGo.SetActive(true);
			btnDifficultyGo.SetActive(false);
			checksRootGo.SetActive(true);

			SetDialogLocalizedCaption("Difficulty settings".Localize());
			mainButtonText.text = "Ok".Localize();
		} 
		else
		{
			gameTypeRootGo.SetActive(true);
			difficultyOptionRootGo.SetActive(false);
			btnDifficultyGo.SetActive(true);
			checksRootGo.SetActive(false);

			SetDialogLocalizedCaption("New Game".Localize());
			_updateGameType();
		}
	}

	void _updateGameType()
	{
		var gameTypeName = _sandBox? "NG_FreeGame" : "NG_Campaign";
		var gameTypeDesc = _sandBox ? "NG_FreeGame_Desc" : "NG_Campaign_Desc";

		typeText.text = gameTypeName.Localize();
		typeDescText.text = gameTypeDesc.Localize();
		mainButtonText.text  = (_sandBox ? "NG_Start_FreeGame" : "NG_Start_Campaign").Localize();

		// Storyline-side tints are enabled while sandbox is chosen, and sandbox-side tints while
		// storyline is chosen.
		Array.ForEach(storylineTint, o => o.enabled = _sandBox);
		Array.ForEach(sandboxTint, o => o.enabled = !_sandBox);
		
		foreach (var option in _options)
		{
			option.SetSandbox(_sandBox);
		}

		// Suggests a session name: a fixed first name when none is stored for this mode, otherwise
		// the stored name passed through Increment.
		if (_sandBox)
		{
			if (Options.CurrentSandboxGameName == string.Empty)
				gameName.text = "Sandbox1";
			else
				gameName.text = Options.CurrentSandboxGameName.Increment();
		}
		else
		{
			if (Options.CurrentGameName == string.Empty)
				gameName.text = "Campaign1";
			else
				gameName.text = Options.CurrentGameName.Increment();
		}
	}

	[UsedImplicitly]
	void Awake()
	{
		_createOptions();
		if(SpecialModifiersDebugFlags.Context.visibleGameSessions)
		{
			gameNameObj.SetActive(true);
		}
		LocalizationHelper.RegisterLocalized(this);
	}
	
	/// <summary>
	/// _updateGameType runs before SetDifficultyLevel so every row already has its sandbox flag
	/// when the preset is applied.
	/// </summary>
	public void Show()
	{
		_enableButtonClick = true;
		_movable = false;

		SetDialogLocalizedCaption("New Game".Localize());

		storylineToggle.isOn = true;
		sandboxToggle.isOn = _sandBox = false;

		_updateGameType();

		// Level 2 is the preset named NG_Normal in _updateDifficulty.
		SetDifficultyLevel(2);

		ShowDifficulty(false);
		Show(true);
	}

	public void OnOptionChanged(DifficultyOption opt)
	{
		_updateDifficulty();
	}
	
	/// <summary>
	/// The start button is disabled for a blank name; for example "  " trims to length 0.
	/// </summary>
	public void OnGameNameEdited()
	{
		bool interactable = gameName.text.Trim().Length > 0;
		mainButton.interactable = interactable;
	}

	public void OnButtonClicked()
	{
		// On the difficulty page the main button only returns to the type page.
		if (IsShowDifficulty)
		{
			ShowDifficulty(false);
		}
		else if(_enableButtonClick)
		{
			_enableButtonClick = false;
			// All choices are saved to Options before the loader is called.
			Options.AutomaticallyEnterTown = true;
			Options.SandBox = _sandBox;
			if (_sandBox)
			{
				Options.CurrentSandboxGameName = gameName.text;
			}
			else
			{
				Options.CurrentGameName = gameName.text;
			}
			Options.QuestPanelShown = true;
			Options.Save();
			// The difficulty settings are built from every row, including rows not usable in the
			// chosen mode.
			var opts = new Difficulties(_options);
			NUScreenLoader.NewGame(gameName.text, opts, _sandBox);
		}
	}

	/// <summary>
	/// Destroys old rows, then inserts each enabled context before the first row with a greater
	/// order, so equal orders keep their source order. For example, with rows of order 1 and 3, a
	/// new order-2 row goes to list index 1 and sibling index 2. Rows without a slider are moved
	/// under checkOptions at its first position.
	/// </summary>
	void _createOptions()
	{
		foreach (var o in _options)
			Destroy(o.gameObject);
		_options.Clear();
        
		foreach (var oc in SpecialModifiers.Context.difficultyOptions)
		{
			if (!oc.enabled)
				continue;
			
			var newOption = _createOption(oc);
			var added = false;
			// The length is cached, which stays correct because the loop breaks right after the
			// only Insert.
			for (int i = 0, length = _options.Count; i != length; ++i)
			{
				if (_options[i].context.order > oc.order)
				{
					_options.Insert(i, newOption);
					newOption.transform.SetSiblingIndex(i + 1);
					added = true;
					if (!newOption.HasSlider)
					{
						newOption.transform.SetParent(checkOptions.transform);
						newOption.transform.SetSiblingIndex(0);
					}
					break;
				}
			}

			if (!added)
			{
				_options.Add(newOption);
				if (!newOption.HasSlider)
				{
					newOption.transform.SetParent(checkOptions.transform);
					newOption.transform.SetSiblingIndex(0);
				}
			}
		}
	}


	/// <summary>
	/// Starts from 1 and adds the koeff of each checked row usable in the current mode. For
	/// example, checked rows with 0.25 and -0.1 give 1.15, shown as "115%". Any usable row for
	/// which IsLevel04(_currentDifficulty) is false switches the name to custom.
	/// </summary>
	void _updateDifficulty()
	{
		if (_dontUpdateDifficulty) return;

		//compute koeff
		var koeff = 1f;
		var custom = false;

		foreach (var o in _options)
		{
			if (_sandBox && !o.context.gameUsage.CanBeUsedInSandbox ||
				!_sandBox && !o.context.gameUsage.CanBeUsedInStoryline)
				continue;

			if (o.optionEnabled.isOn)
				koeff += o.difficulty.koeff;

			if (!o.IsLevel04(_currentDifficulty))
				custom = true;
		}

		int level = Mathf.RoundToInt(koeff * 100);

		difficultyText.text = level + "%";

		string difficultyName = "NG_Custom";
		if (!custom)
		{
			// Preset names apply only when no row is custom; a level outside 0 to 4 keeps
			// NG_Custom.
			switch (_currentDifficulty)
			{
				case 0: difficultyName = "NG_Baby"; break;
				case 1: difficultyName = "NG_Easy"; break;
				case 2: difficultyName = "NG_Normal"; break;
				case 3: difficultyName = "NG_Hard"; break;
				case 4: difficultyName = "NG_Impossible"; break;
			}
		}

		difficultyNameText.text = difficultyName.Localize();
	}

	/// <summary>
	/// Applies a preset to every row, enabling a row when the level lies within its activeLevels
	/// and setting its slider from levelValues, which must hold an entry for the level.
	/// </summary>
	public void SetDifficultyLevel(int level)
	{
		_dontUpdateDifficulty = true;
		_currentDifficulty = level;

		foreach(var o in _options)
		{
			// The 0.001 added before truncation keeps a stored value such as 1.9999 at 2 instead
			// of 1.
			int minEab = (int)(o.context.activeLevels.min + 0.001f);
			int maxEab = (int)(o.context.activeLevels.max + 0.001f);
			var enabled = level >= minEab && level >= minEab && level <= maxEab;
			o.optionEnabled.isOn = enabled;

			o.slider.value = o.context.levelValues[level];
		}

		// Disabling the buttons at the ends keeps OnLeftButton and OnRightButton within 0 to 4.
		leftButton.interactable = _currentDifficulty > 0;
		rightButton.interactable = _currentDifficulty < 4;

		_dontUpdateDifficulty = false;
		_updateDifficulty();
	}

	public void OnSandBoxToggled(bool on)
	{
		_sandBox = on;
		_updateGameType();
	}

	public void OnLeftButton()
	{
		SetDifficultyLevel(_currentDifficulty - 1);
	}

	public void OnRightButton()
	{
		SetDifficultyLevel(_currentDifficulty + 1);
	}

	public void OnClickButtonDifficultySettings()
	{
		ShowDifficulty(true);
	}

	/// <summary>
	/// Closing from the difficulty page only returns to the type page; a second close closes the
	/// dialog.
	/// </summary>
	public override void OnCloseAction()
	{
		if(IsShowDifficulty)
		{
			ShowDifficulty(false);
		}
		else
		{
			base.OnCloseAction();
		}
	}
	
	/// <summary>
	/// Rebuilds all rows and returns to the type page, which re-localizes the caption and the type
	/// texts.
	/// </summary>
	public void LocalizationChanged()
	{
		_createOptions();
		ShowDifficulty(false);
	}

	[UsedImplicitlyAttribute]
	void OnDestroy()
	{
		LocalizationHelper.UnregisterLocalized(this);
	}
}
