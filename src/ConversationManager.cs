/*
 * Tracks per-node hidden flags, keyed by person UID and node id joined as "uid_nodeId", and saves
 * or restores them through the serializable Data snapshot. Load and GetSaveData each copy the
 * dictionary, so a snapshot and the live map never share an instance.
 */
using System;
using System.Collections.Generic;

public class ConversationManager
{
	private Dictionary<string, bool> _hiddenNodesMap = new Dictionary<string, bool>();

	public ConversationManager() 
	{
		Reset();
	}

	public void Destroy()
	{

	}

	public void Reset()
	{
        _hiddenNodesMap.Clear();
    }

	[Serializable]
	public class Data
	{
		public Dictionary<string, bool> hiddenNodesMap; 

		public Data()
		{
           hiddenNodesMap = new Dictionary<string, bool>();
		}

		public Data(Data other)
		{
            hiddenNodesMap = new Dictionary<string, bool>(other.hiddenNodesMap);
		}
	}

	public static Data GetInitData()
	{
		Data data = new Data();

		return data;
	}

	public void Load(Data data) 
	{
		Reset();

		if (data != null) 
		{
            // The map is copied, so later edits to data do not reach this manager; a null data
            // leaves the map empty after Reset.
            _hiddenNodesMap = new Dictionary<string, bool>(data.hiddenNodesMap);
        }
	}

	public Data GetSaveData()
	{
		Data data = new Data() 
		{
            hiddenNodesMap = new Dictionary<string, bool>(_hiddenNodesMap)
        };

		return data;
	}

    public bool IsNodeHidden(int personUID, int nodeId, bool defaultValue = false)
    {
        // e.g. personUID 12 and nodeId 3 give key "12_3"; an unset key returns defaultValue.
        string key = personUID + "_" + nodeId;
        if (_hiddenNodesMap.ContainsKey(key))
        {
            return _hiddenNodesMap[key];
        }

        return defaultValue;
    }

    public void SetNodeHidden(int personUID, int nodeId, bool value)
    {
        string key = personUID + "_" + nodeId;
        if (_hiddenNodesMap.ContainsKey(key))
        {
            _hiddenNodesMap[key] = value;
        }
        else
        {
            _hiddenNodesMap.Add(key, value);
        }
    }
}
