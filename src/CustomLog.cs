/*
 * Keeps an in-game log list and draws it with IMGUI while Game.showCustomLog is set. HandleLog
 * takes a message, stack trace and type; a repeat of the last entry is folded into that entry's
 * counter, and anything else is appended to a static list capped at 100 entries. OnGUI shows the
 * messages on the left and the selected entry's stack trace on the right, with buttons to write
 * the list to a text file or clear it.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomLog : MonoBehaviour {
    /// <summary>
    /// One list entry. Its count holds repeats beyond the first, so the number shown is count + 1.
    /// </summary>
    private class LogMessage {
        public readonly string message;
        public readonly LogType type;
        public readonly string[] stackList;
        public int count;

        public LogMessage(string message, LogType type, string[] stackList) {
            this.message = message;
            this.type = type;
            this.stackList = stackList;
        }
    }

    /// <summary>
    /// Static, so every instance shares the same history.
    /// </summary>
    private static readonly List<LogMessage> _messageList = new List<LogMessage>();
    private const int _maxHistory = 100;

    private Vector2 scrollPos = Vector2.zero;
    private Vector2 scrollPosStack = Vector2.zero;
    /// <summary>
    /// -1 means nothing is selected; Clear resets it to that.
    /// </summary>
    private int _selectedIndex = -1;
    private const float _height = 300;
    private Rect _pos;
    private GUIStyle _style;

    private void Awake() {
        // Only this rect's height is used, for both scroll views.
        _pos = new Rect(0, 0, Screen.width, _height);
        _style = new GUIStyle();
        _style.fontSize = 18;

        // Large values scroll to the end, as the scroll view clamps them to its content.
        scrollPos.y = 2000;
        scrollPosStack.y = 2000;
    }

    private void TestButtons() {
    }

    private void DrawButtons() {
        // The buttons sit 250 pixels from the right edge at y 320, below the 300-pixel panel, 110
        // pixels apart.
        float x = Screen.width - 250;
        Rect pos = new Rect(x, 320, 100, 50);
        if (GUI.Button(pos, "SAVE LOG")) {
            SaveToFile();
        }

        pos.x += 110;
        if (GUI.Button(pos, "CLEAR")) {
            Clear();
        }
    }

    /// <summary>
    /// Error, Assert and Exception all fall through to red.
    /// </summary>
    private Color GetColor(LogType type) {
        if (type == LogType.Log) {
            return Color.white;
        }
        if (type == LogType.Warning) {
            return Color.yellow;
        }

        return Color.red;
    }

    private void DrawScrollList() {
        GUILayout.BeginHorizontal("box");

        scrollPos = GUILayout.BeginScrollView(scrollPos, GUILayout.Width(Screen.width / 2), GUILayout.Height(_pos.height));
        for (int i = 0, imax = _messageList.Count; i < imax; ++i) {
            _style.normal.textColor = GetColor(_messageList[i].type);
            int count = _messageList[i].count + 1;
            // Example: an entry logged three times in a row has count 2 and shows as [ 3 ].
            // HandleLog stops counting at 998, so the label tops out as 999+.
            string label = "[ " + (count == 999 ? "999+" : count.ToString(string.Empty)) + " ] " + _messageList[i].message;
            if (GUILayout.Button(label, _style)) {
                _selectedIndex = i;
            }
        }

        GUILayout.EndScrollView();

        scrollPosStack = GUILayout.BeginScrollView(scrollPosStack, GUILayout.Width(Screen.width / 2), GUILayout.Height(_pos.height));
        if (_selectedIndex != -1) {
            LogMessage message = _messageList[_selectedIndex];
            _style.normal.textColor = GetColor(message.type);
            GUILayout.Label(message.message, _style);
            for (int j = 0; j < message.stackList.Length; ++j) {
                GUILayout.Label(message.stackList[j], _style);
            }
        } else if (_messageList.Count > 0) { // _selectedIndex = -1 but there are some messages
            _style.normal.textColor = Color.white;
            GUILayout.Label("Click line in the left column for show stack trace", _style);
        }

        GUILayout.EndScrollView();
        GUILayout.EndHorizontal();
    }

    private void OnGUI() {
        if (!Game.showCustomLog) {
            return;
        }

        DrawScrollList();
        DrawButtons();
    }

    /// <summary>
    /// Ordinal, element-by-element comparison; lists of different length differ at once.
    /// </summary>
    private bool AreStackListsEqual(IList<string> left, IList<string> right) {
        if (left.Count != right.Count) {
            return false;
        }

        for (int i = 0, imax = left.Count; i < imax; ++i) {
            if (left[i] != right[i]) {
                return false;
            }
        }

        return true;
    }

    public void HandleLog(string message, string stackTrace, LogType type) {
        // Each trace line is stored separately so it can be compared and drawn line by line.
        string[] stackList = stackTrace.Split('\n');
        string messageString = message;

        // If previous message was same new message will be introduced with counter
        if (_messageList.Count > 0) {
            LogMessage previousMessage = _messageList[_messageList.Count - 1];
            // Only the newest entry is checked, so a repeat with another message between them
            // starts a new entry.
            if (previousMessage.type == type
                && previousMessage.message == messageString
                && AreStackListsEqual(previousMessage.stackList, stackList)
                ) {
                if (previousMessage.count < 998) {
                    previousMessage.count++;
                }

                return;
            }
        }
        // New message added
        var messageStructure = new LogMessage(messageString, type, stackList);
        _messageList.Add(messageStructure);
        // Past 100 entries the oldest is dropped, which shifts every index down by one.
        if (_messageList.Count > _maxHistory) {
            _messageList.RemoveAt(0);
        }
        // Messages area will be scrolled to bottom after new messages added
        scrollPos.y = 3000;
        scrollPosStack.y = 3000;
    }

    private void Clear() {
        _messageList.Clear();
        _selectedIndex = -1;
    }

    private void SaveToFile() {
        string messageString;
        // Writes into the application's data folder; File.CreateText replaces any earlier file of
        // that name.
        string logFileName = System.IO.Path.Combine(Application.dataPath, "GameLogFile.txt");

        if (logFileName == string.Empty) {
            Debug.LogError("Can't save log file");

            return;
        }

        System.IO.StreamWriter outStream = System.IO.File.CreateText(logFileName);
        outStream.WriteLine("Bounty train");
        outStream.WriteLine(System.DateTime.Now);
        outStream.WriteLine("SVN rev " + Svn.Revision);
        outStream.WriteLine(string.Empty.PadLeft(80, '-'));
        outStream.WriteLine(
                "If you see blank lines, use Unity -> File -> Build Settings -> (set toggle) Development build");
        outStream.WriteLine(string.Empty.PadLeft(80, '-') + "\n");
        // Each entry is written as a type tag, its total count and the message, followed by its
        // stack lines indented with a tab. Plain Log entries keep the default tag.
        for (int i = 0, imax = _messageList.Count; i < imax; ++i) {
            LogMessage mes = _messageList[i];
            string type = "[Log] ";
            switch (mes.type) {
            case LogType.Error:
                type = "[Err] ";
                break;
            case LogType.Assert:
                type = "[Asr] ";
                break;
            case LogType.Warning:
                type = "[War] ";
                break;
            case LogType.Exception:
                type = "[Exc] ";
                break;
            }

            messageString = type + "[" + (mes.count + 1) + "] " + mes.message;
            outStream.WriteLine(messageString);
            foreach (string stackString in mes.stackList) {
                outStream.WriteLine("\t" + stackString);
            }
        }

        outStream.Close();
        Debug.Log("Log was saved to " + logFileName);
    }
}
