/*
 * Keeps the world map's NPC areas and the pool of NPC templates that can fill them, and updates
 * every area once per game day. Load, or GetInitData for a new game, must come before most
 * lookups. Load builds the area list from the saved areas plus any initial areas missing from the
 * save. It also rebuilds the shuffled template pool from the world map data, minus removed NPC
 * guids. CreateNpc and GetFreeNpcByOrganization turn templates into WMNpc instances; areas are
 * woken with an NPC, and put to sleep after scenes or by DeleteNpc. GetSaveData copies areas and
 * removed guids back out, and the debug drawing reads the same lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Manager of world map NPCs.
/// </summary>
public class WMNpcManager : ITimeDayUpdateable
{
    private const int _height = 16;
    
    /// <summary>
    /// Serializable snapshot held in SaveGameData; Load reads it, while GetSaveData and GetInitData
    /// produce it.
    /// </summary>
    [Serializable]
    public class Data
    {
        public List<WMNpcArea> areaList;
        /// <summary>
        /// Guids of NPCs that LoadNpcList leaves out of the template pool.
        /// </summary>
        public List<string> removedNpcList;
        /// <summary>
        /// Added to the player level when action scenes are chosen; GetInitData takes it from the
        /// FightLevel difficulty.
        /// </summary>
        public int fightLevelOffset;
    }

    public int FightLevelOffset { get { return _fightLevelOffset; } }

    // Private members.
    private List<WMNpcArea> _areaList;
    /// <summary>
    /// Load assigns the list object from the save data itself, so RemoveNpc appends to that same
    /// list until GetSaveData copies it.
    /// </summary>
    private List<string> _removedNpcList;
    /// <summary>
    /// One entry per clone of each template; it is shuffled on load and again after each successful
    /// GetFreeNpcByOrganization pick, so the first matching entry varies.
    /// </summary>
    private List<WMNpcContext> _npcContextList;
    private int _fightLevelOffset;

    /// <summary>
    /// Registers for daily callbacks, which Destroy removes again. The lists stay null until Load,
    /// so only the null-guarded lookups are usable before then.
    /// </summary>
    public WMNpcManager()
    {
        // Subscribe into time line.
        Game.timeLine.RegisterOneDayListener(this);
    }

    /// <summary>
    /// Returns the first area whose takedNodeId equals id, or null when none matches or before
    /// Load.
    /// </summary>
    public WMNpcArea GetAreaByNodeId(int id)
    {
        if (_areaList == null)
            return null;
        return _areaList.FirstOrDefault(area => area.takedNodeId == id);
    }

    /// <summary>
    /// Linear scan comparing the guid string of each area's NPC uid; areas without an NPC are
    /// skipped.
    /// </summary>
    public WMNpc GetNpcByGuid(string guid)
    {
        if (_areaList == null)
            return null;

        foreach (WMNpcArea area in _areaList)
        {
            if (area.wmNpc != null && area.wmNpc.uid.strGuid == guid)
                return area.wmNpc;
        }

        return null;
    }

    /// <summary>
    /// Returns the first pool entry whose sguid equals the NPC's, or null; the pool exists only
    /// after Load.
    /// </summary>
    public WMNpcContext GetNpcContext(WMNpc npc)
    {
        foreach (WMNpcContext wmNpcContext in _npcContextList)
        {
            if (wmNpcContext.sguid == npc.sguid)
                return wmNpcContext;
        }
        return null;
    }

    /// <summary>
    /// Empty guids are ignored and duplicates are not added. The pool is not touched here; the guid
    /// only filters the pool the next time LoadNpcList runs, as in Load.
    /// </summary>
    public void RemoveNpc(WMNpc npc)
    {
        if (string.IsNullOrEmpty(npc.sguid))
            return;

        if (!_removedNpcList.Contains(npc.sguid))
        {
            _removedNpcList.Add(npc.sguid);
        }
    }

    /// <summary>
    /// Spawns each NPC listed by a history event in its area, using the event's guid as the NPC's
    /// sguid. NPCs whose creation fails are skipped; each created NPC gets the event's finish date.
    /// </summary>
    public void ApplyHistoryEvent(HistoryEvent hevent)
    {
        if (hevent.NpcList == null)
            return;
        NPCItemFList npcList = hevent.NpcList;
        for (int index = 0, count = npcList.Count; index < count; ++index)
        {
            HistoryEventContext.NPCItem npcItem = npcList[index];
            // The duration is the effect time in days, e.g. an effect time of 36 hours passes 1.5.
            var npc = CreateNpc(npcItem.area, npcItem.npc, (float)hevent.EffectTime.TotalDays, null, hevent.strGuid);
            if (npc != null)
                npc.finishDate = hevent.FinishDate;
        }
    }

    /// <summary>
    /// Matches the area name against the asset's AreaName; requires Load to have run.
    /// </summary>
    public WMNpcArea GetNpcArea(WMNpcAreaAsset areaRef)
    {
        return _areaList.Find(x => x.name == areaRef.AreaName);
    }

    /// <summary>
    /// Create NPC on world map.
    /// </summary>
    public WMNpc CreateNpc(WMNpcAreaAsset npcAreaRef, WMNpcAsset wmNpcRef, float duration, PersonRefFList persons = null, string sguid = "", bool strictLevelChoice = true)
    {
        // Returns null with no change to the area when the area, prefab or template is missing, or
        // when the template's usage forbids use. Only after all these checks is an occupied area
        // slept.
        WMNpcArea npcArea = GetNpcArea(npcAreaRef);
        if (npcArea == null)
            return null;

        var prefab = Preloader.LoadPrefab(wmNpcRef.uri);
        if (prefab == null)
            return null;

        // The context is taken from the prefab's holder, and the name assignment below writes to
        // that same object.
        WMNpcContext wmNpcContext = prefab.GetComponent<WMNpcHolder>().Context;
        if (wmNpcContext == null || wmNpcContext.usage != null && !wmNpcContext.usage.CanBeUsed)
            return null;

		// An occupied area is put to sleep first so the new NPC replaces the current one.
		if (!npcArea.IsEmpty)
		{
            npcArea.Sleep();
		}

        wmNpcContext.name = wmNpcRef.name;
        var wmNpc = new WMNpc();
        wmNpc.Init(wmNpcContext, persons: persons, strictLevelChoice: strictLevelChoice);
        // Created NPCs are marked non-reusable, unlike DeleteNpc's default of true.
        wmNpc.IsReusable = false;
        wmNpc.sguid = sguid;
        // The area receives this manager, the NPC, its template and the duration; the NPC is also
        // returned to the caller.
        npcArea.WakeUp(this, wmNpc, wmNpcContext, duration);
        return wmNpc;
    }

    /// <summary>
    /// Sleeps the area only when its current NPC has the asset's name, so an empty area or one with
    /// another NPC is left alone. isReusable is stored on the NPC before Sleep runs.
    /// </summary>
    public void DeleteNpc(WMNpcAreaAsset npcAreaRef, WMNpcAsset wmNpcRef, bool isReusable = true)
    {
        WMNpcArea npcArea = GetNpcArea(npcAreaRef);
        if (npcArea == null)
            return;

        if (npcArea.wmNpc == null || npcArea.wmNpc.name != wmNpcRef.name)
            return;

        npcArea.wmNpc.IsReusable = isReusable;
        npcArea.Sleep();
    }

    /// <summary>
    /// Return NPC for demanded node.
    /// </summary>
    /// <param name="nodeId"></param>
    /// <returns></returns>
    public WMNpc GetNpcHoldedNode(int nodeId)
    {
        WMNpcArea area = GetAreaHoldedNode(nodeId);
        return area == null ? null : area.wmNpc;
    }

    /// <summary>
    /// Returns NPCArea for the given node.
    /// </summary>
    public WMNpcArea GetAreaHoldedNode(int nodeId)
    {
        // The first area on the node wins; returns null when no area holds it or before Load.
        if (_areaList == null)
            return null;
        for (int i = 0, n = _areaList.Count; i < n; i++)
            if	(_areaList[i].takedNodeId == nodeId)
				return _areaList[i];
        return null;
    }

    /// <summary>
    /// True when the node manager has a town at this node.
    /// </summary>
    public bool IsRealTownNode(int nodeId)
    {
        return Game.wmNodeManager.GetTown(nodeId) != null;
    }

    /// <summary>
    /// Create random NPC.
    /// </summary>
    public WMNpc GetFreeNpcByOrganization(OrganizationRef org, ref WMNpcContext npcContext, WMNpcArea area, bool strictLevelChoice)
    {
        // Walks the pool in its current shuffled order and takes the first usable template whose
        // aggressive type matches the area. A template with no organization matches a null org
        // directly. Otherwise it must be part of org and yield at least one action scene at the
        // adjusted player level.
        WMNpc npc = null;
        List<WMNpcContext> freeUniqueNpcList = new List<WMNpcContext>();

        // Refreshes the area's aggressive type before filtering, so the match uses its current
        // state.
        area.UpdateAggressiveType();

        foreach (WMNpcContext wmNpcContext in _npcContextList)
        {
            if (wmNpcContext.AggressiveType == area.aggressiveType)
            {
                freeUniqueNpcList.Add(wmNpcContext);
            }
        }

        for (int index = 0, iMax = freeUniqueNpcList.Count; index < iMax; ++index)
        {
            WMNpcContext wmNpcContext = freeUniqueNpcList[index];
            if (wmNpcContext.usage != null && !wmNpcContext.usage.CanBeUsed)
                continue;
            // A missing organization on both sides counts as a match without any action-scene
            // check.
            if (org.Org == null && wmNpcContext.organization.Org == null)
            {
                npcContext = wmNpcContext;
                npc = new WMNpc();
                npc.Init(wmNpcContext, strictLevelChoice: true);
                break;
            }
            if (wmNpcContext.organization.IsPartOf(org))
            {
                npcContext = wmNpcContext;
                WMNpc candidate = new WMNpc();
                candidate.Init(wmNpcContext, strictLevelChoice: true);

                // Example: player level 10, area offset 2 and FightLevelOffset -1 give level 11
                // for scene choice.
                var playerLevel = Game.player.Level + area.offsetPlayerLevelForFight + this.FightLevelOffset;

                string action1 = candidate.GetActionScene(playerLevel, WMNpc.EActionSceneType.Obstacle, strictLevelChoice);
                string action2 = candidate.GetActionScene(playerLevel, WMNpc.EActionSceneType.Obstacle, strictLevelChoice);
                string action3 = candidate.GetActionScene(playerLevel, WMNpc.EActionSceneType.Chase, strictLevelChoice);

                // The candidate is kept if any of the three scenes is non-empty; otherwise it is
                // destroyed and the search goes on.
                if (!string.IsNullOrEmpty(action1) || !string.IsNullOrEmpty(action2) || !string.IsNullOrEmpty(action3))
                {
                    npc = candidate;
                    npc.CurrentScene.action = action1;
                    npc.CurrentSceneObstacle.action = action2;
                    npc.CurrentSceneChase.action = action3;
                    break;
                }
                candidate.Destroy();
            }
        }
        // The pool is reshuffled only when an NPC was found.
        if (npc != null)
            MathHelper.RndPermutation(_npcContextList);
        return npc;
    }

    /// <summary>
    /// Passes this manager to each area's Update; runs daily through OnDayUpdate and needs Load
    /// first.
    /// </summary>
    public void Update()
    {
        foreach (WMNpcArea area in _areaList)
        {
            area.Update(this);
        }
    }

    /// <summary>
    /// Clears the node manager's repeat-conversation flag, then sleeps the player's current area
    /// the same way a station scene does.
    /// </summary>
    public void UpdateAfterActionScene()
    {
        Game.wmNodeManager.RepeatConversationInNode = false;
        UpdateAfterStationScene();
    }

    public void UpdateAfterStationScene()
    {
        // Nothing happens when the player's node holds no area.
        WMNpcArea npcArea = GetAreaHoldedNode(Game.player.CurrentNodeId);
        if (npcArea == null)
            return;
        npcArea.Sleep();
    }

    /// <summary>
    /// Return list of towns that describes demanded area.
    /// </summary>
    public List<string> GetTownsByAreaName(string name)
    {
        // Returns null when no area has this name; otherwise the towns of the route through that
        // area's node.
        WMNpcArea area = _areaList.Find(x => x.name == name);
        return area != null ? this.GetTownsByArea(area.takedNodeId) : null;
    }

    /// <summary>
    /// Return list of towns that describes demanded area.
    /// </summary>
    public List<string> GetTownsByArea(int nodeId)
    {
        // Returns an empty list when the node has no area or no route contains it; otherwise the
        // start town, then the destination town.
        List<string> towns = new List<string>();

        WMNpcArea area = GetAreaHoldedNode(nodeId);
        if (area == null)
            return towns;

        Route route = WorldMap.RouteMatrix.GetRouteContainNode(nodeId);
        if (route == null)
            return towns;

        towns.Add(WorldMap.TownNameById(route.startNodeId));
        towns.Add(WorldMap.TownNameById(route.destinationNodeId));

        return towns;
    }

    /// <summary>
    /// Returns NPC area between two towns.
    /// </summary>
    public WMNpcArea GetAreaBetweenTowns(string townA, string townB)
    {
        // Takes the direct route between the two towns and returns the first node on it, in
        // GetSimpleNodeList order, that holds an area.
        WorldMapRouteMatrix routeMatrix = WorldMap.RouteMatrix;
        int townAId = WorldMap.TownIdByName(townA);
        int townBId = WorldMap.TownIdByName(townB);

        Route route = routeMatrix.GetRoute(townAId, townBId);
        if (route == null)
        {
            Debug.LogError("No direct route between " + townA + " and " + townB);
            return null;
        }
        List<int> path = route.GetSimpleNodeList();
        foreach (int node in path)
        {
            WMNpcArea area = this.GetAreaHoldedNode(node);
            if (area != null)
                return area;
        }
        return null;
    }
    
    public void ShowNpcDescription(int nodeId)
    {
        // A missing NPC, or one not visible on the map, shows no dialog.
        var npc = GetNpcHoldedNode(nodeId);
        if (npc == null || !npc.IsVisibleOnMap)
            return;

        Color color = npc.organization.Color();
        StringBuilder builder = new StringBuilder();
        builder.Append(npc.Description.Localize(ELCategory.Quest));
        builder.Append(Environment.NewLine);
        builder.Append(Environment.NewLine);
        builder.Append("Attitude: {attitude}".Localize(ELCategory.Quest));
        // The placeholder is replaced after localization, so the colored attitude text is placed
        // into the localized sentence.
        builder.Replace("{attitude}", npc.organization.AttitudeText().SetColor(color));
        UIManager.instance.InfoDialog.Show("Encounter Info".Localize(ELCategory.GameLogic), npc.ShortDescription.Localize(ELCategory.Quest), builder.ToString(), "Continue".Localize(ELCategory.GameLogic));
    }

    /// <summary>
    /// Unsubscribe from events.
    /// </summary>
    public void Destroy()
    {
        Game.timeLine.UnregisterOneDayListener(this);
    }

    //Implementation of ITimeDayUpdateable
    public void OnDayUpdate(int days)
    {
        this.Update();
    }

    /// <summary>
    /// Compares each area NPC's uid with wmNpcUid through the == operator of GuidContext; null
    /// areas and areas without an NPC are skipped.
    /// </summary>
    public WMNpcArea FindArea(GuidContext wmNpcUid)
    {
        foreach (var wmNpcArea in _areaList)
        {
            if (wmNpcArea != null && 
                wmNpcArea.wmNpc != null && 
                wmNpcArea.wmNpc.uid == wmNpcUid)
            {
                return wmNpcArea;
            }
        }
        return null;
    }

    #region Debug
    /// <summary>
    /// Switches the debug panel between the template columns and the area table.
    /// </summary>
    private bool _showWMNpcList;

    /// <summary>
    /// pos is a copy, so moving it down below the toggle button affects only what this call draws.
    /// </summary>
    public void DrawDebugInfo(Rect pos)
    {
        float x = pos.x;
        Rect r1 = pos;
        r1.width = 100f;
        pos.y += 16f;
        if (GUI.Button(r1, _showWMNpcList ? "AREA list" : "WMNpc list"))
            _showWMNpcList = !_showWMNpcList;

        if (_showWMNpcList)
            DrawNpcInfo(ref pos);
        else
            DrawAreasInfo(ref pos);
        pos.x = x;
        pos.y += 32f;
    }

    private void DrawNpcInfo(ref Rect pos)
    {
        // Sorts pool templates into buckets indexed by EDebugOrganization, then draws one 200-wide
        // column per non-empty bucket, with names sorted ordinally.
        float x = pos.x;
        float y = pos.y;
        UIHelper.CurrentWidth = 200;
        List<List<WMNpcContext>> groups = new List<List<WMNpcContext>>();
        // Five buckets, one per EDebugOrganization value, so the cast index on the next lines
        // stays in range.
        for (int index = 0, i = 5; index < i; ++index)
            groups.Add(new List<WMNpcContext>());
        foreach (WMNpcContext wmNpcContext in _npcContextList)
            groups[(int) GetDebugOrganization(wmNpcContext.organization)].Add(wmNpcContext);
        int column = 0;
        foreach (List<WMNpcContext> wmNpcContextList in groups)
        {
            if (wmNpcContextList.Count == 0)
                continue;
            pos.x = x + UIHelper.CurrentWidth * column++;
            pos.y = y;
            wmNpcContextList.Sort(SortNpcByName);
            // Each column takes its style from the organization of its first entry.
            UIHelper.CurrentGuiStyle = GetGuiStyleByOrganization(wmNpcContextList[0].organization);
            foreach (WMNpcContext wmNpcContext in wmNpcContextList)
            {
                pos.y += 16f;
                UIHelper.DrawLine(ref pos, wmNpcContext.name, false);
            }
        }
    }

    /// <summary>
    /// Checks run in this order, so an organization that is part of several groups gets the first
    /// matching style; unmatched ones get bold.
    /// </summary>
    private GUIStyle GetGuiStyleByOrganization(OrganizationRef orgRef)
    {
        if (orgRef.Org == null)
            return UIHelper.GUIStyleCivilian;
        if (orgRef.IsPartOf("Bandits"))
            return UIHelper.GUIStyleBandits;
        if (orgRef.IsPartOf("Indians"))
            return UIHelper.GUIStyleIndians;
        if (orgRef.IsPartOf("U.S.") || orgRef.IsPartOf("C.S."))
            return UIHelper.GUIStyleArmy;
        return UIHelper.GUIStyleFontBold;
    }

    /// <summary>
    /// Same check order as the style lookup; anything unmatched counts as Civilian.
    /// </summary>
    private EDebugOrganization GetDebugOrganization(OrganizationRef orgRef)
    {
        if (orgRef.Org == null)
            return EDebugOrganization.Civilian;
        if (orgRef.IsPartOf("Bandits"))
            return EDebugOrganization.Bandits;
        if (orgRef.IsPartOf("Indians"))
            return EDebugOrganization.Indian;
        if (orgRef.IsPartOf("U.S."))
            return EDebugOrganization.US;
        if (orgRef.IsPartOf("C.S."))
            return EDebugOrganization.CS;
        return EDebugOrganization.Civilian;
    }

    private int SortNpcByName(WMNpcContext a, WMNpcContext b)
    {
        return string.CompareOrdinal(a.name, b.name);
    }

    private void DrawAreasInfo(ref Rect pos)
    {
        float x = pos.x;
        // Cancels the 16-unit step taken before the header row, so the table starts at pos.y.
        pos.y -= 16f;
        bool isHeader = true;
        List<int> organizationCounts = new List<int>();
        for (int index = 0, i = 5; index < i; ++index)
            organizationCounts.Add(0);
        int aggressiveCount = 0;
        int peacefulCount = 0;
        // Starting at -1 gives one pass with no area, which draws the header row before one row
        // per area.
        for (int index = -1, n = _areaList.Count; index < n; ++index)
        {
            WMNpcArea area = !isHeader ? _areaList[index] : null;
            if (isHeader || area.IsSleep)
            {
                UIHelper.CurrentGuiStyle = UIHelper.GUIStyleFontBold;
            }
            else
            {
                UIHelper.CurrentGuiStyle = GetGuiStyleByOrganization(area.CurrentFraction);
                EDebugOrganization debugOrganization = GetDebugOrganization(area.CurrentFraction);
                // Only awake areas are counted, per organization bucket, for the percentages
                // below.
                organizationCounts[(int) debugOrganization]++;
            }
            GUIStyle currentGuiStyle = UIHelper.CurrentGuiStyle;
            Color textColor = currentGuiStyle.normal.textColor;
            TextAnchor alignment = currentGuiStyle.alignment;
            // Header text is yellow, sleeping areas gray, awake areas light gray.
            UIHelper.CurrentGuiStyle.normal.textColor = !isHeader ? (area.IsSleep ? Color.gray : UIHelper.GetColor(220, 220, 220, 255)) : Color.yellow;
            currentGuiStyle.fontSize = 12;
            pos.x = x;
            pos.y += 16f;
            currentGuiStyle.alignment = TextAnchor.MiddleCenter;
            string nodeText = !isHeader ? area.takedNodeId.ToString("000") : "NODE";
            UIHelper.CurrentWidth = 40;
            UIHelper.DrawLine(ref pos, nodeText, true);
            currentGuiStyle.alignment = !isHeader ? TextAnchor.MiddleLeft : TextAnchor.MiddleCenter;
            string nameText = !isHeader ? area.name : "NAME";
            UIHelper.CurrentWidth = 180;
            UIHelper.DrawLine(ref pos, nameText, true);
            currentGuiStyle.alignment = TextAnchor.MiddleCenter;
            string stateText = !isHeader ? area.StateToString() : "STATE";
            UIHelper.CurrentWidth = 120;
            UIHelper.DrawLine(ref pos, stateText, true);
            currentGuiStyle.alignment = TextAnchor.MiddleCenter;
            string flagsText = !isHeader ? area.contentFlag.ToString() : "FLAGS";
            UIHelper.CurrentWidth = 80;
            UIHelper.DrawLine(ref pos, flagsText, true);
            string fractionText = !isHeader ? area.CurrentFraction.Name : "FRACTION";
            UIHelper.CurrentWidth = 80;
            UIHelper.DrawLine(ref pos, fractionText, true);
            string aggressiveText = !isHeader ? (area.IsAggressive ? "Aggr" : "NotAggr") : "AGGR";
            if (area != null && !area.IsSleep)
            {
                if (area.IsAggressive)
                    ++aggressiveCount;
                else
                    ++peacefulCount;
            }
            UIHelper.CurrentWidth = 80;
            UIHelper.DrawLine(ref pos, aggressiveText, true);
            // NotUsed areas end their row after the aggressiveness column.
            if (!isHeader && area.state == WMNpcArea.ENpcAreaState.NotUsed)
                continue;
            WMNpc npc = area != null ? area.wmNpc : null;
            currentGuiStyle.alignment = TextAnchor.MiddleLeft;
            if (npc == null && !isHeader)
            {
                UIHelper.CurrentWidth = 887;
                UIHelper.DrawLine(ref pos, "not active".SetColor(Color.grey), true);
            }
            else
            {
                string npcNameText = !isHeader ? npc.name : "NPC NAME";
                UIHelper.CurrentWidth = 120;
                UIHelper.DrawLine(ref pos, npcNameText, true);
                currentGuiStyle.alignment = TextAnchor.MiddleCenter;
                string meetText = isHeader ? "MEET" : npc.MeetCounter.ToString();
                UIHelper.CurrentWidth = 55;
                UIHelper.DrawLine(ref pos, meetText, true);
                string personText = isHeader ? "PERSON" : npc.Persons.Count > 0 ? npc.Persons[0].personUID.ToString() : "-";
                UIHelper.CurrentWidth = 80;
                UIHelper.DrawLine(ref pos, personText, true);
                string onRoadText = isHeader ? "ON ROAD" : npc.IsOnRoad.ToString();
                UIHelper.CurrentWidth = 60;
                UIHelper.DrawLine(ref pos, onRoadText, true);
                string visibleText = isHeader ? "VISIBLE" : npc.IsVisibleOnMap.ToString();
                UIHelper.CurrentWidth = 60;
                UIHelper.DrawLine(ref pos, visibleText, true);
                // Days left until the NPC's finish date, measured from the timeline's current
                // date.
                string finishText = isHeader ? "FINISH" : (npc.finishDate - Game.timeLine.Date).Days.ToString(string.Empty);
                UIHelper.CurrentWidth = 70;
                UIHelper.DrawLine(ref pos, finishText, true);
                currentGuiStyle.alignment = TextAnchor.MiddleLeft;
                UIHelper.CurrentWidth = 150;
                if (npc != null && npc.CurrentScene != null)
                    UIHelper.DrawLine(ref pos, npc.CurrentScene.station, true);
                else
                    UIHelper.DrawLine(ref pos, "STATION", true);
                UIHelper.CurrentWidth = 180;
                if (npc != null && npc.CurrentSceneObstacle != null)
                    UIHelper.DrawLine(ref pos, UIHelper.GetShortPath(npc.CurrentSceneObstacle.action), true);
                else
                    UIHelper.DrawLine(ref pos, "OBSTACLE", true);
                UIHelper.CurrentWidth = 180;
                if (npc != null && npc.CurrentSceneChase != null)
                    UIHelper.DrawLine(ref pos, UIHelper.GetShortPath(npc.CurrentSceneChase.action), true);
                else
                    UIHelper.DrawLine(ref pos, "CHASE", true);
                // The header pass always reaches this branch, so rows after it draw area data; the
                // style's saved color and alignment are restored.
                isHeader = false;
                currentGuiStyle.normal.textColor = textColor;
                currentGuiStyle.alignment = alignment;
            }
        }
        UIHelper.CurrentGuiStyle = UIHelper.GUIStyleFontBold;
        UIHelper.CurrentGuiStyle.normal.textColor = Color.yellow;
        pos.x = x;
        pos.y += 36f;
        UIHelper.CurrentWidth = 200;
        UIHelper.CurrentGuiStyle.alignment = TextAnchor.MiddleLeft;
        UIHelper.DrawLine(ref pos, "REMOVED WMNpc:", true);
        UIHelper.CurrentWidth = 50;
        UIHelper.CurrentGuiStyle.alignment = TextAnchor.MiddleRight;
        UIHelper.DrawLine(ref pos, _removedNpcList.Count.ToString(), true);
        pos.x = x;
        pos.y += 18f;
        UIHelper.CurrentWidth = 200;
        UIHelper.CurrentGuiStyle.alignment = TextAnchor.MiddleLeft;
        UIHelper.DrawLine(ref pos, "AVAILABLE WMNpc:", true);
        UIHelper.CurrentWidth = 50;
        UIHelper.CurrentGuiStyle.alignment = TextAnchor.MiddleRight;
        UIHelper.DrawLine(ref pos, _npcContextList.Count.ToString(), true);
        pos.x = x;
        UIHelper.CurrentWidth = 200;
        UIHelper.CurrentGuiStyle.alignment = TextAnchor.MiddleLeft;
        UIHelper.DrawLine(ref pos, "AGGRESSIVE", true);
        UIHelper.CurrentWidth = 50;
        UIHelper.CurrentGuiStyle.alignment = TextAnchor.MiddleRight;
        // Share of aggressive areas among awake ones, 0 when none are awake; e.g. 3 aggressive and
        // 1 peaceful give 0.75.
        int activeCount = aggressiveCount + peacefulCount;
        float aggressiveRatio = activeCount == 0 ? 0.0f : (float) aggressiveCount / (float) activeCount;
        UIHelper.DrawLine(ref pos, UIHelper.PercentToString(aggressiveRatio), true);
        int areaCount = _areaList.Count;
        // Starts at the total and subtracts each bucket's awake count, leaving the sleeping areas;
        // e.g. 20 areas with 15 awake leave 5, shown as 25%.
        int sleepCount = areaCount;
        int organizationIndex = 0;
        for (int i = organizationCounts.Count; organizationIndex < i; ++organizationIndex)
        {
            pos.x = x;
            pos.y += 18f;
            UIHelper.CurrentWidth = 200;
            UIHelper.CurrentGuiStyle.alignment = TextAnchor.MiddleLeft;
            UIHelper.DrawLine(ref pos, ((EDebugOrganization) organizationIndex).ToString(), true);
            int organizationCount = organizationCounts[organizationIndex];
            sleepCount -= organizationCount;
            UIHelper.CurrentWidth = 50;
            UIHelper.CurrentGuiStyle.alignment = TextAnchor.MiddleRight;
            UIHelper.DrawLine(ref pos, UIHelper.PercentToString((float) organizationCount / (float) areaCount), true);
        }
        pos.x = x;
        pos.y += 18f;
        UIHelper.CurrentWidth = 200;
        UIHelper.CurrentGuiStyle.alignment = TextAnchor.MiddleLeft;
        UIHelper.DrawLine(ref pos, "Sleep Areas: ", true);
        UIHelper.CurrentWidth = 50;
        UIHelper.CurrentGuiStyle.alignment = TextAnchor.MiddleRight;
        UIHelper.DrawLine(ref pos, UIHelper.PercentToString((float) sleepCount / (float) areaCount), true);
    }

    /// <summary>
    /// Values index the debug count and group lists and are printed by name, so their order
    /// matters.
    /// </summary>
    private enum EDebugOrganization
    {
        Civilian,
        Indian,
        Bandits,
        US,
        CS
    }
    #endregion

    /// <summary>
    /// Builds fresh areas from the world map holder's area contexts, in the same order.
    /// </summary>
    public static List<WMNpcArea> LoadInitialAreaList()
    {
        List<WMNpcArea> areaList = new List<WMNpcArea>();
        var initialAreaList = WorldMap.Holder.Context.npcAreaContextList;
        foreach (var context in initialAreaList)
        {
            WMNpcArea area = new WMNpcArea();
            area.Init(context);
            areaList.Add(area);
        }
        return areaList;
    }

    public static List<WMNpcContext> LoadNpcList(List<string> removedNpcList)
    {
        // Adds cloneQuantity clones of each kept template, so 0 adds nothing and 3 adds three
        // copies, then shuffles the pool.
        List<WMNpcContext> npcList = new List<WMNpcContext>();
        List<WMNpcContext> npcContexts = WorldMap.Holder.Context.npcContextList;
        foreach (WMNpcContext context in npcContexts)
        {
            // && binds before ||, so a template is skipped when it is a story-line template in
            // sandbox mode, or when its sguid was removed.
            if (Options.SandBox && context.isStoryLine || removedNpcList.Contains(context.sguid))
                continue;
            for (int index = 0; index < context.cloneQuantity; ++index)
                npcList.Add((WMNpcContext) context.Clone());
        }
        MathHelper.RndPermutation(npcList);
        return npcList;
    }

    public void Load(SaveGameData saveData)
    {
        // Copies every saved area, then adds initial areas missing from the save, filtered by
        // content mask and randomly slept, and finally rebuilds the pool.
        WMNpcManager.Data data = saveData.wmNpcManagerData;

        _areaList = new List<WMNpcArea>();

        // Add new.
        foreach (WMNpcArea area in data.areaList)
        {
            var areaClone = area.GetCopy();
            _areaList.Add(areaClone);
        	
			// A missing person is only logged; the area is still kept.
			if (areaClone.wmNpc != null && areaClone.wmNpc.Persons.Count > 0 && !Game.personPool.PersonExists(areaClone.wmNpc.Persons[0].personUID))
			{
				Debug.LogError("Person " + areaClone.wmNpc.Persons[0].personUID + " doesn't exist!");
			}
        }

        List<WMNpcArea> areaList = LoadInitialAreaList();

        // Clamped to 0..1; a new area is slept when the random value is at least this ratio, so a
        // higher ratio leaves more areas awake.
        float percentAreasUsed = Mathf.Clamp01(BaseSpecialModifiers<SpecialModifiers,SpecialModifiersContextHolder,SpecialModifiersContext>.Context.usedNpcAreasRatio);
        foreach (WMNpcArea areaListItem in areaList)
        {
            WMNpcArea iarea = areaListItem;
            // Saved areas take precedence, matched by name.
            WMNpcArea area = _areaList.Find(x => x.name == iarea.name);
            if (area != null)
                continue;
            
            // Areas whose content flags share no bit with the game's content mask are left out.
            if ((iarea.contentFlag & Game.Instance.ContentCheckMask) == 0)
                continue;
            var areaClone = iarea.GetCopy();
            if (Game.random.Value >= percentAreasUsed)
            {
                areaClone.InitialSleep();
            }
            _areaList.Add(areaClone);
        }

        // The pool is rebuilt from world map data rather than read from the save, minus the
        // removed guids.
        _removedNpcList = data.removedNpcList;
        _npcContextList = LoadNpcList(_removedNpcList);
        _fightLevelOffset = data.fightLevelOffset;
    }

    public Data GetSaveData()
    {
        // Stores GetCopy of each area and a new list of removed guids, so later RemoveNpc calls
        // leave the returned data unchanged.
        Data data = new Data();

        // Store NPC areas state.
        data.areaList = new List<WMNpcArea>();
        foreach (WMNpcArea area in _areaList)
        {
            data.areaList.Add(area.GetCopy());
        }

        // Store removed NPCs and fight level offset.
        data.removedNpcList = new List<string>(_removedNpcList);
        data.fightLevelOffset = _fightLevelOffset;

        return data;
    }

    public static Data GetInitData(Difficulties difficulties)
    {
        // Starting state for a new game: every initial area, each slept by the same random rule as
        // in Load, no removed guids, and a fight offset from the difficulty list.
        Data data = new Data();
        data.areaList = LoadInitialAreaList();
        data.removedNpcList = new List<string>();
        data.fightLevelOffset = 0;

        var percentAreasUsed = Mathf.Clamp01(BaseSpecialModifiers<SpecialModifiers,SpecialModifiersContextHolder,SpecialModifiersContext>.Context.usedNpcAreasRatio);
        foreach (WMNpcArea area in data.areaList)
        {
            if (Game.random.Value >= percentAreasUsed)
            {
                area.InitialSleep();
            }
        }

        // With several FightLevel entries, the last one wins.
        foreach (Difficulty difficulty in difficulties.list)
        {
            if (difficulty.flag == EHardcoreOptions.FightLevel)
            {
                data.fightLevelOffset = Convert.ToInt32(difficulty.value);
            }
        }


        return data;
    }
}
