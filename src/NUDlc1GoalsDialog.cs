/*
 * Shows the DLC construction progress as a fill bar and a percentage, with three fixed specialist
 * jobs and names. Show sets the bar to the current counter value. Update then replays the rise
 * from the last baseline over two time units and adopts the new value as the baseline.
 * FirstModalShow defers showing while the dimmer is up.
 */
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;

public class NUDlc1GoalsDialog : NUDialog<NUDlc1GoalsDialog>
{
    private const float AnimationTime = 2;

    public enum EState { Idle, Increasing, JustIncreased }

    public Button okButton;
    public Image constructionProgress;
    public Text constructionProgressText;
    public Image[] specialistIcons;
    public Text[] specialistJobs;
    public Text[] specialistNames;

    private EState _state;
    private int _progress;
    private int _oldProgress;
    private float _animationTime;

    [UsedImplicitly]
    private void Awake()
    {
        okButton.onClick.RemoveAllListeners();
        okButton.onClick.AddListener(OnOkButtonClick);
    }

    public override void Show(bool show = true)
    {
        base.Show(show);
        SetDialogLocalizedCaption("Rail-rolling Plant Construction".Localize(ELCategory.GameLogic));
        _state = EState.Idle;

        _progress = Game.questManager.CounterValue(Game.player.DLC_1_TotalProgressCounter);
        // The counter is a percent: 45 gives fill 0.45 and "45%".
        float value = (float)_progress / 100;
        constructionProgress.fillAmount = value;
        constructionProgressText.text = _progress + "%";

        // specialist icons
        specialistJobs[0].text = "Medic".Localize(ELCategory.DLC1);
        specialistJobs[1].text = "Engineer".Localize(ELCategory.DLC1);
        specialistJobs[2].text = "Superintendent".Localize(ELCategory.DLC1);
        specialistNames[0].text = UIHelper.LocalizedPersonName("LaFayette Guild");
        specialistNames[1].text = UIHelper.LocalizedPersonName("William Palmer");
        specialistNames[2].text = UIHelper.LocalizedPersonName("Andrew Carnegie");
    }

    public void FirstModalShow()
    {
        if (NUDimmer.Activated())
        {
            // NUDimmer shows it once its dialog stack empties, so it doesn't open under another
            // modal.
            NUDimmer.CallWhenInactive = this;
        }
        else
        {
            Show();
        }
    }

    private void OnOkButtonClick()
    {
        OnCloseAction();
    }

    [UsedImplicitly]
    private void Update()
    {
        if (_state == EState.Idle)
        {
            // Only a rise animates; a drop leaves the bar as Show set it and the baseline
            // unchanged.
            if (_progress > _oldProgress)
            {
                _animationTime = AnimationTime;
                _state = EState.Increasing;
            }
        }
        else if (_state == EState.Increasing)
        {
            float delta = Game.RealDeltaTime;
            _animationTime -= delta;
            // Clamping stops a long frame from overshooting; at zero the final frame draws the
            // full value.
            _animationTime = Mathf.Clamp(_animationTime, 0, AnimationTime);
            if (MathHelper.IsZero(_animationTime))
            {
                _state = EState.JustIncreased;
            }

            // Example: old 20, new 60 and 0.5 left give percent 0.75 and progress 50, shown as
            // "50%".
            float percent = (AnimationTime - _animationTime) / AnimationTime;
            float progress = _oldProgress + (_progress - _oldProgress) * percent;

            float value = progress / 100;
            constructionProgress.fillAmount = value;
            constructionProgressText.text = (int) progress + "%";
        }
        else if (_state == EState.JustIncreased)
        {
            _state = EState.Idle;
            // The next Show animates only further gains.
            _oldProgress = _progress;
        }
    }
}
