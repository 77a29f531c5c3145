/*
 * Writes one log file per session in the logs folder and keeps only the newest few. The file
 * receives the class's own Log, LogWarning, LogError and LogException calls, plus everything Unity
 * reports through Application.logMessageReceived. Init prunes old files and subscribes the
 * handler. LogToFile calls Init on first use if nothing has yet. The Conditional members forward
 * to UnityEngine.Debug and are compiled away outside the editor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

using UnityEngine;
using LogType = UnityEngine.LogType;

public class Debug
{
	private const string TimeFormat = "yyyyMMdd_HHmmss";
	/// <summary>
	/// Fixed once per process by the static initializer. Its zero-padded UTC stamp makes an ordinal
	/// sort by name match creation order.
	/// </summary>
	private static readonly string LogFile = DefaultConstants.LogsFolder + "/www_" + DateTime.UtcNow.ToString(TimeFormat) + ".log";
	private static bool _inited;
	/// <summary>
	/// Indexed by (int)LogType, whose Unity order is Error, Assert, Warning, Log, Exception, so
	/// each entry labels its own type.
	/// </summary>
	private static readonly string[] LogMessages = { "Error ", "Assert ", "Warning ", "Info ", "Exception " };
	/// <summary>
	/// Shared by LogHandler and LogInternal; each clears it before building a line.
	/// </summary>
	private static readonly StringBuilder StrBuilder = new StringBuilder(8096);
	private static bool _enableDebugMessages = true;

	public static void Init(bool enableDebug)
	{
		_enableDebugMessages = enableDebug;

		try
		{
			// Create logging directory if needed
			if (!Directory.Exists(DefaultConstants.LogsFolder))
			{
				Directory.CreateDirectory(DefaultConstants.LogsFolder);
			}

			List<string> files = new List<string>(Directory.GetFiles(DefaultConstants.LogsFolder, "*.log"));
			const int maxFileCount = 4;

			// Delete old log files
			files.Sort(delegate(string a, string b)
			{
				// The negated ordinal compare sorts newest first, so the loop below deletes
				// everything past the first four, e.g. six files lose indices 4 and 5.
				return -1 * string.Compare(a, b, StringComparison.Ordinal);
			});

			for (int i = maxFileCount; i < files.Count; i++)
			{
				File.Delete(files[i]);
			}
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogError(e.Message);
		}

		// Subscribed once however often Init runs (a log line before SteamManager's Init runs it first).
		Application.logMessageReceived -= LogHandler;
		Application.logMessageReceived += LogHandler;
		_inited = true;
	}

	private static void LogToFile(object message)
	{
		// A write before any Init turns debug messages on and sets up the folder and subscription.
		if (!_inited)
		{
			UnityEngine.Debug.Log(LogFile);
			Init(true);
		}

		using (StreamWriter sw = new StreamWriter(LogFile, true))
		{
			// The StringBuilder is converted to text here, and each entry ends with "\n\r".
			sw.Write(message + "\n\r");
		}
	}

	private static void LogHandler(string condition, string stackTrace, LogType type)
	{
		StrBuilder.Remove(0, StrBuilder.Length);
		StrBuilder.Append(LogMessages[(int)type]);
		StrBuilder.Append(condition);
		StrBuilder.Append(" ");
		StrBuilder.Append(stackTrace);

		LogToFile(StrBuilder);
	}

	private static void LogInternal(object message, LogType type)
	{
		// When debugging is disabled only plain logs and warnings are dropped; errors and
		// exceptions are still written.
		bool isSystemMsg = type == LogType.Warning || type == LogType.Log;
		if (!_enableDebugMessages && isSystemMsg) return;

		StrBuilder.Remove(0, StrBuilder.Length);
		StrBuilder.Append(LogMessages[(int)type]);
		StrBuilder.Append(message);

		// Only errors and exceptions carry a stack trace, taken where LogInternal runs.
		if (!isSystemMsg)
		{
			StrBuilder.Append(" ");
			StrBuilder.Append(Environment.StackTrace);
		}

		// The custom log gets the unformatted message and a stack trace for every type that passes
		// the filter above.
		if (Game.customLog)
		{
			Game.customLog.HandleLog(message.ToString(), Environment.StackTrace, type);
		}

		LogToFile(StrBuilder);
	}

	public static void Log(object message)
	{
		LogInternal(message, LogType.Log);
	}

	public static void LogWarning(object message)
	{
		LogInternal(message, LogType.Warning);
	}

	public static void LogError(object message)
	{
		LogInternal(message, LogType.Error);
	}

	public static void LogException(Exception e)
	{
		// Only the message is kept; the stack written is the caller's, not the exception's.
		LogInternal(e.Message, LogType.Exception);
	}

	[Conditional("UNITY_EDITOR")]
	public static void ClearDeveloperConsole()
	{
		UnityEngine.Debug.ClearDeveloperConsole();
	}

	[Conditional("UNITY_EDITOR")]
	public static void Break()
	{
		UnityEngine.Debug.Break();
	}

	[Conditional("UNITY_EDITOR")]
	public static void DrawLine(Vector3 start, Vector3 end, Color color = new Color(), float duration = 0.0f, bool depthTest = true)
	{
		UnityEngine.Debug.DrawLine(start, end, color, duration, depthTest);
	}

	[Conditional("UNITY_EDITOR")]
	public static void DrawRay(Vector3 start, Vector3 dir, Color color = new Color(), float duration = 0.0f, bool depthTest = true)
	{
		UnityEngine.Debug.DrawRay(start, dir, color, duration, depthTest);
	}
}
