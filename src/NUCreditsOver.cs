/*
 * Plays the game-over credits as a single static instance. Show instantiates the prefab under the
 * UI root, starts the credits music and builds the rows. Update scrolls the text, then fades out
 * once the end is reached or Escape or Space is pressed, and then opens the score dialog, whose
 * callback ends the game.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NUCreditsOver : NUBaseComponent
{
    public NUCreditsRow rowTemplate;
    public VerticalLayoutGroup txtContent;
    public CanvasGroup mainGroup; 
    public float speed = 50f;

    private readonly List<NUCreditsRow> _rows = new List<NUCreditsRow>();
    private Vector3 _initialPos;
    private bool _exiting;

    /// <summary>
    /// True from Show until Hide destroys the instance.
    /// </summary>
    public static bool IsActive { get { return _instance != null; } }

    private static NUCreditsOver _instance;
    public static void Show() {
        // Each Show makes a new instance, so its row list starts empty.
        var credits = Instantiate(SpecialModifiersGUI.Context.PrefCreditsGameOver);
        credits.transform.SetParent(UIManager.instance.NURoot, false);
        _instance = credits.GetComponent<NUCreditsOver>();
        var so = SpecialModifiersSound.Context;
            
        Game.soundManager.PlayMusicTrack(so.creditsMusic);

        _instance._prepareRows();
        Game.ResumeTime();
    }

    public static void Hide() {
        if (_instance != null) {
            Destroy(_instance.gameObject);
            _instance = null;
        }
    }

    private NUCreditsRow _createRow(string left, string right)
    {
        var newRow = Instantiate(rowTemplate);
        newRow.gameObject.SetActive(true);
        newRow.transform.SetParent(rowTemplate.transform.parent);
        newRow.transform.localScale = new Vector3(1, 1, 1);

        if(string.IsNullOrEmpty(right))
            newRow.center.text = left;
        else
            newRow.left.text = left;

        newRow.right.text = right;

        return newRow;
    }

    private void Update()
    {
        var deltaTime = Time.deltaTime;
        
        if (_exiting) {
            var alpha = mainGroup.alpha;
            if (alpha > 0) {
                // alpha drops by one per second, so a fade from 1 takes about a second.
                alpha -= deltaTime;
                // When a step takes alpha below zero, it is clamped and _exit runs; after that
                // alpha is not above zero, so this block is skipped.
                if (alpha < 0) {
                    alpha = 0;
                    _exit();
                }
                mainGroup.alpha = alpha;
            }
        }
        
        var pos = txtContent.transform.position;
        var trans = txtContent.GetComponent<RectTransform>();
        var rect = NUToolTip.GetScreenRect(trans);

        var trans2 = txtContent.transform.parent.GetComponent<RectTransform>();
        var rect2 = NUToolTip.GetScreenRect(trans2);

        // Reaching the end and a key skip both start the fade. Only reaching the end unlocks the
        // achievement. The check runs only until the fade starts, so statistics events are sent
        // once.
        var isEndOfText = rect.y > rect2.y + rect2.height;
        if (!_exiting && (isEndOfText ||
            Input.GetKeyDown(KeyCode.Escape) || 
            Input.GetKeyDown(KeyCode.Space))) {
            if (isEndOfText) {
                SALManager.UnlockAchievement(EAchievement.READ_CREDITS_ACHIEVEMENT);
                Game.statisticManager.SendEvent(EStatKey.ReadCredits, "Completely");
            } else {
                Game.statisticManager.SendEvent(EStatKey.ReadCredits, "Interrupted");
            }
            _exiting = true;
        }

        // The text keeps scrolling during the fade.
        pos.y += deltaTime * speed;
        txtContent.transform.position = pos;
    }

    private void _prepareRows()
    {
        var rows = SpecialModifiers.Context.credits;
        // A new instance from Show always takes this branch; the rewind only happens on another
        // call on the same instance.
        if (_rows.Count == 0)
        {
            foreach (var row in rows)
            {
                var r = _createRow(row.left, row.right);
                _rows.Add(r);
            }
            _initialPos = txtContent.transform.position;
        }
        else
        {
            txtContent.transform.position = _initialPos;
        }
    }

    private void _exit()
    {
        // Any result from the score dialog ends the game with Game.Over(false).
        UIManager.instance.ScoreDialog.ShowAfterGameOver(new DialogResultInt((result, value) => {
            Game.Over(false);
        }));
    }
}
