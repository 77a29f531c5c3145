/*
 * Revision returns VersionLoader's stored version and caches it, while private helpers can run svn
 * info on a path and read its Last Changed Rev number.
 */
using System;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Match = System.Text.RegularExpressions.Match;
using Process = System.Diagnostics.Process;

public static class Svn 
{
	private const string SvnExe = "svn.exe";
	private const string SvnPath = "Tools/Svn/";
	private const string SvnDataPath = ".";
	
	private static string _revision;
	public static string Revision
	{
		get 
		{
			_revision = VersionLoader.StoredVersion;

			return _revision;
		}
	}

	private static string ParseRevision( string[] output )
	{
		// The result is empty when no line matches; if several lines match, the last one wins.
		string rev = string.Empty;
		Regex regex = new Regex( @"Last Changed Rev: (\d+)" );
		foreach ( string str in output )
		{
			Match match = regex.Match( str );
			if ( match.Success ) 
			{
				rev = match.Groups[1].Value;
			}
		}

		return rev;
	}

	private static string GetRevision( string projectPath )
	{
		// Tries svn from the system path first; only if that throws does it try the bundled
		// executable, and it returns an empty string when both fail or the bundled file is
		// missing.
		try
		{
			Process process = Svn.CreateProcess( "svn", projectPath );
			string[] output = Svn.GetOutput( process );
			string svnVer = Svn.ParseRevision( output );
			return svnVer;
		}
		catch
		{
			try
			{
				if ( File.Exists( SvnPath + SvnExe ) )
				{
					Process process = Svn.CreateProcess( SvnPath + SvnExe, projectPath );
					string[] output = Svn.GetOutput( process );
					string svnVer = Svn.ParseRevision( output );
					return svnVer;
				}
			}
			catch
			{
				UnityEngine.Debug.LogError( "Failed to create svn process" );
			}
		}
		
		return string.Empty;
	}

	private static Process CreateProcess( string fileName, string args )
	{
		Process process = new Process
		{
			StartInfo =
			{
				FileName = fileName,
				Arguments = "info " + '\"' + args + '\"',
				CreateNoWindow = true,
				UseShellExecute = false,
				WindowStyle = ProcessWindowStyle.Minimized,
				RedirectStandardOutput = true
			}
		};
		
		process.Start();
		
		return process;
	}

	private static string[] GetOutput( Process process )
	{
		// Splitting on newline can leave a trailing carriage return, which the digit pattern
		// ignores.
		return ( process != null ) ? process.StandardOutput.ReadToEnd().Split( '\n' ) : new[] { string.Empty };
	}
}
