/*
 * Reads the scoreboard ids and names from SpecialModifiers.Context at construction and answers
 * per-board queries from a private dictionary of Board records keyed by board id. Each query looks
 * the id up and falls back to a default when the id is absent: false for validity, a fresh empty
 * list for rows, -1 for the entry count. Load and LoadBoard store the given callback in one shared
 * field, replacing any earlier one, and invoke it at once with false. _showError reports a
 * localized network error and calls that same stored callback with false.
 */
using System;
using System.Collections.Generic;

public class LeaderboardManager
{
    /// <summary>
    /// One leaderboard entry as shown to the player; a plain field holder.
    /// </summary>
    public class Row
    {
        public int rank;
        public string name;
        public UInt64 userId;
        public int score;
        public DateTime date;
    };

    /// <summary>
    /// Cached state of one board. A new Board starts with no rows, a count of -1 and isValid false,
    /// so it reads as not yet loaded.
    /// </summary>
    private class Board
    {
        public readonly List<Row> rows;
        public int totalEntriesCount;
        public bool isValid;
        public string boardName;

        public Board()
        {
            rows = new List<Row>();
            totalEntriesCount = -1;
            isValid = false;
            boardName = string.Empty;
        }
    }

    /// <summary>
    /// Only the most recent callback is kept: each Load or LoadBoard call overwrites it, and
    /// _showError reports to whichever was stored last.
    /// </summary>
    private ScoreUpdatedResult _callbacks;
    /// <summary>
    /// Filled in the constructor in the same order as context.scoreBoards, so index i of _boardIds
    /// and _boardNames describes the same board.
    /// </summary>
    private List<string> _boardIds = new List<string>();
    private List<string> _boardNames = new List<string>();

    private readonly Dictionary<string, Board> _leaderboards = new Dictionary<string, Board>();

    public LeaderboardManager()
    {
        var context = SpecialModifiers.Context;
        for (var i = 0; i < context.scoreBoards.Length; i++)
        {
            var scoreBoard = context.scoreBoards[i];
            _boardIds.Add(scoreBoard.id);
            _boardNames.Add(scoreBoard.name);
        }
    }

    public void Destroy()
    {
    }

    private void _log(string str)
    {
    }

    /// <summary>
    /// Returns the live list rather than a copy, so a caller that changes it changes the manager's
    /// board ids.
    /// </summary>
    public List<string> BoardIds
    {
        get { return _boardIds; }
    }

    public void Load(ScoreUpdatedResult callback = null)
    {
        _log("UpdateLeaderboards +");
        _callbacks = callback;
        if(_callbacks != null)
            _callbacks(false);
        _log("UpdateLeaderboards -");
    }

    public void LoadBoard(string boardId, ScoreUpdatedResult callback = null)
    {
        _log("UpdateLeaderboard " + boardId + " +");
        _callbacks = callback;
        if(_callbacks != null)
            _callbacks(false);
        _log("UpdateLeaderboard" + boardId + " -");
    }

    public bool IsBoardValid(string boardId)
    {
        // An unknown id gives false, the same answer as a known board whose isValid flag is still
        // false.
        var lb = _leaderboards.ContainsKey(boardId) ? _leaderboards[boardId] : null;
        return lb != null && lb.isValid;
    }

    public bool IsBoardLoading(string boardId)
    {
        return false;
    }

    public List<Row> GetScore(string boardId)
    {
        var lb = _leaderboards.ContainsKey(boardId) ? _leaderboards[boardId] : null;
        // An unknown id gets a new empty list on each call; a known id returns the board's own
        // rows list, which callers then share.
        if(lb == null) return new List<Row>();

        return lb.rows;
    }

    public int GetTotalEntriesCount(string boardId)
    {
        var lb = _leaderboards.ContainsKey(boardId) ? _leaderboards[boardId] : null;
        if (lb != null)
        {
            return lb.totalEntriesCount;
        }
        // -1 matches the Board default, so callers cannot tell an unknown id from a board whose
        // count was never set.
        return -1;
    }

    private void _showError(string text = null)
    {
        if(UIManager.IsAlive)
            UIManager.instance.InfoPanel.AddText(SystemClassExtension.Localize("Network Error", ELCategory.UGUI)  + (text != null ? ("\n\n" + text) : string.Empty));

        // The callback fires even when the UI is not alive and no panel text was added.
        if(_callbacks != null)
            _callbacks(false);
    }

    public void Update(float dt)
    {
    }

    public void SubmitScore(string boardId, Int32 score)
    {
        var lb = _leaderboards.ContainsKey(boardId) ? _leaderboards[boardId] : null;
        if(lb == null) return;
    }
}
