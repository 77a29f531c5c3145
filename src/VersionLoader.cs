/*
 * Loads an integer version from a Resources text asset on first use and caches it as both a number
 * and a string. The two getters reload independently: StoredVersion when the string is empty,
 * StoredVersionInt whenever the number is 0.
 */
using System.IO;
using System;
using UnityEngine;

public static class VersionLoader
{
	private const string DefaulVersion = "";
	private const int DefaulVersionInt = 0;

	private const string VersionFilePathToSave = "Assets/Resources/Database/System/Utility/Version.txt";
	private const string VersionFilePathToLoad = "Database/System/Utility/Version";

  	private static int _currentVersionInt;
  	private static string _currentVersion = string.Empty;

  	private static int LoadVersion()
  	{
    	TextAsset versionFile = Resources.Load<TextAsset>(VersionFilePathToLoad);
    	if (versionFile != null)
    	{
     		string fileText = versionFile.text;
			if(!String.IsNullOrEmpty(fileText))
			{
      			Resources.UnloadAsset(versionFile);
     			// Int32.Parse accepts surrounding whitespace but throws on any other non-numeric
     			// text.
     			return Int32.Parse( fileText );
			}
   		}
   		else
   		{
			Debug.LogError("Version file is null!");
 		}
    		
    	// A missing or empty file gives 0, so StoredVersionInt reloads on every call while
    	// StoredVersion caches "0".
    	return DefaulVersionInt;
  	}

  	private static void SaveVersion(int newVersion)
  	{
    	try
    	{
     		// Create a file to write to.
     		using (StreamWriter sw = File.CreateText(VersionFilePathToSave))
      		{ 
   	    	   	sw.WriteLine(newVersion.ToString()); 
      		}
    	}
    	catch (Exception Ex)
    	{
      		Debug.LogError(Ex.Message);
    	}
  	}

	public static string StoredVersion
	{
		get
		{    
			if (string.IsNullOrEmpty(_currentVersion))
			{
				LoadAndUpdateVersion( out _currentVersionInt, out _currentVersion);
			}

			return _currentVersion;
		}
	}
	
	public static int StoredVersionInt
	{
		get
		{    
			if (_currentVersionInt == 0)
			{
				LoadAndUpdateVersion(out _currentVersionInt, out _currentVersion);
			}

			return _currentVersionInt;
		}
	}
		
	private static void LoadAndUpdateVersion(out int versionInt, out string versionString)
	{
		versionInt = VersionLoader.LoadVersion();
		versionString = versionInt.ToString();
	}
	
	public static bool UpdateVersion(int newVersion, bool forceSave = false)
	{
		// With a stored 10, UpdateVersion(12) returns true and caches 12, and UpdateVersion(8)
		// returns false unless forceSave is set. Only the cached number changes.
		if ((VersionLoader.StoredVersionInt < newVersion) || forceSave)
		{
			VersionLoader._currentVersionInt = newVersion;
			return true;
		}

		return false;
	}
}
