// Runs the start program (the game as the player starts it) in a process of its own, with its own data folder,
// feeds it typed lines and hands back what it printed.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using NUnit.Framework;

// Each run is a process of its own with its own data folder, so fixtures run side by side.
[assembly: Parallelizable(ParallelScope.Fixtures)]

static class GameRun
{
    // A fresh data folder for one game (saves and settings), kept across the runs that name it.
    public static string NewDataDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    // The start program in a process of its own on that data folder, its input and output redirected.
    public static Process Start(string dataDir)
    {
        ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Start.dll") + "\"")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        info.Environment["GAME_DATA_DIR"] = dataDir;
        return Process.Start(info);
    }

    // The money the text's last look shows in the top panel.
    public static int Money(string text)
    {
        MatchCollection all = Regex.Matches(text, @"animatedMoneyLabel/componentText: \$([\d,]+)");
        return int.Parse(all[all.Count - 1].Groups[1].Value.Replace(",", ""));
    }

    // What the tender's auto-buy paid for coal on the text's last arrival in Salem: Salem's market stock is drawn at
    // random and the auto-buy takes no more than it holds, none when it holds none (the info panel then still shows
    // Portland's Coal x 10).
    public static int SalemCoal(string text)
    {
        Match bought = Regex.Match(text.Substring(text.LastIndexOf("> scene Salem", StringComparison.Ordinal)),
            @"Coal x [1-9] automatically purchased for \$(\d+) ");
        return bought.Success ? int.Parse(bought.Groups[1].Value) : 0;
    }

    public static string Play(string dataDir, params string[] lines)
    {
        using (Process process = Start(dataDir))
        {
            System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
            foreach (string line in lines) process.StandardInput.WriteLine(line);
            process.StandardInput.WriteLine("quit");
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output + error.Result;
        }
    }

    // A copy of the route's game (its data folder) continued with these lines; the output from the continue on.
    public static string Continue(string route, params string[] lines)
    {
        string data = NewDataDir();
        foreach (string file in Directory.GetFiles(route, "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(data, Path.GetRelativePath(route, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        string output = Play(data, new[] { "run 3", "click continueButton", "run 120" }.Concat(lines).ToArray());
        return output.Substring(output.IndexOf("> click continueButton", StringComparison.Ordinal));
    }

    // The README's new-game lines (the first start's change-log notes closed first).
    public static readonly string[] NewGame = { "run 3", "click UIManager/NURoot/NUNotesDialog(Clone)/Panel/TRU/closeButton", "click newGameButton", "run 2", "click NUNewGameDialog3(Clone)/mainButton", "run 120" };

    // The new-game lines and then these.
    public static string[] AfterNewGame(params string[] lines)
    {
        return NewGame.Concat(lines).ToArray();
    }

    // The start program with typed lines sent a batch at a time; each batch's output is read up to a marker line.
    public sealed class Live : IDisposable
    {
        readonly Process process;
        readonly StringBuilder all = new StringBuilder();

        public Live()
        {
            process = Start(NewDataDir());
            process.ErrorDataReceived += (s, e) => { lock (all) all.AppendLine(e.Data); };
            process.BeginErrorReadLine();
            Send(NewGame);
        }

        public string Output { get { lock (all) return all.ToString(); } }

        public string Send(params string[] lines)
        {
            foreach (string line in lines) process.StandardInput.WriteLine(line);
            process.StandardInput.WriteLine("where end-of-batch");
            var batch = new StringBuilder();
            string read;
            while ((read = process.StandardOutput.ReadLine()) != null && !read.Contains("end-of-batch")) batch.AppendLine(read);
            lock (all) all.Append(batch);
            return batch.ToString();
        }

        public void Dispose()
        {
            process.StandardInput.WriteLine("quit");
            process.StandardInput.Close();
            if (!process.WaitForExit(30000)) process.Kill();
            process.Dispose();
        }
    }
}
