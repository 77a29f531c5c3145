/*
 * Owns the harbor list and drives it. Update advances every harbor with the frame time and
 * refreshes ship views only while the world map or its switcher is visible. Saving goes through
 * Data, a list of per-harbor modifiers. Load rebuilds harbors from the world map harbor contexts
 * and applies the modifier whose name matches each one. GetInitData builds starting Data by
 * creating and initialising a temporary harbor per context. The static Holder fetches ship
 * settings from a prefab and caches them.
 */
using System.Collections.Generic;
using UnityEngine;

public class WMShipManager
{
    private static WMShipHolder _holder;

    #region Props
    public List<WMHarbor> HarborList { get; private set; }

    public static WMShipHolder Holder
    {
        // Looked up on first access and cached; a null result is not cached, so the lookup repeats
        // on the next access.
        get { return _holder ?? (_holder = SpecialModifiersGUI.Context.PrefWMShips.GetComponent<WMShipHolder>()); }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Shared static list, reset to empty by GetInitData before any harbor is initialised.
    /// </summary>
    public static List<Vector3> startShipPositionList;

    #endregion

    public WMShipManager()
    {
        HarborList = new List<WMHarbor>();
    }

    public void FillShipViewList()
    {
        foreach (WMHarbor harbor in HarborList)
        {
            harbor.FillShipViewList();
        }
    }

    public void ClearShipViewList()
    {
        foreach (WMHarbor harbor in HarborList)
        {
            harbor.ClearShipViewList();
        }
    }

    public void Update()
    {
        float dt = Time.deltaTime;

        for (int i = 0, count = HarborList.Count; i < count; i++)
        {
            WMHarbor harbor = HarborList[i];
            harbor.Update(dt);

            if (Game.IsWorldMap || WorldMapSwitcher.Instance.IsVisible)
            {
                harbor.UpdateShipViewList();
            }
        }
    }

    [System.Serializable]
    public class Data
    {
        public List<WMHarborModifier> harborModifierList;
    }

    /// <summary>
    /// The harbors created here are not kept in any HarborList; only their modifiers are returned.
    /// </summary>
    public static Data GetInitData()
    {
        startShipPositionList = new List<Vector3>();
        Data data = new Data();
        List<WMHarborContext> harborContextList = WorldMap.WMHarborContextList;

        data.harborModifierList = new List<WMHarborModifier>();

        foreach (WMHarborContext hc in harborContextList)
        {
            WMHarbor harbor = new WMHarbor(hc);
            harbor.Init();
            data.harborModifierList.Add(harbor.GetMofirier());
        }

        return data;
    }

    public Data GetSaveData()
    {
        Data data = new Data();

        data.harborModifierList = new List<WMHarborModifier>();

        foreach (WMHarbor harbor in HarborList)
        {
            data.harborModifierList.Add(harbor.GetMofirier());
        }

        return data;
    }

    public void Load(Data data)
    {
        // The list is replaced before the null checks, so a load with missing data leaves no
        // harbors.
        HarborList = new List<WMHarbor>();
        var harborContextList = WorldMap.WMHarborContextList;
        if (harborContextList == null || data == null || data.harborModifierList == null)
        {
            return;
        }

        foreach (WMHarborContext hc in harborContextList)
        {
            WMHarbor harbor = new WMHarbor(hc);
            // Matches by harbor name, and Find takes the first match. A harbor with no saved entry
            // keeps its constructor state, and saved entries with no matching context are ignored.
            WMHarborModifier mod = data.harborModifierList.Find(x => x.name == harbor.Name);
            if (mod != null)
            {
                harbor.ApplyModifier(mod);
            }

            HarborList.Add(harbor);
        }
    }
}
