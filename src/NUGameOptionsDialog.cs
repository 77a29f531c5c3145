/*
 * Runs a four-tab settings dialog for graphics, audio, events and misc. Show records the current
 * sound, screen, language and units values in the _save fields and loads the controls from Options
 * and SoundManager. Sound toggles, sliders, fullscreen and language take effect at once while the
 * dialog is open. OK applies every control and saves Options. Cancel and close restore the
 * recorded values. In each of these three paths, a pending CallBackResult is called once, with
 * true or false. The _inShow counter marks stretches where code, not the user, changes controls,
 * so change handlers skip them.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NUGameOptionsDialog : NUDialog<NUGameOptionsDialog>, ILocalized
{
	/**
	 * Tabs
	 */
	[Header( "Tabs" )]
	public GameObject graphicsSection;
	public GameObject audioSection;
	public GameObject miscSection;
    public GameObject eventsSection;
	
    /// <summary>
    /// Indexed by _initialTab: the tab handlers below set 0 for graphics, 1 for audio, 2 for events
    /// and 3 for misc.
    /// </summary>
    public Toggle[] tabsArray;

	/**
	 * Graphics Tab
	 */
	[Header( "Graphics Tab" )]
	public Toggle	hardwareShadows;
	public Toggle	fullScreen;
	public CanvasGroup	resolutions;
	public Toggle[]	resToggles;

	/**
	 * Audio Tab
	 */
	[Header( "Audio Tab" )]
	public Toggle	soundOn;
	public Slider	soundVolume;
	public Toggle	musicOn;
	public Slider	musicVolume;

    [Header( "Events Tab" )]
    public Toggle TE_HistoryEventStarted;
    public Toggle TE_HistoryEventEnded;
    public Toggle TE_QuestFailed;
    public Toggle TE_TeammateHealed;
    public Toggle TE_Carriagerepaired;
    public Toggle TE_OfficeOpenClosed;
    public Toggle TE_BankOperationTermEnded;
    public Toggle TE_EveryDay;
    public Toggle TE_Every8Hours;
    public Toggle TE_EveryHour;

    /**
	 * Misc Tab
	 */
    [Header("Misc Tab")]
	public Dropdown	languageDropdown;
	public Dropdown unitsSystemDropdown;
    public Toggle screenBorderAutoScrolling;
    public Toggle automaticallyBuyCoal;
    public Toggle runInBackground;
    public Toggle showMonthlyReport;
    
    /// <summary>
    /// Remembers the last tab opened, so Show(-1) reopens it.
    /// </summary>
    private int _initialTab;
    /// <summary>
    /// Greater than zero while code sets control values; OnToggleChanged returns early then, and
    /// Update skips its sync.
    /// </summary>
    private int _inShow = 0;
    
    /// <summary>
    /// Windowed size to return to when fullscreen is turned off, and native size used when it is
    /// turned on.
    /// </summary>
    private	int	_winWidth;
    private	int	_winHeighth;
    private	int	_nativeWidth;
    private	int	_nativeHeight;
    
    private bool	_saveShadows;
    private bool	_saveFullScreen;
	private bool	_saveRunInBackground;
    
    private bool	_saveSoundOn;
	private float	_saveSoundVolume;
    private bool	_saveMusicOn;
	private float	_saveMusicVolume;
    
    private ELLanguage _saveLanguage;
    private EUnitsSystem _saveUnitsSystem;

    DialogResult CallBackResult { get; set;}

	public void Awake()
	{
		List<Dropdown.OptionData> options = new List<Dropdown.OptionData >();
		// Dropdown index i maps to the enum value cast from i. Show and OnLanguageChanged rely on
		// that same mapping, so it assumes the language values run 0..n-1 without gaps.
		for( int i = 0; i < Enum.GetValues( typeof( ELLanguage ) ).Length; ++i )
		{
			string langName = ((ELLanguage)i).ToString();
			options.Add( new Dropdown.OptionData( langName.Localize(ELCategory.Name) ) );
		}
		
		languageDropdown.options = options;
        _fillUnitSystemDropdown();
        
        LocalizationHelper.RegisterLocalized( this );
	}

	public void Update()
	{
		// Keeps the fullscreen toggle in line with the real screen state when it changes outside
		// the dialog. Raising _inShow stops OnToggleChanged from resizing the screen in reply.
		if( _inShow == 0 && Screen.fullScreen != fullScreen.isOn )
		{
			_inShow++;
			fullScreen.isOn = Screen.fullScreen;
			_inShow--;
		}
	}

    private void _fillUnitSystemDropdown()
    {
        List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
        for (int i = 0; i < Enum.GetValues(typeof(EUnitsSystem)).Length; ++i)
        {
            string systemName = ((EUnitsSystem)i).ToString();
            options.Add(new Dropdown.OptionData(systemName.Localize(ELCategory.Name)));
        }

        unitsSystemDropdown.options = options;
    }

    public void Show( int startingTab = -1 )
    {
        // Raised before loading the controls so their change handlers do not act on these values.
        _inShow++;

        SetDialogLocalizedCaption( "Game Settings".Localize( ELCategory.GameLogic ) );

		soundOn.isOn = _saveSoundOn = SoundManager.SoundOn;
		soundVolume.value = _saveSoundVolume = SoundManager.SoundVolume;
		soundVolume.interactable = soundOn.isOn;
		
		musicOn.isOn = _saveMusicOn = SoundManager.MusicOn;
		musicVolume.value = _saveMusicVolume = SoundManager.MusicVolume;
		musicVolume.interactable = musicOn.isOn;
		
		hardwareShadows.isOn = _saveShadows = Options.UseRealtimeShadows;
		fullScreen.isOn = _saveFullScreen = Options.FullScreen;
        runInBackground.isOn = _saveRunInBackground = Options.RunInBackground;

        _saveLanguage = Options.Language;
        _saveUnitsSystem = Options.UnitsSystem;

        screenBorderAutoScrolling.isOn = Options.ScreenBorderAutoScrolling;
        automaticallyBuyCoal.isOn = Options.AutomaticallyBuyCoal;
        showMonthlyReport.isOn = Options.ShowMonthlyReport;

		// The last entry of Screen.resolutions is taken as the native size for fullscreen.
		Resolution nativeRes = Screen.resolutions[Screen.resolutions.Length - 1];
		_nativeWidth = nativeRes.width;
		_nativeHeight = nativeRes.height;
		
		// When the game is already fullscreen there is no window size to record, so the native
		// size serves as the windowed fallback.
		if( !Screen.fullScreen )
		{
			_winWidth = Screen.width;
			_winHeighth = Screen.height;
		}
		else
		{
			_winWidth = _nativeWidth;
			_winHeighth = _nativeHeight;
		}

		languageDropdown.value = (int)_saveLanguage;
		unitsSystemDropdown.value = (int)_saveUnitsSystem;

		_inShow--;
        base.Show( true );

        // -1 keeps the tab remembered from last time; any other value replaces it before that tab
        // toggle is turned on.
        if( startingTab != -1 )
            _initialTab = startingTab;

        tabsArray[_initialTab].isOn = true;
	}

	private void Apply()
	{
		// Language is not written here because OnLanguageChanged already applied it; the other
		// misc toggles take effect only through this method.
		SoundManager.SoundOn = soundOn.isOn;
		SoundManager.SoundVolume = soundVolume.value;
		SoundManager.MusicOn = musicOn.isOn;
		SoundManager.MusicVolume = musicVolume.value;

        Options.UseRealtimeShadows = hardwareShadows.isOn;

        // The option is set first and then copied to Screen.fullScreen, so both agree.
        Options.FullScreen = fullScreen.isOn;
        Screen.fullScreen = Options.FullScreen;

        Options.UnitsSystem = (EUnitsSystem)unitsSystemDropdown.value;

        Options.ScreenBorderAutoScrolling = screenBorderAutoScrolling.isOn;
        Options.AutomaticallyBuyCoal = automaticallyBuyCoal.isOn;
        Options.ShowMonthlyReport = showMonthlyReport.isOn;

		Options.RunInBackground = runInBackground.isOn;

        Options.Apply();
	}
	
	/// <summary>
	/// Restores only the values Show recorded. Auto scrolling, coal buying and monthly report are
	/// only ever written by Apply, so cancelling leaves them unchanged.
	/// </summary>
	private void Revert()
	{
		SoundManager.SoundOn = _saveSoundOn;
		SoundManager.SoundVolume = _saveSoundVolume;
		SoundManager.MusicOn = _saveMusicOn;
		SoundManager.MusicVolume = _saveMusicVolume;
		Options.UseRealtimeShadows = _saveShadows;
		Options.RunInBackground = _saveRunInBackground;
		
		Options.FullScreen = _saveFullScreen;
		Screen.fullScreen = Options.FullScreen;
		
		// Resets both the live localization and the stored option, undoing any OnLanguageChanged
		// calls made while the dialog was open.
		LocalizationHelper.SetLanguage( _saveLanguage );
		Options.Language = _saveLanguage;
        Options.UnitsSystem = _saveUnitsSystem;

        Options.Apply();
    }
	
	public void OnButtonOkClicked()
	{
		Apply();
		// Save runs after Apply, so the stored options match what the user confirmed.
		Options.Save();

        if( CallBackResult != null )
        {
            CallBackResult( true );
            // Cleared after the call so the callback fires at most once per show.
            CallBackResult = null;
        }

        // false is a bool and cannot convert to int, so this calls the inherited Show(bool) and
        // hides the dialog.
        Show(false);
	}
	
	public void OnButtonCancelClicked()
	{
		Revert();

        if( CallBackResult != null )
        {
            CallBackResult( false );
            CallBackResult = null;
        }

        Show(false);
	}

    public override void OnCloseAction()
    {
        // Closing the window counts as a cancel: values are reverted and the callback gets false.
        Revert();

        if( CallBackResult != null )
        {
            CallBackResult( false );
            CallBackResult = null;
        }


        base.OnCloseAction();
    }

	public void OnToggleChanged( Toggle toggle )
	{
		if( _inShow > 0 )
			return;

		// Raised while applying, so any toggle events triggered during this work are ignored.
		_inShow++;
		
        if( toggle == soundOn )
            SoundManager.SoundOn = toggle.isOn;
        else if( toggle == musicOn )
			SoundManager.MusicOn = toggle.isOn;
		else if( toggle == fullScreen )
		{
			// Example: from a 1280x720 window, turning fullscreen on records 1280x720 and switches
			// to native size; turning it off returns to 1280x720.
			if( toggle.isOn )
			{
				_winWidth = Screen.width;
				_winHeighth = Screen.height;
				Screen.SetResolution( _nativeWidth, _nativeHeight, true );
			}
			else
				Screen.SetResolution( _winWidth, _winHeighth, false );
		}
		
        Options.Apply();
		_inShow--;
	}
	
	public void OnSliderChanged( Slider slider )
	{
        // Has no _inShow check. When Show sets the sliders, it writes back the values it just read
        // from SoundManager.
        if( slider == soundVolume )
            SoundManager.SoundVolume = slider.value;
        else if( slider == musicVolume )
			SoundManager.MusicVolume = slider.value;
	}

	public void OnLanguageChanged( int itemId )
	{
		// itemId is cast straight to the language enum, matching the order built in Awake.
		ELLanguage lang = (ELLanguage)itemId;
		
		LocalizationHelper.SetLanguage( lang );
		Options.Language = lang;
		
		// Destroys the child named "Dropdown List" if one exists.
		var dropList = languageDropdown.transform.FindChild("Dropdown List");
		if( dropList != null )
			Destroy( dropList.gameObject );
        
        int unitsId = unitsSystemDropdown.value;
        // Rebuilds the units list so its names follow the new language, then restores the selected
        // index.
        _fillUnitSystemDropdown();
        unitsSystemDropdown.value = unitsId;

    }

    public void OnUnitSystemChanged( int itemId )
    {
        var dropList = unitsSystemDropdown.transform.FindChild( "Dropdown List" );
        if( dropList != null )
            Destroy( dropList.gameObject );
    }

    /// <summary>
    /// Each tab handler shows its own section, hides the other three and records its index for the
    /// next Show.
    /// </summary>
    public void OnGraphicsToggled( bool on )
	{
		graphicsSection.SetActive( on );
		audioSection.SetActive( !on );
		miscSection.SetActive( !on );
        eventsSection.SetActive( !on );
		_initialTab = 0;
	}

    public void OnAudioToggled(bool on)
	{
		audioSection.SetActive( on );
		graphicsSection.SetActive( !on );
		miscSection.SetActive( !on );
        eventsSection.SetActive( !on );
		_initialTab = 1;
	}

    public void OnEventsToggled( bool on)
    {
        eventsSection.SetActive( on );
        miscSection.SetActive( !on );
        graphicsSection.SetActive( !on );
        audioSection.SetActive( !on );
        _initialTab = 2;
    }

    public void OnMiscToggled(bool on)
	{
		miscSection.SetActive( on );
		graphicsSection.SetActive( !on );
		audioSection.SetActive( !on );
        eventsSection.SetActive( !on );
		_initialTab = 3;
	}

    public void LocalizationChanged()
    {
        SetDialogLocalizedCaption( "Game Settings".Localize( ELCategory.GameLogic ) );
    }

    [UsedImplicitly]
    private void OnDestroy()
    {
        LocalizationHelper.UnregisterLocalized( this );
    }
}
