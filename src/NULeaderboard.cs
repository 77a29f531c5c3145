/*
 * Displays one named online leaderboard as rows cloned from a template, with status texts for
 * loading, no entries and load failure. StartLoading clears the rows and shows the loading text.
 * Update polls the leaderboard manager each frame while that text is active and calls Complete
 * once the board has stopped loading. Complete then either rebuilds the rows from the fetched
 * scores or shows the error text. Init must set the board name first, since every manager query
 * uses it.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NULeaderboard : NUBaseComponent
{
    public GameObject NoEntriesText;

    public GameObject LoadingText;

    public GameObject LoadErrorText;

    public LeaderboardRow template;

    public GameObject gapTemplate;

    public GameObject spacerTemplate;

    public Color topTenColor;

    private string _leaderboardName;

    private List<LeaderboardRow> _rows = new List<LeaderboardRow>();

    private List<GameObject> _gaps = new List<GameObject>();

    [UsedImplicitly]
    private void Update()
    {
        // With no SALManager or leaderboard manager this does nothing, so the loading text stays
        // up.
        var leaderboardManager = SALManager.instance != null ? SALManager.instance.GetLeaderboardManager() : null;
        if (leaderboardManager == null)
        {
            return;
        }

        if (LoadingText.activeInHierarchy && !leaderboardManager.IsBoardLoading(_leaderboardName))
        {
            this.Complete(leaderboardManager.IsBoardValid(_leaderboardName));
        }
    }

    private LeaderboardRow _createRow(LeaderboardManager.Row entry)
    {
        var newRow = Instantiate(template);
        newRow.gameObject.SetActive(true);
        newRow.transform.SetParent(template.transform.parent);
        newRow.transform.localScale = Vector3.one;
        newRow.rank.text = entry.rank.ToString();
        newRow.playerName.text = entry.name;
        newRow.score.text = entry.score.ToString();
        newRow.date.text = entry.date.ToString("dd-MMM-yyyy");

        // Highlights the row that belongs to the current Steam user.
        newRow.selected.SetActive(entry.userId == SteamManager.UserID);

        // Backgrounds alternate by rank: rank 4 shows evenBack, rank 5 oddBack.
        newRow.evenBack.SetActive(entry.rank % 2 == 0);
        newRow.oddBack.SetActive(entry.rank % 2 == 1);

        if (entry.rank <= 10)
        {
            newRow.playerName.color = this.topTenColor;
        }

        return newRow;
    }

    private void _createGap()
    {
        var gap = Instantiate(gapTemplate);
        gap.gameObject.SetActive(true);
        gap.transform.SetParent(template.transform.parent);
        gap.transform.localScale = Vector3.one;
        _gaps.Add(gap);
    }

    private void _createSpacer()
    {
        var gap = Instantiate(spacerTemplate);
        gap.gameObject.SetActive(true);
        gap.transform.SetParent(template.transform.parent);
        gap.transform.localScale = Vector3.one;
        _gaps.Add(gap);
    }

    private void _clear()
    {
        foreach (var row in _rows)
        {
            Destroy(row.gameObject);
        }

        _rows.Clear();
        foreach (var gap in _gaps)
        {
            Destroy(gap.gameObject);
        }

        _gaps.Clear();
    }

    private void _updateRows(LeaderboardManager leaderboardManager, List<LeaderboardManager.Row> scoreEntries)
    {
        _clear();
        int lastRank = -1;
        foreach (var entry in scoreEntries)
        {
            // Gaps mark skipped ranks: entries ranked 1, 2, 3 then 57 get one gap between 3 and
            // 57, while consecutive ranks get none. The -1 start value prevents a gap before the
            // first entry.
            if (lastRank != -1 && entry.rank > lastRank + 1)
            {
                _createGap();
            }

            var newRow = this._createRow(entry);
            _rows.Add(newRow);
            lastRank = entry.rank;
        }

        var totalEntriesCount = leaderboardManager.GetTotalEntriesCount(_leaderboardName);
        // A trailing gap follows when the last shown rank is below the total, e.g. last rank 60
        // out of 1200 entries.
        if (lastRank < totalEntriesCount)
        {
            _createGap();
        }

        // The spacer always comes last and, like the gaps, is kept in _gaps so _clear destroys it.
        _createSpacer();
    }

    public void Init(string leaderboardName)
    {
        this._leaderboardName = leaderboardName;
    }

    public void StartLoading()
    {
        this._clear();
        NoEntriesText.SetActive(false);
        LoadingText.SetActive(true);
        LoadErrorText.SetActive(false);
    }

    public void Complete(bool noError)
    {
        var leaderboardManager = SALManager.instance != null ? SALManager.instance.GetLeaderboardManager() : null;
        if (leaderboardManager == null)
        {
            return;
        }

        // If a new load has started in the meantime, the view goes back to loading instead of
        // showing stale data.
        if (leaderboardManager.IsBoardLoading(_leaderboardName))
        {
            this.StartLoading();
            return;
        }

        LoadingText.SetActive(false);
        // Rows are built only when the caller reports success and the manager also calls the board
        // valid; a valid empty board shows the no-entries text.
        if (noError && leaderboardManager.IsBoardValid(_leaderboardName))
        {
            var score = leaderboardManager.GetScore(_leaderboardName);
            NoEntriesText.SetActive(score.Count == 0);
            LoadErrorText.SetActive(false);
            this._updateRows(leaderboardManager, score);
        }
        else
        {
            NoEntriesText.SetActive(false);
            LoadErrorText.SetActive(true);
        }
    }
}
