/*
 * Runs a second new-game dialog with a game name field and difficulty options. Awake creates one
 * row from the template for each difficulty option enabled in the global modifiers context. The
 * preset slider switches those rows on and off and sets their sliders per level, and
 * UpdateDifficulty sums the coefficients of the switched-on rows into a percentage and a named
 * tier. While the customize toggle is on, the preset slider is hidden every frame so the rows are
 * edited by hand. Turning customize off resets the preset to level 2.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class NUNewGameDialog2 : NUDialog<NUNewGameDialog2>
{
    public InputField gameName;
    public Image picture;
    public Text infoText;
    public Toggle needTutorialToggle;
    public Toggle sandBoxToggle;
    public Slider difficultySlider;
    public Toggle customizeToggle;
    public Button mainButton;
    public Text difficultyText;
    public Text difficultyNameText;
    public DifficultyOption template;
    private bool _needTutorial;
    private bool _sandBox;
    private readonly List<DifficultyOption> _options = new List<DifficultyOption>();

    /// <summary>
    /// Clones the hidden template under the same parent, activates it, resets its scale to one and
    /// initialises it with this dialog and its context.
    /// </summary>
    private DifficultyOption _createOption(DifficultyOptionContext oc)
    {
        DifficultyOption option = Instantiate(template);
        option.gameObject.SetActive(true);
        option.transform.SetParent(template.transform.parent);
        option.transform.localScale = Vector3.one;
        option.Init(this, oc);
        return option;
    }

    [UsedImplicitly]
    private void Awake()
    {
        foreach (DifficultyOptionContext oc in BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.difficultyOptions)
        {
            if (oc.enabled)
                _options.Add(_createOption(oc));
        }
    }

    [UsedImplicitly]
    private void Update()
    {
        difficultySlider.gameObject.SetActive(!customizeToggle.isOn);
    }

    public void Show()
    {
        SetDialogLocalizedCaption("New Game".Localize(ELCategory.GameLogic));

        // An empty stored name starts at "Game1"; otherwise the last game name is passed through
        // Increment to suggest the next one.
        if (Options.CurrentGameName == String.Empty)
        {
            gameName.text = "Game1";
        }
        else
        {
            gameName.text = Options.CurrentGameName.Increment();
        }

        _needTutorial = Options.NeedTutorial;
        needTutorialToggle.isOn = _needTutorial;
        _sandBox = Options.SandBox;
        sandBoxToggle.isOn = _sandBox;
        // Level 2 is the default preset each time the dialog opens.
        difficultySlider.value = 2;
        Show(true);
    }

    public void OnOptionChanged(DifficultyOption opt)
    {
        UpdateDifficulty();
    }

    public void OnGameNameEdited()
    {
        // The start button is enabled only when the name has characters besides whitespace.
        bool save = gameName.text.Trim().Length > 0;
        mainButton.interactable = save;
    }
    
    public void OnButtonClicked()
    {
        
    }

    /// <summary>
    /// Starts from 1 and adds the coefficient of each switched-on option. Example: coefficients 0.3
    /// and 0.4 give 1.7, shown as "170%" and named "Iron Balls". The checks run from lowest to
    /// highest band, so values between 0.9 and 1.2 keep "Normal".
    /// </summary>
    public void UpdateDifficulty()
    {
        float v = 1;

        foreach (DifficultyOption opt in _options)
        {
            if (opt.optionEnabled.isOn)
                v += opt.difficulty.koeff;
        }
         
        difficultyText.text = Mathf.RoundToInt(v * 100) + "%";
        
        string name = "Normal";
        
        if (v <= 0.6)
            name = "Baby";
        else if (v <= 0.9)
            name = "Easy";
        else if (v >= 2)
            name = "Impossible";
        else if (v >= 1.6)
            name = "Iron Balls";
        else if (v >= 1.2)
            name = "Hard";

        difficultyNameText.text = name.Localize(ELCategory.UGUI);
    }
    
    public void OnDifficultySliderChanged(float newValue)
    {
        // The 0.001 offset guards against float values just below a whole number, such as 1.9999,
        // truncating to the level beneath.
        int val = (int)(newValue + 0.001f);

        foreach (DifficultyOption opt in _options)
        {
            int optmin = (int)(opt.context.activeLevels.min + 0.001f);
            int optmax = (int)(opt.context.activeLevels.max + 0.001f);
            // An option is on only when the chosen level lies within its inclusive active range.
            // Its slider takes the value listed for that level, so levelValues needs an entry for
            // every slider level.
            bool optenabled = val >= optmin && val <= optmax; 
            
            opt.optionEnabled.isOn = optenabled;
            opt.slider.value = opt.context.levelValues[val];
        }
    }
    
    public void OnCustomizeToggled(bool on)
    {
        if (!on)
        {
            difficultySlider.value = 2;
            OnDifficultySliderChanged(2);
        }
    }
    
    public void OnNeedTutorialToggled(bool on)
    {
        _needTutorial = on;
    }

    public void OnSandBoxToggled(bool on)
    {
        _sandBox = on;
    }
}
