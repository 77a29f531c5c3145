/*
 * Tracks two kinds of game level. The static part turns an in-game date into a level by evaluating
 * gameLevelCurve on the days since GameTimeLine.startDate. DateByLevel inverts that curve by
 * search, and CurrentLevel caches the result for the current timeline date. The instance part
 * keeps a rolling list of daily score totals and raises CurrentLevelByScore when the average over
 * a full window beats the last recorded maximum by levelUpRate. Load must run before AddScore so
 * the list exists, and Data carries the state in and out.
 */
using System;
using UnityEngine;

using System.Collections.Generic;
using System.Text;

using Data = GameLevel.Data;

/// <summary>
/// Main game level system. Calcuated dinamically by game time and player progress. Affected by game logic. Affect game logic.
/// </summary>
public class GameLevel
{
    /// <summary>
    /// Together with _level forms a one-entry cache, shared by all instances, that CurrentLevel
    /// reads.
    /// </summary>
    private static DateTime _cachedCurrentDate;
    private static int _level = 0;

    // score system:
    /// <summary>
    /// Game level by score system. Affect PotionPrice
    /// </summary>
    public int CurrentLevelByScore { get; private set; }
    /// <summary>
    /// Day of the last score entry; AddScore compares only year, month and day, so the time of day
    /// never starts a new entry.
    /// </summary>
    private DateTime _lastChangeDate;
    /// <summary>
    /// Average that triggered the last level up, or the start value; the level-up threshold is this
    /// times 1 + levelUpRate.
    /// </summary>
    private int _maxScore;
    /// <summary>
    /// Daily totals, index 0 being the current day and higher indexes older days; trimmed to
    /// daysCountForScoreAssessment entries when a new day starts.
    /// </summary>
    private List<int> _scoreByDaysList;

    public static float LevelByDate(DateTime dt)
    {
        float days = (float)(dt - GameTimeLine.startDate).TotalDays;

        if (days < 0)
            return 0;

        SpecialModifiersContext context = SpecialModifiers.Context;
        return context.gameLevelCurve.Evaluate(days);

    }

    /// <summary>
    /// Scans forward in 500-day steps to the first sample at or above level, scans back to the last
    /// sample below it, then bisects until the value is within 0.001 of level or 101 steps pass. If
    /// the curve gives 1 at day 0 and 4 at day 500, level 3 brackets 0..500. The forward scan only
    /// exits once the curve reaches level.
    /// </summary>
    public static DateTime DateByLevel(float level)
    {
        if (level <= 0)
            return GameTimeLine.startDate;

        SpecialModifiersContext context = SpecialModifiers.Context;
        float left = 0;
        int days = 0;
        float value;
        while (true)
        {
            left = days * 500;
            value = context.gameLevelCurve.Evaluate(left);
            if (value >= level)
                break;
            days++;
        }
        float right = left;
        for (; days >= 0; days--)
        {
            left = days * 500;
            value = context.gameLevelCurve.Evaluate(left);
            if (value < level)
                break;
        }

        // If every sample is at or above level, the loop ends with left at day 0, so the lower
        // bound is the start date.
        float best = left;
        int repeatCounter = 0;
        do
        {
            left = (best + right) / 2;
            value = context.gameLevelCurve.Evaluate(left);
            if (value < level)
                best = left;
            else
                right = left;

            if (++repeatCounter > 100)
                break;
        } while (Mathf.Abs(value - level) > 0.001f);

        DateTime newDateTime = GameTimeLine.startDate;
        newDateTime = newDateTime.AddDays(((best + right) / 2));

        return newDateTime;
    }

    /// <summary>
    /// Truncates the curve value, so 3.9 gives 3; returns 0 while no timeline exists, and
    /// recomputes only when the timeline date differs from the cached one.
    /// </summary>
    public static int CurrentLevel
    {
        get
        {
            if (Game.timeLine == null)
                return 0;

            if (_cachedCurrentDate == Game.timeLine.Date)
                return _level;

            _cachedCurrentDate = Game.timeLine.Date;
            _level = (int)LevelByDate(_cachedCurrentDate);
            return _level;
        }
    }

    // logic:

    public static void SetDebugLevel(int level)
    {
    }

    /// <summary>
    /// Level 1, the configured start max score and an empty list; lastChangeDate keeps its default,
    /// so the first AddScore opens a new day.
    /// </summary>
    public static GameLevel.Data GetInitDate()
    {
        return new Data
        {
            currentLevel = 1,
            maxScore = SpecialModifiers.Context.startMaxScore,
            scoreList = new List<int>()
        };
    }

    public GameLevel.Data GetSaveData()
    {
        Data data = new Data();
        data.lastChangeDate = _lastChangeDate;
        data.maxScore = _maxScore;
        data.currentLevel = CurrentLevelByScore;
        data.scoreList = new List<int>();
        foreach (int val in _scoreByDaysList)
        {
            data.scoreList.Add(val);
        }
        return data;
    }

    /// <summary>
    /// A null data or null list loads as empty; the list is copied, so the given Data stays
    /// independent of later score changes.
    /// </summary>
    public void Load(Data data)
    {
        if (data == null)
            data = new Data();

        _lastChangeDate = data.lastChangeDate;
        _maxScore = data.maxScore;
        CurrentLevelByScore = data.currentLevel;
        if (data.scoreList == null)
        {
            data.scoreList = new List<int>();
        }
        _scoreByDaysList = new List<int>();
        foreach (int val in data.scoreList)
        {
            _scoreByDaysList.Add(val);
        }
    }

    /// <summary>
    /// A new day pushes a zero entry at the front, adds the score, then drops entries past the
    /// window: with a window of 3 and [5, 7, 9], a new day gives [score, 5, 7]. Every call ends
    /// with a level-up check.
    /// </summary>
    public void AddScore(int score)
    {
        DateTime currDate = Game.timeLine.Date;
        if (_lastChangeDate.Year == currDate.Year &&
            _lastChangeDate.Month == currDate.Month &&
            _lastChangeDate.Day == currDate.Day)
        {
            // same day
            WriteScore(score);
        }
        else
        {
            // new day
            _lastChangeDate = Game.timeLine.Date;
            _scoreByDaysList.Insert(0, 0);
            WriteScore(score);
            int daysCount = SpecialModifiers.Context.daysCountForScoreAssessment;
            int deleteCount = _scoreByDaysList.Count - daysCount;
            if (deleteCount > 0)
            {
                _scoreByDaysList.RemoveRange(daysCount, deleteCount);
            }
        }
        CheckLevelUp();
    }

    private void WriteScore(int score)
    {
        if (_scoreByDaysList.Count == 0)
            _scoreByDaysList.Insert(0, 0);
        _scoreByDaysList[0] += score;
    }

    /// <summary>
    /// At most one level per call. With maxScore 100 and levelUpRate 0.2 the threshold is 120; an
    /// average of 130 raises the level and sets maxScore to 130, so the next threshold is 156.
    /// </summary>
    private void CheckLevelUp()
    {
        float averageScore = GetAverageScore();

        if (MathHelper.IsZero(averageScore))
            return;

        if (averageScore <= GetAverageScoreForLevelUp())
            return;

        _maxScore = (int)averageScore;
        CurrentLevelByScore++;
    }

    private float GetAverageScoreForLevelUp()
    {
        return _maxScore * (1 + SpecialModifiers.Context.levelUpRate);
    }

    /// <summary>
    /// Returns 0 when the window size is 0 or fewer days than the window are stored, which holds
    /// level-ups back until a full window exists.
    /// </summary>
    private float GetAverageScore()
    {
        SpecialModifiersContext context = SpecialModifiers.Context;
        int daysCount = context.daysCountForScoreAssessment;
        if (daysCount == 0 || _scoreByDaysList.Count < daysCount)
            return 0;

        float sum = 0;
        foreach (int val in _scoreByDaysList)
        {
            sum += val;
        }
        return sum / _scoreByDaysList.Count;
    }

    public void DrawDebugInfo(Rect pos)
    {
        // Each row is 200 by 25 pixels, and rows sit 27.5 pixels apart.
        pos.width = 200;
        pos.height = 25;
        float shift = pos.height * 1.1f;

        SpecialModifiersContext context = SpecialModifiers.Context;

        StringBuilder sb = new StringBuilder();

        sb.Append("Game level by score: " + CurrentLevelByScore);
        GUI.Label(pos, sb.ToString(), UIHelper.GUIStyleFontBold);
        pos.y += shift;

        sb = new StringBuilder();
        sb.Append("Average: ");
        sb.Append(GetAverageScore().ToString("0"));
        sb.Append(" / ");
        sb.Append(GetAverageScoreForLevelUp().ToString("0"));
        GUI.Label(pos, sb.ToString(), UIHelper.GUIStyleFontBold);
        pos.y += shift;

        sb = new StringBuilder();
        sb.Append("Full score: " + Game.player.Score);
        GUI.Label(pos, sb.ToString(), UIHelper.GUIStyleFontBold);
        pos.y += shift;

        sb = new StringBuilder();
        sb.Append("Last max score: " + _maxScore);
        GUI.Label(pos, sb.ToString(), UIHelper.GUIStyleFontBold);
        pos.y += shift;

        sb = new StringBuilder();
        sb.Append("Level up rate: " + context.levelUpRate);
        GUI.Label(pos, sb.ToString(), UIHelper.GUIStyleFontBold);
        pos.y += shift;

        sb = new StringBuilder();
        sb.Append("Days count: " + context.daysCountForScoreAssessment);
        GUI.Label(pos, sb.ToString(), UIHelper.GUIStyleFontBold);
        pos.y += shift;

        sb = new StringBuilder();
        sb.Append("Money rate: " + context.playerScoreFromMoney);
        GUI.Label(pos, sb.ToString(), UIHelper.GUIStyleFontBold);
        pos.y += shift;

        sb = new StringBuilder();
        sb.Append("Exp rate: " + context.playerScoreFromExp);
        GUI.Label(pos, sb.ToString(), UIHelper.GUIStyleFontBold);
        pos.y += shift;

        pos.y += shift;
        for (int i = 0, cnt = _scoreByDaysList.Count; i < cnt; i++)
        {
            GUI.Label(pos, "day: " + i + ", score: " + _scoreByDaysList[i], UIHelper.GUIStyleFontBold);
            pos.y += shift;
        }
    }

    public class Data
    {
        public List<int> scoreList;
        public DateTime lastChangeDate;
        public int maxScore;
        public int currentLevel;
    }

}
