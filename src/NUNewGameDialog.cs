/*
 * Shows the new-game options dialog: Show copies the saved Options into private flags and toggles,
 * the toggle handlers update the flags, and OnButtonClicked writes them back to Options and saves.
 * Turning the tutorial on forces the introduction on and locks its toggle; turning it off unlocks
 * the toggle again. The introduction always starts on, regardless of saved Options.
 */
using UnityEngine;
using UnityEngine.UI;

public class NUNewGameDialog : NUDialog<NUNewGameDialog>
{
    public Image picture;
    public Text infoText;
    public Toggle hardcoreModeToggle;
    public Toggle needTutorialToggle;
    public Toggle introductionToggle;
    public Toggle sandBoxToggle;

    private bool _hardcoreMode;
    private bool _needTutorial;
    private bool _introduction;
    private bool _sandBox;

    public void Show()
    {
        SetDialogLocalizedCaption("New Game".Localize(ELCategory.GameLogic));
        infoText.text = "Walter Reed".Localize(ELCategory.Name);
        _hardcoreMode = Options.HardcoreMode;
        hardcoreModeToggle.isOn = _hardcoreMode;
        _needTutorial = Options.NeedTutorial;
        needTutorialToggle.isOn = _needTutorial;
        _sandBox = Options.SandBox;
        sandBoxToggle.isOn = _sandBox;
        _introduction = true;
        introductionToggle.isOn = _introduction;

        if (_needTutorial)
        {
            _introduction = true;
            introductionToggle.isOn = true;
            introductionToggle.interactable = false;
        }
        else
        {
            introductionToggle.interactable = true;
        }

        Show(true);
    }

    /// <summary>
    /// Marks the new game to enter town automatically and persists the chosen flags. In hardcore
    /// mode it also builds a Difficulties list holding a NoSaves entry with a coefficient of 1.5.
    /// </summary>
    public void OnButtonClicked()
    {
        Options.AutomaticallyEnterTown = true;
        Options.HardcoreMode = _hardcoreMode;
        Options.NeedTutorial = _needTutorial;
        Options.Introduction = _introduction;
        Options.SandBox = _sandBox;
        Options.Save();
        Difficulties diff = new Difficulties();

       if (_hardcoreMode)
        {
            diff.list.Add(new Difficulty() {flag = EHardcoreOptions.NoSaves, koeff = 1.5f});
        }
    }

    public void OnHardcoreModeToggled(bool on)
    {
        _hardcoreMode = on;
    }
    
    /// <summary>
    /// The same rule as in Show is applied here, so the introduction toggle stays consistent when
    /// the tutorial setting changes at runtime.
    /// </summary>
    public void OnNeedTutorialToggled(bool on)
    {
        _needTutorial = on;
        if (on)
        {
            _introduction = true;
            introductionToggle.isOn = true;
            introductionToggle.interactable = false;
        }
        else
        {
            introductionToggle.interactable = true;
        }
    }
    
    public void OnSkipPrefaceToggled(bool on)
    {
        
    }
    
    public void OnSandBoxToggled(bool on)
    {
        _sandBox = on;
    }
}
