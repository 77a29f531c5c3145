/*
 * Remembers which easter eggs have been executed, keyed by the Guid parsed from their strings, and
 * saves and restores that set. Load must run before any query, because it is the only place the
 * map is created.
 */
using System;
using System.Collections.Generic;

public class EasterEggManager
{
    
    /// <summary>
    /// Used as a set; every stored value is 0.
    /// </summary>
    private Dictionary<Guid, int> _guidMap;

    public bool IsPresent(string strGuid)
    {
        var guid = new Guid(strGuid);
        return _guidMap.ContainsKey(guid);
    }
    
    /// <summary>
    /// The exact negation of IsPresent: an egg is enabled only while its guid has not been
    /// recorded.
    /// </summary>
    public bool IsEnableEasterEgg(string strGuid)
    {
        var guid = new Guid(strGuid);
        
        return !_guidMap.ContainsKey(guid);
    }
    
    public void AddExecutedGuid(string strGuid)
    {
        var guid = new Guid(strGuid);
        if (!_guidMap.ContainsKey(guid))
        {
            _guidMap.Add(guid, 0);
        }
    }
    
    //Save 
    public static Data GetInitData()
    {
        var retData = new Data
            {
                guidList 	= new List<Guid>()
            };
        return retData;
    }

    public Data GetSaveData()
    {
        var retData = new Data
            {
                guidList 	= new List<Guid>(_guidMap.Keys)
            };
        return retData;
    }

    public void Load(Data data)
    {
        if (data == null || data.guidList == null)
            data = GetInitData();

        _guidMap = new Dictionary<Guid, int>();
        foreach (var elem in data.guidList)
        {
            // Duplicate guids in saved data are skipped instead of making Add throw.
            if(_guidMap.ContainsKey(elem)) continue;
            _guidMap.Add(elem, 0);
        }
    }
    
    [Serializable]
    public class Data {
        public List<Guid> guidList;
    }
}
