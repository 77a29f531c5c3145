/*
 * Runs a settings dialog with graphics, audio and misc sections, including ambient sound and
 * hi-res textures. Show records sound, screen, language and units values and loads the controls.
 * Sound, hi-res textures, fullscreen and language changes take effect at once. OK applies all
 * control values and saves Options. Cancel and close restore the recorded values and call any
 * pending CallBackResult with false. Language entries follow LocalizationHelper.LanguageOrder
 * rather than enum order, and a real language change is reported to the statistics manager.
 * _inShow keeps change handlers from reacting while code sets control values.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NUGameOptionsDialog2 : NUDialog<NUGameOptionsDialog2>, ILocalized
{
	/**
	 * Tabs
	 */
	[Header( "Tabs" )]
	public GameObject graphicsSection;
	public GameObject audioSection;
	public GameObject miscSection;
    public GameObject eventsSection;

	/**
	 * Graphics Tab
	 */
	[Header( "Graphics Tab" )]
	public Toggle	hiRestextures;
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
    public Toggle   ambientOn;
    public Slider   ambientVolume;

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
    /// Greater than zero while code sets control values; OnToggleChanged returns early then, and
    /// Update skips its fullscreen sync.
    /// </summary>
    private int _inShow;
    private int _winWidth;
    private int _winHeighth;
    private int _nativeWidth;
    private int _nativeHeight;

    /// <summary>
    /// Values recorded by Show and restored by Revert. Hi-res textures and the misc toggles are not
    /// among them.
    /// </summary>
    private bool _saveShadows;
    private bool _saveFullScreen;
    private bool _saveRunInBackground;

    private bool _saveSoundOn;
    private float _saveSoundVolume;
    private bool _saveMusicOn;
    private float _saveMusicVolume;
    private bool _saveAmbientOn;
    private float _saveAmbientVolume;

    private ELLanguage _saveLanguage;
    private EUnitsSystem _saveUnitsSystem;

    DialogResult CallBackResult { get; set;}

	public void Awake()
	{
		List<Dropdown.OptionData> options = new List<Dropdown.OptionData >();
        // Dropdown index i corresponds to LanguageOrder[i]. Show maps back with IndexOf, and
        // OnLanguageChanged maps forward by index.
        var languages = LocalizationHelper.LanguageOrder;
        for( int i = 0; i < languages.Length; ++i )
		{
			string langName = LocalizationHelper.LanguageName( languages[i] );
            options.Add( new Dropdown.OptionData( langName.Localize(ELCategory.Name) ) );
		}
		
		languageDropdown.options = options;
        _fillUnitSystemDropdown();
        
        LocalizationHelper.RegisterLocalized( this );
	}

	public void Update()
	{
		// Keeps the fullscreen toggle in line with the real screen when it changes outside the
		// dialog. The counter keeps OnToggleChanged from resizing the screen in reply.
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
        // Dropdown index i maps to the enum value cast from i; Apply reads it back the same way.
        for (int i = 0; i < System.Enum.GetValues(typeof(EUnitsSystem)).Length; ++i)
        {
            string systemName = ((EUnitsSystem)i).ToString();
            options.Add(new Dropdown.OptionData(systemName.Localize(ELCategory.Name)));
        }

        unitsSystemDropdown.options = options;
    }

    public void Show( int startingTab = -1 )
    {
        // Raised before loading controls so their change handlers do not act on these values.
        _inShow++;

        SetDialogLocalizedCaption( "Game Settings".Localize( ELCategory.GameLogic ) );

        soundOn.isOn = _saveSoundOn = SoundManager.SoundOn;
        soundVolume.value = _saveSoundVolume = SoundManager.SoundVolume;
        soundVolume.interactable = soundOn.isOn;
		
        musicOn.isOn = _saveMusicOn = SoundManager.MusicOn;
        musicVolume.value = _saveMusicVolume = SoundManager.MusicVolume;
        musicVolume.interactable = musicOn.isOn;

        ambientOn.isOn = _saveAmbientOn = SoundManager.AmbientOn;
        ambientVolume.value = _saveAmbientVolume = SoundManager.AmbientVolume;
        ambientVolume.interactable = ambientOn.isOn;
        
        // Hi-res textures are read from Game, not Options. The toggle is disabled when Game
        // reports they cannot be used.
        hiRestextures.isOn = Game.UseHiResTextures;
        hiRestextures.interactable = Game.CanUseHiResTextures;
        hardwareShadows.isOn = _saveShadows = Options.UseRealtimeShadows;
        fullScreen.isOn = _saveFullScreen = Options.FullScreen;
        runInBackground.isOn = _saveRunInBackground = Options.RunInBackground;

        _saveLanguage = Options.Language;
        _saveUnitsSystem = Options.UnitsSystem;

        screenBorderAutoScrolling.isOn = Options.ScreenBorderAutoScrolling;
        automaticallyBuyCoal.isOn = Options.AutomaticallyBuyCoal;
        showMonthlyReport.isOn = Options.ShowMonthlyReport;

		// The last entry of Screen.resolutions is treated as the native size for fullscreen.
		Resolution nativeRes = Screen.resolutions[Screen.resolutions.Length - 1];
		_nativeWidth = nativeRes.width;
		_nativeHeight = nativeRes.height;
		
		// When already fullscreen, the native size is used as the windowed size to return to.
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

		// If the saved language is not in LanguageOrder, IndexOf gives -1.
		languageDropdown.value = LocalizationHelper.LanguageOrder.ToList().IndexOf( _saveLanguage );
		unitsSystemDropdown.value = (int)_saveUnitsSystem;

		_inShow--;
        base.Show( true );
	}

	private void Apply()
	{
        // Copies every control into SoundManager and Options. Language is not set here because
        // OnLanguageChanged has already applied it.
        SoundManager.SoundOn = soundOn.isOn;
        SoundManager.SoundVolume = soundVolume.value;

        SoundManager.MusicOn = musicOn.isOn;
        SoundManager.MusicVolume = musicVolume.value;

        SoundManager.AmbientOn = ambientOn.isOn;
        SoundManager.AmbientVolume = ambientVolume.value;

        Options.UseRealtimeShadows = hardwareShadows.isOn;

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
	/// Restores the recorded values and re-applies Options. Hi-res textures keep whatever
	/// OnToggleChanged last set.
	/// </summary>
	private void Revert()
	{
        SoundManager.SoundOn = _saveSoundOn;
        SoundManager.SoundVolume = _saveSoundVolume;

        SoundManager.MusicOn = _saveMusicOn;
        SoundManager.MusicVolume = _saveMusicVolume;

        SoundManager.AmbientOn = _saveAmbientOn;
        SoundManager.AmbientVolume = _saveAmbientVolume;

        Options.UseRealtimeShadows = _saveShadows;
		Options.RunInBackground = _saveRunInBackground;
		
		Options.FullScreen = _saveFullScreen;
		Screen.fullScreen = Options.FullScreen;
		
		// Undoes any language changes made while the dialog was open.
		LocalizationHelper.SetLanguage( _saveLanguage );
		Options.Language = _saveLanguage;
        Options.UnitsSystem = _saveUnitsSystem;

        Options.Apply();
    }
	
	public void OnButtonOkClicked()
	{
		Apply();
		// Persists the options only after Apply has written them.
		Options.Save();

        if( CallBackResult != null )
        {
            CallBackResult( true );
            // Cleared after the call so it fires at most once.
            CallBackResult = null;
        }

        // A bool argument selects the inherited Show(bool) overload, which hides the dialog.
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
        // Closing the window acts like Cancel.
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

		// Raised while applying, so toggle events caused by this work are ignored.
		_inShow++;
		
        if( toggle == soundOn )
            SoundManager.SoundOn = toggle.isOn;
        else if( toggle == musicOn )
			SoundManager.MusicOn = toggle.isOn;
        else if( toggle == ambientOn )
            SoundManager.AmbientOn = toggle.isOn;
        else if (toggle == hiRestextures)
        {
            // Written to Game at once; not covered by Apply or Revert.
            Game.UseHiResTextures = toggle.isOn;
        }
        else if( toggle == fullScreen )
		{
			// Turning fullscreen on records the current window size and switches to native
			// fullscreen; turning it off restores the recorded window size.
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
        // Has no _inShow check. Values set in Show equal the ones just read, so writing them back
        // changes nothing.
        if( slider == soundVolume )
            SoundManager.SoundVolume = slider.value;
        else if( slider == musicVolume )
            SoundManager.MusicVolume = slider.value;
        else if( slider == ambientVolume )
            SoundManager.AmbientVolume = slider.value;
    }

	public void OnLanguageChanged( int itemId )
	{
        // Reads the dropdown's current value, mapped through LanguageOrder, instead of casting
        // itemId.
        ELLanguage lang = LocalizationHelper.LanguageOrder[languageDropdown.value];

        LocalizationHelper.SetLanguage( lang );

        ELLanguage saveLanguage = Options.Language;
        Options.Language = lang;

        // Reports to statistics only when the stored language actually changed, not when the same
        // language is picked again.
        if (saveLanguage != Options.Language)
            Game.statisticManager.SendEvent(EStatKey.Language, lang.ToString());

        // Destroys the child named "Dropdown List" if it exists.
        var dropList = languageDropdown.transform.FindChild("Dropdown List");
		if( dropList != null )
			Destroy( dropList.gameObject );
        
        int unitsId = unitsSystemDropdown.value;
        // Rebuilds unit names in the new language and keeps the selected index.
        _fillUnitSystemDropdown();
        unitsSystemDropdown.value = unitsId;

    }

    public void OnUnitSystemChanged( int itemId )
    {
        var dropList = unitsSystemDropdown.transform.FindChild( "Dropdown List" );
        if( dropList != null )
            Destroy( dropList.gameObject );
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
