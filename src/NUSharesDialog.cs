/*
 * Animates a balance scale between the player's and the enemy's shares. Showing reads the new
 * share counts, works out the old and new player ratios and starts a 1-second timer. Update moves
 * the ratio along the timer's progress, which sets the bowl percentages and the scale's rotation.
 * When the timer calls back, OnTimer sets the final values, stores them as the baseline for the
 * next showing and refreshes the UI. Hiding the dialog while the enemy holds 50 or more opens the
 * defeat dialog. ResetOnLoad sets the baseline without any animation.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NUSharesDialog : NUDialog<NUSharesDialog>
{
    public enum EState
    {
        Idle,
        MoveScales,
        Finished
    }

    public const int ShareHolderCount = 10;
    /// <summary>
    /// The scale swings across 2 × 40 = 80 degrees.
    /// </summary>
    const float AngleRange = 40.0f;

    public Image imgGear;
    public Image imgScales;
    public Image imgLeftBowlHolder;
    public Image imgRightBowlHolder;
    public Image imgRadialIndoor;
    public Image imgRadialOutdoor;
    public Text textLeftBowl;
    public Text textRightBowl;
    public Text textTimeSpan;
    public Text textDescription;
    public float speedDegPerSecond;
    public Transform messagePanelRootTr;
    public AnimationCurve textScaleCurve;
    public AnimationCurve messageCurve;
    public AnimationCurve scaleTrimmerCurve;

    public NUAnimatedLabel playerAnimLabel;
    public NUAnimatedLabel enemyAnimLabel;

    /// <summary>
    /// Total of the new shares; SetScore multiplies the ratio by it to get the bowl values.
    /// </summary>
    int _sumPlayerEnemyShares;
    float _oldScaleRate;
    float _scaleRate;
    /// <summary>
    /// Change in the player ratio across the animation.
    /// </summary>
    float _delta;
    Timer _timer;
    EState _state;
    bool _enableScaleTrim;
    int _playerShares;
    int _enemyShares;
    int _newPlayerShares;
    int _newEnemyShares;

    [UsedImplicitly]
    public void Awake()
    {
        playerAnimLabel.formatText = "$val$%";
        enemyAnimLabel.formatText = "$val$%";

        // The 2-second duration applies only until _showChange sets it to 1 second.
        _timer = new Timer(2.0f, OnTimer);
    }

    void OnTimer()
    {
        _state = EState.Finished;
        // Moves the scale to its final ratio before the baseline is stored.
        SetScore(_scaleRate);
        _playerShares = Mathf.Clamp(_newPlayerShares, 0, 100);
        _enemyShares = Mathf.Clamp(_newEnemyShares, 0, 100);

        UIManager.instance.UpdateUI();

        UIManager.instance.PanelTop.UpdateInfo();
        SetBowlText(textLeftBowl, _playerShares);
        SetBowlText(textRightBowl, _enemyShares);

        // Sends the statistic only in storyline games and only when the player holds more than 50.
        if (Game.Instance.IsStoryLine && _playerShares > 50)
        {
            Game.statisticManager.SendBigStatistic("Game Win");
        }
    }

    void SetBowlText(Text text, int val)
    {
        val = Mathf.Clamp(val, 0, 100);
        text.text = val + "%";
    }

    protected override DialogCustomize Customize()
    {
        return new DialogCustomize("Shares screen header".Localize(ELCategory.UGUI));
    }

    [UsedImplicitly]
    public void Update()
    {
        float dt = Game.RealDeltaTime;
        imgGear.transform.Rotate(Vector3.forward, 30.0f * dt);

        _timer.Update(dt);
        // After the callback the timer is still updated, but the ratio stops moving.
        if (_state == EState.Finished) return;

        if (_timer.Enable)
        {
            switch (_state)
            {
                case EState.Idle:
                    break;
                case EState.MoveScales:
                    // Linear step: an old ratio of 0.4, a new ratio of 0.6 and progress 0.5 give
                    // 0.5.
                    SetScore(_oldScaleRate + _delta * _timer.Progress);
                    break;
            }
        }
    }

    public override void Show(bool show = true)
    {
        if (show)
        {
            textDescription.text = "Shares dialog description".Localize(ELCategory.GameLogic);

            _showChange();
        }

        base.Show(show);

        // Checked after hiding. If the dialog closes before OnTimer runs, the previous enemy value
        // is used.
        if (!show && _enemyShares >= 50)
        {
            UIManager.instance.GameOverDialog.Show(NUGameOverDialog.EType.Defeat);
        }
    }

    public void FirstModalShow()
    {
        // While the dimmer is active, the showing is handed to it to run once it becomes inactive.
        if (NUDimmer.Activated())
        {
            NUDimmer.CallWhenInactive = this;
        }
        else
        {
            Show();
        }
    }


    void _showChange()
    {
        // Show(true) reaches base.Show again after this call.
        base.Show();

        playerAnimLabel.Clear();
        enemyAnimLabel.Clear();

        _newPlayerShares = Game.economyManager.shareManager.WalterShares();
        _newEnemyShares = Game.economyManager.shareManager.EnemyShares();

        // Clamping x between 0 and x gives max(0, x): −5 becomes 0 and 12 stays 12.
        _newPlayerShares = Mathf.Clamp(_newPlayerShares, 0, _newPlayerShares);
        _newEnemyShares = Mathf.Clamp(_newEnemyShares, 0, _newEnemyShares);

        int playerDeltaShares = _newPlayerShares - _playerShares;
        int enemyDeltaShares = _newEnemyShares - _enemyShares;

        _enableScaleTrim = (playerDeltaShares != 0 || enemyDeltaShares != 0);

        float divider = _playerShares + _enemyShares;
        // Old ratio from the baseline, or 0 when both are 0. Player 30 and enemy 10 give 0.75.
        _oldScaleRate = MathHelper.IsNotZero(divider)
            ? _playerShares/divider
            : 0;
        SetScore(_oldScaleRate);

        _sumPlayerEnemyShares = _newPlayerShares + _newEnemyShares;
        // New ratio: player 40 and enemy 60 give 0.4.
        _scaleRate = _sumPlayerEnemyShares != 0
            ? _newPlayerShares/(float) _sumPlayerEnemyShares
            : 0;
        _scaleRate = Mathf.Clamp01(_scaleRate);
        _delta = _scaleRate - _oldScaleRate;

        _state = EState.MoveScales;
        _timer.Duration = 1.0f;
        _timer.Enable = true;

        // Only the side whose count changed has its label animated from the old value to the new
        // one.
        if (playerDeltaShares != 0)
        {
            playerAnimLabel.SetValue(_playerShares);
            playerAnimLabel.SetValueAnimated(_playerShares + playerDeltaShares);
        }

        if (enemyDeltaShares != 0)
        {
            enemyAnimLabel.SetValue(_enemyShares);
            enemyAnimLabel.SetValueAnimated(_enemyShares + enemyDeltaShares);
        }
    }

    void SetScore(float val)
    {
        // Total 100 with ratio 0.4 gives 40 and 60. The trim curve value c then adds 5c to the
        // left and 5(1 − c) to the right.
        float left = _sumPlayerEnemyShares*val;
        float right = _sumPlayerEnemyShares*(1.0f - val);
        if (_enableScaleTrim)
        {
            float correction = scaleTrimmerCurve.Evaluate(_timer.Progress);
            left += 5.0f*correction;
            right += 5.0f*(1.0f - correction);
        }

        SetBowlText(textLeftBowl, Mathf.RoundToInt(left));
        SetBowlText(textRightBowl, Mathf.RoundToInt(right));
        UpdateScaleRotation(val);
    }

    void UpdateScaleRotation(float val)
    {
        // Ratio 0 gives 320, 0.5 gives 360, and 1 gives 400, which wraps to 40.
        float angle = AngleRange*2.0f*val + 320.0f;
        if (angle > 360.0f) angle -= 360.0f;

        if (_enableScaleTrim)
        {
            angle += 10.0f*scaleTrimmerCurve.Evaluate(_timer.Progress);
        }

        imgScales.transform.localEulerAngles = new Vector3(0, 0, angle);

        // The bowl holders turn by the negated angle to stay level: a scale at 20 puts them at
        // 340.
        angle *= -1;
        if (angle < 0) angle += 360.0f;
        imgRightBowlHolder.transform.localEulerAngles = new Vector3(0, 0, angle);
        imgLeftBowlHolder.transform.localEulerAngles = new Vector3(0, 0, angle);
    }

    public void ResetOnLoad()
    {
        // Baseline equals the current shares, so the next showing animates only changes made after
        // this point.
        _playerShares = _newPlayerShares = Game.economyManager.shareManager.WalterShares();
        _enemyShares = _newEnemyShares = Game.economyManager.shareManager.EnemyShares();
    }
}
