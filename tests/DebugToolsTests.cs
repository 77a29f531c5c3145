using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using NUnit.Framework;

// The debug tools in one game: the in-game log (BackQuote), the debug panel (Q) with its money and teleport cheats and
// its Economy page, the time scale (keypad + and -) and the hot-keys help (F1).
[TestFixture]
public class DebugToolsTests
{
    string output;

    [OneTimeSetUp]
    public void Play()
    {
        output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            "key BackQuote", "run 1", "look", "key BackQuote", "run 1",
            "key Q", "run 1", "gui +$500", "run 2", "look", "gui Teleport", "run 1", "gui Salem", "run 200", "look",
            "gui Economy", "run 1", "look", "gui Boston", "run 2", "look",
            "key KeypadPlus", "run 1", "key KeypadPlus", "run 1", "look",
            "key KeypadMinus", "run 1", "key KeypadMinus", "run 1", "key KeypadMinus", "run 1", "look",
            "key F1", "run 2", "look"));
    }

    // What the game printed from the n-th time the line was typed up to the next key, gui or set line.
    public static string After(string output, string line, int n = 1)
    {
        int at = -1;
        for (int i = 0; i < n; i++)
        {
            at = output.IndexOf("> " + line + Environment.NewLine, at + 1, StringComparison.Ordinal);
            Assert.GreaterOrEqual(at, 0, "no " + line);
        }
        Match next = Regex.Match(output.Substring(at + 1), "^> (key|gui|set) (?!button: |label: )", RegexOptions.Multiline);
        return next.Success ? output.Substring(at, next.Index + 1) : output.Substring(at);
    }

    [Test]
    public void InGameLogListsTheGamesMessages()
    {
        string log = After(output, "key BackQuote");
        StringAssert.Contains("gui button: [ 1 ] MusicTrack MainMenu played with delay 0", log);
        StringAssert.Contains("gui button: SAVE LOG", log);
    }

    [Test]
    public void MoneyCheatAddsMoneyAndStopsAnalytics()
    {
        string panel = After(output, "gui +$500");
        StringAssert.Contains("gui label: $2,500", panel);
        StringAssert.Contains("Cheats </color>" + Environment.NewLine + "> gui label: <color=#FF0000FF>M </color>", panel);
        StringAssert.DoesNotContain("Analytics event BD VISIT STATION {Value=Salem}", output);
    }

    [Test]
    public void TeleportMovesTheTrainToSalem()
    {
        string salem = After(output, "gui Salem");
        StringAssert.Contains("> scene Salem", salem);
        StringAssert.Contains("TownName: Salem", salem);
        StringAssert.Contains("<color=#FF0000FF>M </color><color=#FF0000FF>T </color>", salem);
    }

    [Test]
    public void EconomyPageListsTheTownsAndARowSwitchesIt()
    {
        string page = After(output, "gui Economy");
        StringAssert.Contains("gui label: <color=#FFEB04FF>PORTLAND</color>", page);
        StringAssert.Contains("gui button: Boston" + Environment.NewLine + "> gui button: Portland" + Environment.NewLine + "> gui button: Salem", page);
        StringAssert.Contains("gui label: <color=#FFEB04FF>BOSTON</color>", After(output, "gui Boston"));
        StringAssert.DoesNotContain("Exception", page);
    }

    [Test]
    public void TimeIsSpedUpAndSlowed()
    {
        StringAssert.Contains("gui label: Time: x4, v ", After(output, "key KeypadPlus", 2));
        StringAssert.Contains("gui label: Time: x1/2, v ", After(output, "key KeypadMinus", 3));
    }

    [Test]
    public void F1ShowsTheHotKeys()
    {
        string help = After(output, "key F1");
        StringAssert.Contains("NUHotKeys(Clone)/table/item(Clone)/Caption: Help", help);
        StringAssert.Contains("NUHotKeys(Clone)/table/item(Clone)/Value: F1", help);
        StringAssert.Contains("/Value: KeypadPlus / KeypadMinus", help);
        StringAssert.DoesNotContain("Exception", output);
    }
}

// The bug report in a fight: F12 pauses the game and opens the form, which refuses an empty report; a report typed and
// sent reaches the tracker stand-in (started here on a free localhost port) with the screenshot and the logs; Report
// and Cancel resume the game, and F12 opens the form again after either, also after the tracker refused the report.
[TestFixture]
public class BugReportTests
{
    const string Pause = "NuPausePanel(Clone)/txt: Tactical pause";
    string output, tracker, issues;

    [OneTimeSetUp]
    public void Play()
    {
        issues = GameRun.NewDataDir();
        Process server = StartTracker(issues);
        StringBuilder served = new StringBuilder();
        try
        {
            Environment.SetEnvironmentVariable("BUGTRACKER_URL", TrackerUrl(server));
            // The report goes out on the game's own threads, in real time: the tracker's answers are read as they come.
            Task.Run(() => { for (string line; (line = server.StandardOutput.ReadLine()) != null;) lock (served) served.AppendLine(line); });
            const string U = "click UIManager/NURoot/";
            using (var game = new GameRun.Live())
            {
                game.Send(U + "NUPanelTop(Clone)/WMTButton", "run 60", "click townObjectRootTr frame/townObjectRootTr/Salem", "run 2",
                    U + "UIWorldMapRouteDialog(Clone)/automaticallyBuyCoal", U + "NUPanelTop(Clone)/WMTButton", "run 120",
                    U + "NUPanelTop(Clone)/WMTButton", "run 120", "click townObjectRootTr frame/townObjectRootTr/Salem", "run 2",
                    U + "UIWorldMapRouteDialog(Clone)/TravelButton", "run 400",
                    U + "NUPersonDialog(Clone)/Main/Chat/ChatWindow/NUChat/Main/ScrollArea/Mask/Rows/Say 2", "run 300",
                    "key F12", "run 1", "gui Report", "run 1", "look",
                    "set Subject: Stuck wagon", "set Description: The wagon stops at the bridge", "run 1", "gui Report");
                // Frames run until the attachments are kept and the status is logged (two minutes at most).
                Stopwatch waited = Stopwatch.StartNew();
                while (!(Served(served).Contains("/attachments ") && game.Output.Contains("Reporting issue status: ")) && waited.Elapsed.TotalMinutes < 2)
                {
                    game.Send("run 1");
                    Thread.Sleep(100);
                }
                game.Send("run 100", "look", "key F12", "run 2", "look", "gui Cancel", "run 2", "look", "key F12", "run 2", "look");
                output = game.Output;
            }
        }
        finally
        {
            server.Kill();
            server.WaitForExit();
            tracker = Served(served);
            server.Dispose();
        }
    }

    // The tracker stand-in on a free localhost port, keeping its issues in dir.
    static Process StartTracker(string dir)
    {
        ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "BugTracker.dll") + "\" \"" + dir + "\"")
        {
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        return Process.Start(info);
    }

    // The address the tracker prints on its first line.
    static string TrackerUrl(Process server)
    {
        string first = server.StandardOutput.ReadLine();
        return first.Substring(first.IndexOf("http://", StringComparison.Ordinal)).Split(',')[0];
    }

    static string Served(StringBuilder served)
    {
        lock (served) return served.ToString();
    }

    [Test]
    public void EmptyReportIsRefused()
    {
        string empty = DebugToolsTests.After(output, "gui Report");
        StringAssert.Contains("gui label: Not all fields are filled", empty);
        StringAssert.Contains("gui button: Report", empty);
        StringAssert.DoesNotContain("Creating.", empty);
    }

    [Test]
    public void ReportReachesTheTrackerWithItsAttachments()
    {
        StringAssert.Contains("Reporting issue status: Creating.GetRequestStreamCallbackGetResponseCallbackCreated!", output);
        StringAssert.Contains("attachments 200 [{\"filename\":\"screenshot.jpg\"", tracker);
        string issue = Path.Combine(issues, "IB-1");
        StringAssert.Contains("\"summary\": \"Stuck wagon\"", File.ReadAllText(Path.Combine(issue, "issue.json")));
        Assert.IsTrue(File.Exists(Path.Combine(issue, "screenshot.jpg")));
        using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(issue, "logs.zip")))
            Assert.IsNotNull(zip.GetEntry("logs/unity_log.txt"));
        StringAssert.DoesNotContain("Exception", output);
    }

    [Test]
    public void F12PausesAndReportOrCancelResumes()
    {
        StringAssert.Contains(Pause, DebugToolsTests.After(output, "gui Report"));
        StringAssert.DoesNotContain(Pause, DebugToolsTests.After(output, "gui Report", 2));
        StringAssert.Contains(Pause, DebugToolsTests.After(output, "key F12", 2));
        StringAssert.DoesNotContain(Pause, DebugToolsTests.After(output, "gui Cancel"));
    }

    [Test]
    public void F12OpensTheFormAgainAfterCancel()
    {
        string again = DebugToolsTests.After(output, "key F12", 3);
        StringAssert.Contains(Pause, again);
        StringAssert.Contains("gui label: Subject:", again);
    }

    // A tracker that refuses the issue (here one at a path it doesn't serve: 404) leaves the submitter idle again.
    [Test]
    public void RefusedReportLeavesTheSubmitterIdle()
    {
        string url = Environment.GetEnvironmentVariable("BUGTRACKER_URL");
        Process server = StartTracker(GameRun.NewDataDir());
        try
        {
            Environment.SetEnvironmentVariable("BUGTRACKER_URL", TrackerUrl(server) + "refused/");
            Jira jira = new Jira();
            jira.CreateIssue(new ReportManager.Report { subject = "Stuck wagon", description = "The wagon stops at the bridge" }, null);
            for (Stopwatch waited = Stopwatch.StartNew(); !jira.IsProcessing && waited.Elapsed.TotalSeconds < 10;) Thread.Sleep(50);
            Assert.IsTrue(jira.IsProcessing, "the report is still in flight");
        }
        finally
        {
            Environment.SetEnvironmentVariable("BUGTRACKER_URL", url);
            server.Kill();
            server.WaitForExit();
            server.Dispose();
        }
    }
}
