/*
 * Holds a serializable list of named Wariant groups of typed values, with support for lookup,
 * merging, text substitution and an evaluator that turns string values into computed values.
 * Lookups go through VariantByName or Value<T>, where a dotted "group.field" address picks a group
 * and a field and can create either when asked. CalculateStrings goes through every string value
 * in list order, passes it through ApplyToText of the whole list, and parses the result as a
 * function call or as arithmetic. It then replaces the string with a typed result at the same
 * index, so values computed earlier are part of the list seen by later strings. Errors and
 * warnings go to the optional ReportCalculateError and ReportCalculateWarning callbacks, and
 * ApplyValues is called on each group after its values change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class WariantFList : FancyList<Wariant> {
    public WariantFList () {
    }

    public WariantFList (WariantFList other) : base (other) {
    }

    /// <summary>
    /// Returns a new list built by the copy constructor. Whether groups are shared or duplicated is
    /// decided by the FancyList base constructor.
    /// </summary>
    public WariantFList Clone () {
        return new WariantFList (this);
    }

    public delegate void OnCalculateError (string errText);

    /// <summary>
    /// Receives every error text from CalculateStrings. When it is left null, _reportError drops
    /// the message, but CalculateStrings still returns false in the same way.
    /// </summary>
    public OnCalculateError ReportCalculateError { get; set; }

    public delegate void OnCalculateWarning (string errText);

    /// <summary>
    /// Receives soft failures such as an empty candidate list or an occupied NPC area. Some of
    /// these still end CalculateStrings with false, while an uninterpreted string is only reported
    /// and the run goes on.
    /// </summary>
    public OnCalculateWarning ReportCalculateWarning { get; set; }
    
    void _reportError (string errText) {
        if (ReportCalculateError != null)
            ReportCalculateError (errText);
    }

    void _reportWarning (string errText) {
        if (ReportCalculateWarning != null)
            ReportCalculateWarning (errText);
    }

    /// <summary>
    /// Returns the first group whose name equals name. With createIfAbsent (the default), a new
    /// group with that name is appended and returned, so repeated calls with the same name give the
    /// same group. A null or empty name logs an error and returns null without adding anything.
    /// </summary>
    public Wariant VariantByName (string name, bool createIfAbsent = true) {
        if (string.IsNullOrEmpty (name)) {
            Debug.LogError ("Invalid Wariant name");
            return null;
        }
        foreach (var wariant in this) {
            if (wariant.name == name)
                return wariant;
        }
        if (createIfAbsent) {
            var newWariant = new Wariant (name);
            this.Add (newWariant);
            return newWariant;
        }
        return null;
    }

    /// <summary>
    /// Resolves a field address to a value of type T. "group.field" searches the first group named
    /// group for the first T value named field; only the first two dotted parts are used, so
    /// "a.b.c" acts like "a.b". A plain name such as "speed" is used as both group and field name,
    /// so it finds a value "speed" inside a group "speed". Values of other types are skipped
    /// because ByIndex&lt;T&gt; yields null for them. With createIfAbsent false, a miss returns
    /// null and nothing is added.
    /// </summary>
    public T Value<T> (string fieldName, bool createIfAbsent = true) where T : VValue, new() {
        if (string.IsNullOrEmpty (fieldName)) {
            Debug.LogError ("Invalid Wariant field name");
            return null;
        }
        // Empty segments are dropped, so ".." gives no parts and is rejected below. ".speed" gives
        // one part and falls into the single-name case, with the whole string ".speed" used as
        // both names.
        var parts = fieldName.Split (new char[]{'.'}, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) {
            Debug.LogError ("Invalid field addressing " + fieldName);
            return null;
        }
        var wariantName = parts.Length > 1 ? parts[0] : fieldName;
        var valueName = parts.Length > 1 ? parts[1] : fieldName;
        Wariant findWariant = null;
        T findValue = null;
        foreach (var wariant in this) {
            // wariantName is always set by the lines above, so only groups with a matching name
            // are searched.
            if (wariantName != null) {
                if (wariant.name == wariantName)
                    findWariant = wariant;
                else
                    continue;
            }
            for (int i = 0; i < wariant.Count; i++) {
                var value = wariant.ByIndex<T> (i);
                if (value == null)
                    continue;
                if (valueName == null || value.name == valueName) {
                    findValue = value;
                    findWariant = wariant;
                    break;
                }
            }
            // findWariant is set as soon as a group name matches, even if no field in it matched.
            // The search therefore stops at the first group with that name, and a missing field is
            // added to that group rather than to a later group of the same name.
            if (findWariant != null)
                break;
        }
        if (findValue == null && !createIfAbsent)
            return null;
        // Reached with no group only when createIfAbsent is true; the new group gets the first
        // address part, or the whole address for a plain name.
        if (findWariant == null) {
            findWariant = new Wariant (wariantName);
            this.Add (findWariant);
        }
        if (findValue == null) {
            // A field that is not found is created, and so is a missing group. When
            // createIfAbsent is false, null is returned above instead.
            findValue = findWariant.AddValue<T> (valueName, true);
        }
        return findValue;
    }

    /// <summary>
    /// Calls ApplyValues on each group in list order; what that does is defined by Wariant.
    /// </summary>
    public void ApplyValues () {
        foreach (var wariant in this) {
            wariant.ApplyValues ();
        }
    }

    /// <summary>
    /// Adds clones of groups from other that have no counterpart here. A counterpart is a group
    /// with the same non-null name, or one whose first value has the same name as the incoming
    /// group's first value. Matched groups are left untouched, so existing values win. Clones added
    /// earlier in the same call are compared too, so two groups named "a" in other add only one.
    /// </summary>
    public void Merge (WariantFList other) {
        foreach (var wariant in other) {
            Wariant findWariant = null;
            foreach (var existWariant in this) {
                // The first-value test applies only when both ByIndex(0) results are non-null;
                // otherwise only the name test can match.
                var wariantValue0 = wariant.ByIndex (0);
                var existWariantValue0 = existWariant.ByIndex (0);
                if (wariant.name != null && wariant.name == existWariant.name
                   || (wariantValue0 != null && existWariantValue0 != null && wariantValue0.name == existWariantValue0.name)) {
                    findWariant = existWariant;
                    break;
                }
            }
            // The clone is added, not the incoming group, so later edits to this list do not go
            // through other's group object.
            if (findWariant == null)
                this.Add ((Wariant)wariant.Clone ()); 
        }
    }
    
    /// <summary>
    /// Turns each RandomInt or RandomFloat value into a plain Int or Float holding one draw from
    /// it, keeping its name and index. Later reads then give the same number instead of a new draw.
    /// </summary>
    public void FixRandoms () {
        foreach (var wariant in this) {
            bool dirty = false;
            for (int i = 0; i < wariant.Count; i++) {
                var value = wariant.ByIndex (i);
                if (value.type == VValue.EType.RandomInt) {
                    VValueRandomInt randomValue = value as VValueRandomInt;
                    // The random value is read once here, before ReplaceValue swaps it out at
                    // index i; the new plain value then gets this number.
                    var newValue = randomValue.value.Value;
                    VValueInt intValue = wariant.ReplaceValue (i, VValue.Create (VValue.EType.Int, randomValue.name)) as VValueInt;
                    intValue.value = newValue;
                    dirty = true;

                } else if (value.type == VValue.EType.RandomFloat) {
                    VValueRandomFloat randomValue = value as VValueRandomFloat;
                    var newValue = randomValue.value.Value;
                    VValueFloat floatValue = wariant.ReplaceValue (i, VValue.Create (VValue.EType.Float, randomValue.name)) as VValueFloat;
                    floatValue.value = newValue;
                    dirty = true;

                }
            }
            // ApplyValues runs only for groups in which at least one value was replaced.
            if (dirty)
                wariant.ApplyValues ();
        }
    }


    //HACK
    const string dialogPrefix = "Database/System/DialogSystem/Characters/";

    /// <summary>
    /// Passes text through each group's ApplyToText in list order, with each group working on the
    /// previous group's output. The localize, recolor and colour arguments are handed unchanged to
    /// every group.
    /// </summary>
    public string ApplyToText (string text, bool localize = false, bool recolor = false, string good = "#113311", string bad = "#551111") {
        var result = text;
        foreach (var wariant in this) {
            result = wariant.ApplyToText (result, localize, recolor, good, bad);
        }
        // All trailing '\n' characters are removed, so "Hi\n\n" becomes "Hi"; a trailing "\r\n"
        // loses only the '\n', leaving "Hi\r".
        if (result.EndsWith ("\n")) {
            result = result.TrimEnd (new char[]{'\n'});
        }
        return result;
    }

    /// <summary>
    /// Rewrites every string value of this list in place with inputData.ApplyToText, using its
    /// defaults (no localize, no recolor). Non-string values are skipped because
    /// ByIndex&lt;VValueString&gt; yields null for them.
    /// </summary>
    public void ReplaceStringsBy (WariantFList inputData) {
        foreach (var wariant in list) {
            for (int i = 0; i < wariant.Count; i++) {
                var value = wariant.ByIndex<VValueString> (i);
                if (value != null) {
                    value.value = inputData.ApplyToText (value.value);
                }
            }
            // ApplyValues runs for every group, including one that holds no strings.
            wariant.ApplyValues ();
        }
    }

    //HACK :(
    public bool CalculateStrings (Quest quest = null) {
        // Evaluates each string value of each group in order and replaces it with its result,
        // returning true only when every group was processed. On the first failure the method
        // reports and returns false at once. Values already replaced stay as they are, later ones
        // stay unevaluated, and the current group does not get ApplyValues. funcContext is this
        // list: it supplies substitution, resolves field-address arguments, and is handed to
        // created persons as their dialog arguments.
        WariantFList funcContext = this;
        foreach (var wariant in list) {
            // ReplaceValue keeps each value at its index, so indexing by i stays valid while
            // values are swapped during the loop.
            for (int i = 0; i < wariant.Count; i++) {
                // Only string values are evaluated; other types yield null and are skipped, so a
                // value already turned into a number or reference is not touched again.
                var value = wariant.ByIndex<VValueString> (i);
                if (value == null)
                    continue;
                // The text goes through ApplyToText of the whole list with default options, which
                // sees values already replaced earlier in this call.
                var text = funcContext.ApplyToText (value.value);
                // Splits on '(', ',' and ')' with empty entries removed, so TownByRadius("A", 3)
                // gives ["TownByRadius", "\"A\"", " 3"] before trimming, and "ThisQuest()" gives
                // one part. An argument cannot itself contain a comma or parenthesis. Text made
                // only of these characters gives zero parts and is skipped.
                var parts = text.Split ("(,)".ToCharArray (), StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                    continue;
                for (int k = 0; k < parts.Length; k++) {
                    // Whitespace is trimmed before quotes, so  "A"  becomes A; quote characters
                    // inside an argument stay.
                    parts[k] = parts[k].Trim ().Trim (new char[]{'"'});
                }
                // The first part is the function name and is matched exactly and case-sensitively.
                // Any other name falls through to the arithmetic branch at the end.
                var functionName = parts[0];
                // Any exception from a branch, for example a float.Parse or int.Parse failure, is
                // caught at the bottom, reported with the text, and ends the call with false.
                // float.Parse uses the current culture's number format.
                try {
                    if (functionName == "TownByRadius") {
                        // TownByRadius(town, radius[, minRadius]) stores a random town from
                        // Game.wmNodeManager.TownsByRadius for the named town as a TownRef. As in
                        // every branch, a wrong argument count reports "Invalid function use" and
                        // drops to the generic failure, while every success continues with the
                        // next value.
                        if (parts.Length != 3 && parts.Length != 4)
                            _reportError ("Invalid function use: " + text);
                        else {
                            // A radius containing '{' is rejected here, before float.Parse is
                            // tried on it.
                            if (parts [2].Contains ("{")) {
                                _reportError ("TownByRadius() failed");
                                return false;
                            }
                            var townName = parts[1];
                            // Radius and minRadius are rounded with Mathf.RoundToInt: "2.5" gives
                            // 2 and "3.6" gives 4. minRadius defaults to 1 when the fourth part is
                            // absent.
                            var radius = Mathf.RoundToInt (float.Parse (parts[2]));
                            var minRadius = parts.Length == 4 ? Mathf.RoundToInt (float.Parse (parts[3])) : 1;
                            var townId = WorldMap.TownIdByName (townName);
                            var towns = Game.wmNodeManager.TownsByRadius (townId, radius, minRadius);                                
                            if (towns.Count > 0) {
                                // Game.random.Range(0, towns.Count) picks the index, and the
                                // chosen id is converted back to a name for the TownRef.
                                var resultTown = towns [Game.random.Range (0, towns.Count)];
                                var resultTownName = WorldMap.TownNameById (resultTown);
                                var v = VValue.Create<VValueTownRef> (value.name);
                                v.value = new TownRef (resultTownName);
                                wariant.ReplaceValue (i, v);
                                continue;
                            }
                            else {
                                // An empty candidate list is only a warning, but it still ends the
                                // calculation with false.
                                _reportWarning ("TownByRadius() failed, Town: " + townName + ", Radius: " + radius + ", MinRadius " + minRadius);
                                return false;
                            }
                        }
                        // Reached only after a wrong argument count, once "Invalid function use"
                        // has been reported.
                        _reportError ("TownByRadius() failed");
                        return false;
                    }
                    else if (functionName == "TownByName") {
                        // TownByName(town) wraps the given name in a TownRef without checking it
                        // against the world map.
                        if (parts.Length != 2)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var townName = parts[1];
                            var v = VValue.Create<VValueTownRef> (value.name);
                            v.value = new TownRef (townName);
                            wariant.ReplaceValue (i, v);
                            continue;
                        }
                        _reportError ("TownByName() failed");
                        return false;
                    }
                    else if (functionName == "TownByProdGoodsAndRadius") {
                        // TownByProdGoodsAndRadius(town, goods, radius[, minRadius]) looks through
                        // the towns in range for the first one whose economy has a non-contraband
                        // goods entry whose Name equals goods, and stores that town. Towns without
                        // a town object or an economy are skipped, and no match leads to the
                        // generic failure.
                        if (parts.Length != 4 && parts.Length != 5)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var townName = parts[1];
                            var goodsName = parts[2];
                            var radius = Mathf.RoundToInt (float.Parse (parts[3]));
                            var minRadius = parts.Length == 5 ? Mathf.RoundToInt (float.Parse (parts[4])) : 1;
                            var townId = WorldMap.TownIdByName (townName);
                            var townIds = Game.wmNodeManager.TownsByRadius (townId, radius, minRadius); 
                            // Candidates are visited in the order Randomize leaves them, and the
                            // first match wins.
                            townIds.Randomize ();
                            bool result = false;
                            foreach (var resultTownId in townIds) {
                                var wmTown = Game.wmNodeManager.GetTown (resultTownId);
                                Economy economy = wmTown != null ? wmTown.Economy : null;
                                if (economy != null) {
                                    // Goods kinds are indexed from 0 to Economy.GoodsKindQuantity
                                    // - 1 and cast to EEconomyGoodsType to read the economy entry.
                                    for (int j = 0; j < Economy.GoodsKindQuantity; j++) {
                                        var goodsType = (EEconomyGoodsType)j;
                                        var goods = economy [goodsType];
                                        if (goods.isContraband)
                                            continue;
                                        if (goods.Name == goodsName) {
                                            var v = VValue.Create<VValueTownRef> (value.name);
                                            v.value = new TownRef (WorldMap.TownNameById (resultTownId));
                                            wariant.ReplaceValue (i, v);
                                            result = true;
                                            break;
                                        }
                                    }
                                }
                                if (result)
                                    break;
                            }
                            if (result)
                                continue;
                        }
                        _reportError ("TownByProdGoodsAndRadius() failed");
                        return false;
                    }
                    else if (functionName == "TownByContrabandAndRadius") {
                        // TownByContrabandAndRadius(town, goods, radius[, minRadius]) works like
                        // the search above, except that goods must be one of the town's
                        // ContrabandGoods, matched by Name.
                        if (parts.Length != 4 && parts.Length != 5)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var townName = parts[1];
                            var goodsName = parts[2];
                            var radius = Mathf.RoundToInt (float.Parse (parts[3]));
                            var minRadius = parts.Length == 5 ? Mathf.RoundToInt (float.Parse (parts[4])) : 1;
                            var townId = WorldMap.TownIdByName (townName);
                            var townIds = Game.wmNodeManager.TownsByRadius (townId, radius, minRadius); 
                            townIds.Randomize ();
                            bool result = false;
                            foreach (var resultTownId in townIds) {
                                var wmTown = Game.wmNodeManager.GetTown (resultTownId);
                                Economy economy = wmTown != null ? wmTown.Economy : null;
                                if (economy != null) {
                                    var contrabands = economy.ContrabandGoods;
                                    if (contrabands.Count > 0) {
                                        foreach (var goodsType in contrabands) {
                                            var goods = economy [goodsType];
                                            if (goods.Name == goodsName) {
                                                var v = VValue.Create<VValueTownRef> (value.name);
                                                v.value = new TownRef (WorldMap.TownNameById (resultTownId));
                                                wariant.ReplaceValue (i, v);
                                                result = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (result)
                                    break;
                            }
                            if (result)
                                continue;
                        }
                        _reportError ("TownByContrabandAndRadius() failed");
                        return false;
                    }
                    else if (functionName == "TownByBuildingAndRadius") {
                        // TownByBuildingAndRadius(town, building, radius[, minRadius]) collects
                        // the towns in range whose Buildings flags include every flag in
                        // targetBuildings, then picks one of them with Game.random.
                        if (parts.Length != 4 && parts.Length != 5)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var townName = parts[1];
                            var buildingName = parts[2];
                            var radius = Mathf.RoundToInt (float.Parse (parts[3]));
                            var minRadius = parts.Length == 5 ? Mathf.RoundToInt (float.Parse (parts[4])) : 1;
                            // Only a building name containing "haunt", in any case, sets a flag.
                            // With any other name the mask stays 0, and (Buildings & 0) == 0 holds
                            // for every town, so every town in range qualifies.
                            ETownBuilding targetBuildings = 0;
                            if (buildingName.ToLower().Contains("haunt"))
                                targetBuildings |= ETownBuilding.Haunt;

                            var townId = WorldMap.TownIdByName (townName);
                            var townIds = Game.wmNodeManager.TownsByRadius (townId, radius, minRadius); 
                            var foundedTownNames = new List<string>();
                            foreach (var foundedTownId in townIds) {
                                var wmTown = Game.wmNodeManager.GetTown (foundedTownId);
                                if (wmTown == null)
                                    continue;
                                if ((wmTown.Buildings & targetBuildings) == targetBuildings) {
                                    foundedTownNames.Add(wmTown.Name);
                                }
                            }
                            // When no town qualifies, the method returns false without calling
                            // either report callback.
                            if (foundedTownNames.Count == 0) {
                                return false;
                            }
                            var resultTownName = foundedTownNames[Game.random.Range (0, foundedTownNames.Count)];
                            var v = VValue.Create<VValueTownRef> (value.name);
                            v.value = new TownRef (resultTownName);
                            wariant.ReplaceValue (i, v);
                            continue;
                        }
                        _reportError ("TownByBuildingAndRadius() failed");
                        return false;
                    }
                    else if (functionName == "Distance") {
                        // Distance(town0, town1) stores WorldMap.GetDistanceBetweenTownsInMiles
                        // for the two town ids as a float.
                        if (parts.Length != 3)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var townName0 = parts[1];
                            var townName1 = parts[2];
                            var town0 = WorldMap.TownIdByName (townName0);
                            var town1 = WorldMap.TownIdByName (townName1);
                            var distance = WorldMap.GetDistanceBetweenTownsInMiles (town0, town1);
                            var v = VValue.Create<VValueFloat> (value.name);
                            v.value = distance;
                            wariant.ReplaceValue (i, v);
                            continue;
                        }
                        _reportError ("Distance() failed");
                        return false;
                    }
                    else if (functionName == "Span") {
                        // Span(town0, town1) stores the int that Game.wmNodeManager.SpansBetween
                        // returns for the two town ids.
                        if (parts.Length != 3)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var townName0 = parts[1];
                            var townName1 = parts[2];
                            var town0 = WorldMap.TownIdByName (townName0);
                            var town1 = WorldMap.TownIdByName (townName1);
                            var span = Game.wmNodeManager.SpansBetween (town0, town1);
                            var v = VValue.Create<VValueInt> (value.name);
                            v.value = span;
                            wariant.ReplaceValue (i, v);
                            continue;
                        }
                        _reportError ("Span() failed");
                        return false;
                    }
                    else if (functionName == "QuestCounter") {
                        // QuestCounter(name) scans Game.questManager.QuestCounters() for the first
                        // entry whose value has this name, and stores a new QuestCounterRef built
                        // from its key. An unknown name reports two errors: the not-found message
                        // and the generic failure.
                        if (parts.Length != 2)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var counterName = parts[1];
                            var counters = Game.questManager.QuestCounters ();
                            QuestCounterRef finded = null;
                            foreach (var pair in counters) {
                                if (pair.Value.name == counterName) {
                                    finded = pair.Key;
                                    break;
                                }
                            }
                            if (finded != null) {
                                var v = VValue.Create<VValueQuestCounterRef> (value.name);
                                v.value = new QuestCounterRef (finded);
                                wariant.ReplaceValue (i, v);
                                continue;
                            }
                            else
                                _reportError ("Counter '" + counterName + "' not found");
                        }
                        _reportError ("QuestCounter() failed");
                        return false;
                    }
                    else if (functionName == "QuestCounterValue") {
                        // QuestCounterValue(name) does the same lookup but stores the counter's
                        // current number as a plain int. Later changes to the counter do not reach
                        // this value.
                        if (parts.Length != 2)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var counterName = parts[1];
                            var counters = Game.questManager.QuestCounters ();
                            var counterValue = 0;
                            QuestCounterRef finded = null;
                            foreach (var pair in counters) {
                                if (pair.Value.name == counterName) {
                                    finded = pair.Key;
                                    counterValue = pair.Value.counter;
                                    break;
                                }
                            }
                            if (finded != null) {
                                var v = VValue.Create<VValueInt> (value.name);
                                v.value = counterValue;
                                wariant.ReplaceValue (i, v);
                                continue;
                            }
                            else
                                _reportError ("Counter '" + counterName + "' not found");
                        }
                        _reportError ("QuestCounterValue() failed");
                        return false;
                    }
                    else if (functionName == "ThisQuest") {
                        // ThisQuest() takes no arguments, so the split must leave only the name.
                        // It needs the quest parameter and stores a QuestRef to quest.id.
                        if (parts.Length != 1)
                            _reportError ("Invalid function use: " + text);
                        else {
                            if (quest == null) {
                                _reportError ("Quest param is null!");

                            } else {
                                var v = VValue.Create<VValueQuestRef> (value.name);
                                v.value = new QuestRef (quest.id);
                                wariant.ReplaceValue (i, v);
                                continue;
                            }
                        }
                        _reportError ("ThisQuest() failed");
                        return false;
                    }
                    else if (functionName == "RoundToInt") {
                        // RoundToInt(x[, step]) rounds x to the nearest int, then uses integer
                        // division to reduce it toward zero to a multiple of step. For "17.6",
                        // "5": 18 / 5 = 3, and 3 * 5 = 15; "-17", "5" gives -15. step is truncated
                        // from a float, so "5.9" acts as 5, and a step below 1 truncates to 0 and
                        // throws.
                        if (parts.Length < 2)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var z = float.Parse (parts [1]);
                            var by = (int)(parts.Length > 2 ? float.Parse (parts [2]) : 1f);
                            var v = VValue.Create<VValueInt> (value.name);
                            var intValue = Mathf.RoundToInt (z);
                            v.value = intValue / by * by;
                            wariant.ReplaceValue (i, v);
                            continue;
                        }
                        _reportError ("RoundToInt() failed");
                        return false;
                    }
                    else if (functionName == "RoundToFloat") {
                        // RoundToFloat(x[, step]) uses the same integer arithmetic as RoundToInt
                        // and stores the result as a float, so "17.6", "5" gives 15.0.
                        if (parts.Length < 2)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var z = float.Parse (parts [1]);
                            var by = (int)(parts.Length > 2 ? float.Parse (parts [2]) : 1f);
                            var v = VValue.Create<VValueFloat> (value.name);
                            var intValue = Mathf.RoundToInt (z);
                            v.value = intValue / by * by;
                            wariant.ReplaceValue (i, v);
                            continue;
                        }
                        _reportError ("RoundToFloat() failed");
                        return false;
                    }
                    else if (functionName == "ProbArrayToInt") {
                        // ProbArrayToInt(w1, w2, ...) needs at least two numbers. Every part after
                        // the name is parsed as a float and passed to ProbsArray, and its Value is
                        // stored as an int.
                        if (parts.Length < 3)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var chanses = new List<float>(parts.Length - 1);
                            for (int j = 1; j < parts.Length; j++) {
                                chanses.Add (float.Parse (parts [j]));
                            }
                            var probArray = new ProbsArray(chanses);
                            var result = probArray.Value;
                            var v = VValue.Create<VValueInt> (value.name);
                            v.value = result;
                            wariant.ReplaceValue (i, v);
                            continue;
                        }
                        _reportError ("ProbArrayToInt() failed");
                        return false;
                    }
                    else if (functionName == "Clamp") {
                        // Clamp(x, min, max) stores Mathf.Clamp of the three parsed floats as a
                        // float; any parts after the fourth are ignored.
                        if (parts.Length < 4)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var val = float.Parse (parts [1]);
                            var otKey = float.Parse (parts [2]);
                            var doKey = float.Parse (parts [3]);
                            var v = VValue.Create<VValueFloat> (value.name);
                            v.value = Mathf.Clamp (val, otKey, doKey);
                            wariant.ReplaceValue (i, v);
                            continue;
                        }
                        _reportError ("Clamp() failed");
                        return false;
                    }
                    else if (functionName == "RandomConsGoods") {
                        // RandomConsGoods(town) picks at random a goods kind the town neither
                        // produces nor holds, skipping contraband and kinds that
                        // EconomyGoods.AllowedInGame rejects. An unknown town, or one without an
                        // economy, reports "Town: name" and then the generic failure. A town with
                        // no such kind gives a warning and false.
                        if (parts.Length < 2)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var townName = parts [1];
                            var townId = WorldMap.TownIdByName (townName);
                            WorldMapTown wmTown = Game.wmNodeManager.GetTown (townId);
                            if (wmTown != null) {
                                Economy economy = wmTown.Economy;
                                if (economy != null) {
                                    var availGoods = new List<EEconomyGoodsType> ();
                                    for (int j = 0; j < Economy.GoodsKindQuantity; j++) {
                                        var goodsType = (EEconomyGoodsType)j;
                                        var goods = economy [goodsType];
                                        if (goods.isContraband)
                                            continue;
                                        if (!EconomyGoods.AllowedInGame (goodsType))
                                            continue;
                                        if (!goods.IsProduced && goods.Quantity == 0) // Town must have a free place for thesegoods
                                            availGoods.Add (goodsType);
                                    }
                                    if (availGoods.Count > 0) {
                                        var goodsType = availGoods [Game.random.Range (0, availGoods.Count)];
                                        var v = VValue.Create<VValueGoods> (value.name);
                                        v.value = goodsType;
                                        wariant.ReplaceValue (i, v);
                                        continue;
                                    } else {
                                        _reportWarning ("RandomConsGoods() failed: " + townName + " has everything");
                                        return false;
                                    }
                                }
                            }
                            _reportError ("Town: " + townName);
                        }
                        _reportError ("RandomConsGoods() failed");
                        return false;
                    }
                    else if (functionName == "RandomProdConsGoods") {
                        // RandomProdConsGoods(from, to) picks at random a goods kind produced in
                        // the first town and consumed in the second. Contraband and
                        // allowed-in-game status are judged by the second town's entry and the
                        // kind only. Missing towns, missing economies and no match all end in the
                        // generic failure.
                        if (parts.Length != 3)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var town0Name = parts [1];
                            var town1Name = parts [2];
                            var town0Id = WorldMap.TownIdByName (town0Name);
                            var town1Id = WorldMap.TownIdByName (town1Name);
                            WorldMapTown wmTown0 = Game.wmNodeManager.GetTown (town0Id);
                            WorldMapTown wmTown1 = Game.wmNodeManager.GetTown (town1Id);
                            Economy economy0 = wmTown0 != null ? wmTown0.Economy : null;
                            Economy economy1 = wmTown1 != null ? wmTown1.Economy : null;
                            if (economy0 != null && economy1 != null) {
                                var availGoods = new List<EEconomyGoodsType> ();
                                for (int j = 0; j < Economy.GoodsKindQuantity; j++) {
                                    var goodsType = (EEconomyGoodsType)j;
                                    var goods0 = economy0 [goodsType];
                                    var goods1 = economy1 [goodsType];
                                    if (goods1.isContraband)
                                        continue;
                                    if (!EconomyGoods.AllowedInGame (goodsType))
                                        continue;
                                    if (goods0.IsProduced && goods1.IsConsumed) { 
                                        availGoods.Add (goodsType);
                                    }
                                }
                                if (availGoods.Count > 0) {
                                    var goodsType = availGoods [Game.random.Range (0, availGoods.Count)];
                                    var v = VValue.Create<VValueGoods> (value.name);
                                    v.value = goodsType;
                                    wariant.ReplaceValue (i, v);
                                    continue;
                                }
                            }
                        }
                        _reportError ("RandomProdConsGoods() failed");
                        return false;
                    }
                    else if (functionName == "RandomContrabandGoods") {
                        // RandomContrabandGoods(town[, quantity]) picks one of the town's
                        // ContrabandGoods at random. The optional quantity is parsed as an int and
                        // added to the same group as a value named "quantity". A town without an
                        // economy or without contraband gives a warning and false.
                        if (parts.Length < 2)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var townName = parts [1];
                            var townId = WorldMap.TownIdByName (townName);
                            WorldMapTown wmTown = Game.wmNodeManager.GetTown (townId);
                            Economy economy = wmTown != null ? wmTown.Economy : null;
                            if (economy != null) {
                                var availGoods = economy.ContrabandGoods;
                                if (availGoods.Count > 0) {
                                    var goodsType = availGoods [Game.random.Range (0, availGoods.Count)];
                                    var v = VValue.Create<VValueGoods> (value.name);
                                    v.value = goodsType;
                                    wariant.ReplaceValue (i, v);

                                    if (parts.Length > 2) {
                                        var quantity = int.Parse (parts [2]);
                                        var vq = VValue.Create<VValueInt> ("quantity");
                                        vq.value = quantity;
                                        wariant.AddValue (vq, true);
                                    }

                                    continue;
                                }
                            }
                            _reportWarning ("RandomContrabandGoods() failed: " + text);
                            return false;
                        }
                        _reportError ("RandomContrabandGoods() failed");
                        return false;
                    }
                    else if (functionName == "AlcoholOrWeapons") {
                        // AlcoholOrWeapons takes no arguments and does no argument count check. It
                        // picks one of the two kinds with Game.random.Range(0, 2).
                        var availGoods = new []{EEconomyGoodsType.Alcohol, EEconomyGoodsType.Weapons};
                        var v = VValue.Create<VValueGoods> (value.name);
                        v.value = availGoods [Game.random.Range (0, availGoods.Length)];
                        wariant.ReplaceValue (i, v);
                        continue;
                    }
                    else if (functionName == "BigItem") {
                        // BigItem(itemId[, quantity]) stores a QuestItemRef for the parsed item id
                        // with count 1. The optional quantity is added as an int value named
                        // "quantity", as in RandomContrabandGoods.
                        if (parts.Length < 2)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var itemId = int.Parse (parts [1]);
                            var v = VValue.Create<VValueItemRef> (value.name);
                            v.value = new QuestItemRef(itemId, 1);
                            wariant.ReplaceValue (i, v);

                            if (parts.Length > 2) {
                                var quantity = int.Parse (parts [2]);
                                var vq = VValue.Create<VValueInt> ("quantity");
                                vq.value = quantity;
                                wariant.AddValue (vq, true);
                            }

                            continue;

                        }
                        _reportError ("BigItem() failed");
                        return false;
                    }
                    else if (functionName == "GoodsMinAttitude") {
                        // GoodsMinAttitude(goodsField[, town]) takes goodsField as a field address
                        // such as "cargo.goods", resolved without creating anything. Without a
                        // town it stores the goods' minProviderAttitude from
                        // SpecialModifiersEconomy. With a town it stores the minDeliveryAttitude
                        // of that town's economy entry.
                        if (parts.Length < 2)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var goodsPath = parts [1];
                            // Because funcContext is this list, the argument can point at a goods
                            // value produced by an earlier string in the same run.
                            var goodsArg = funcContext.Value<VValueGoods> (goodsPath, false);
                            if (goodsArg == null) {
                                _reportError ("Unknown goods argument: " + goodsPath);
                            }
                            else {
                                var goodsType = goodsArg.value;
                                if (parts.Length < 3) {
                                    var ctx = SpecialModifiersEconomy.Context.GetEconomyItemContext(goodsType);
                                    var v = VValue.Create<VValueFloat> (value.name);
                                    v.value = ctx.minProviderAttitude;
                                    wariant.ReplaceValue (i, v);
                                    continue;
                                } else {
                                    var townName = parts [2];
                                    var townId = WorldMap.TownIdByName (townName);
                                    // A town id of -1 is treated as an unknown town name.
                                    if (townId == -1) {
                                        _reportError ("Unknown town: " + townName);
                                    }
                                    else {
                                        WorldMapTown wmTown = Game.wmNodeManager.GetTown (townId);
                                        var economy = wmTown != null ? wmTown.Economy : null;
                                        if (economy == null) {
                                            _reportError ("Could not get economy for town " + townName);
                                        }
                                        else {
                                            var econGoods = economy[goodsType];
                                            var v = VValue.Create<VValueFloat> (value.name);
                                            v.value = econGoods.minDeliveryAttitude;
                                            wariant.ReplaceValue (i, v);
                                            continue; // Successfully completed
                                        }
                                    }
                                }
                            }
                        }
                        _reportError ("GoodsMinAttitude() failed");
                        return false;
                    }
                    else if (functionName == "GoodsBasePrice") {
                        // GoodsBasePrice(goodsField) stores the goods' basePrice from
                        // SpecialModifiersEconomy as a float.
                        if (parts.Length != 2)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var goodsPath = parts [1];
                            var goodsArg = funcContext.Value<VValueGoods> (goodsPath, false);
                            if (goodsArg == null) {
                                _reportError ("Unknown goods argument: " + goodsPath);
                            }
                            else {
                                var goodsType = goodsArg.value;
                                var ctx = SpecialModifiersEconomy.Context.GetEconomyItemContext(goodsType);
                                var v = VValue.Create<VValueFloat> (value.name);
                                v.value = ctx.basePrice;
                                wariant.ReplaceValue (i, v);
                                continue;
                            } 
                        }
                        _reportError ("GoodsBasePrice() failed");
                        return false;
                    }
                    else if (functionName == "GoodsName") {
                        // GoodsName(goodsField) writes the goods' name into the existing string
                        // value instead of replacing it, then calls ApplyValues. The value stays a
                        // string, so a later CalculateStrings run would evaluate that name again.
                        if (parts.Length != 2)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var goodsPath = parts [1];
                            var goodsArg = funcContext.Value<VValueGoods> (goodsPath, false);
                            if (goodsArg == null) {
                                _reportError ("Unknown goods argument: " + goodsPath);
                            }
                            else {
                                var goodsType = goodsArg.value;
                                var ctx = SpecialModifiersEconomy.Context.GetEconomyItemContext(goodsType);
                                value.value = ctx.name;
                                wariant.ApplyValues ();
                                continue;
                            } 
                        }
                        _reportError ("GoodsName() failed");
                        return false;
                    }
                    else if (functionName == "ItemName") {
                        // ItemName(itemId) logs an id that fails int.Parse and leaves it at -1 for
                        // the lookup. Only a non-null item context succeeds, and its name
                        // overwrites the string in place.
                        if (parts.Length != 2)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var itemIndex = -1;
                            try {
                                itemIndex = int.Parse(parts[1]);
                            }
                            catch (Exception e) {
                                Debug.LogError (e.Message);
                            }
                            var itemCtx = ItemDataBase.GetItemContext (itemIndex);
                            if (itemCtx != null) {
                                value.value = itemCtx.name;
                                wariant.ApplyValues();
                                continue;
                            }
                        }
                        _reportError ("ItemName() failed");
                        return false;
                    }
                    else if (functionName == "GoodsWeight") {
                        // GoodsWeight(goodsField) stores the goods' mass divided by 1000 as a
                        // float; a mass of 2500 gives 2.5.
                        if (parts.Length != 2)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var goodsPath = parts [1];
                            var goodsArg = funcContext.Value<VValueGoods> (goodsPath, false);
                            if (goodsArg == null) {
                                _reportError ("Unknown goods argument: " + goodsPath);
                            }
                            else {
                                var goodsType = goodsArg.value;
                                var ctx = SpecialModifiersEconomy.Context.GetEconomyItemContext(goodsType);
                                var v = VValue.Create<VValueFloat> (value.name);
                                v.value = ctx.mass / 1000.0f;
                                wariant.ReplaceValue (i, v);
                                continue;
                            } 
                        }
                        _reportError ("GoodsWeight() failed");
                        return false;
                    }                    
                    else if (functionName == "Phrase") {
                        // Phrase(key) replaces the string in place with DialogPhrases.Phrase(key),
                        // so the value stays a string.
                        if (parts.Length != 2)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var key = parts [1];
                            value.value = DialogPhrases.Phrase (key);
                            wariant.ApplyValues ();
                            continue; 
                        }
                        _reportError ("Phrase() failed");
                        return false;
                    }
                    else if (functionName == "AuctionDurationByGuid") {
                        // AuctionDurationByGuid(guid) looks up the auction through
                        // Game.economyManager.auctionManager and stores its Days as a float.
                        if (parts.Length != 2)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var guid = parts [1];
                            var auction = Game.economyManager.auctionManager.GetAuctionByGuid(guid);
                            if (auction == null) {
                                _reportError ("Unknown auction with guid " + guid);
                            }
                            else {
                                var v = VValue.Create<VValueFloat> (value.name);
                                v.value = auction.Days;
                                wariant.ReplaceValue (i, v);
                                continue; 
                            }
                        }
                        _reportError ("AuctionDurationByGuid() failed");
                        return false;
                    }

                    else if (functionName == "OrgByName") {
                        // OrgByName(name) wraps the name in a new OrganizationRef without any
                        // lookup.
                        if (parts.Length != 2)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var orgName = parts [1];
                            var v = VValue.Create<VValueOrganizationRef> (value.name);
                            v.value = new OrganizationRef(orgName);
                            wariant.ReplaceValue (i, v);
                            continue;
                        }
                        _reportError ("OrgByName() failed");
                        return false;
                    }

                    else if (functionName == "HeadOrg") {
                        // HeadOrg(orgField) resolves an OrganizationRef field, follows its Org to
                        // the Head organization, and stores that head's ref. Each missing link
                        // (field, Org, Head) reports its own error before the generic failure.
                        if (parts.Length != 2)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var orgArgPath = parts [1];
                            var orgRefArg = funcContext.Value<VValueOrganizationRef>(orgArgPath, false);
                            if (orgRefArg == null) {
                                _reportError ("Unknown OrganizationRef argument: " + orgArgPath);
                            }
                            else {
                                var orgArg = orgRefArg.value.Org;
                                if (orgArg == null) {
                                    _reportError ("Invalid OrganizationRef argument: " + orgArgPath);
                                } else {
                                    var headOrg = orgArg.Head;
                                    if (headOrg == null) {
                                        _reportError ("No Head organization for OrganizationRef argument " + orgArgPath);
                                    } else {
                                        var v = VValue.Create<VValueOrganizationRef> (value.name);
                                        v.value = headOrg.GetRef();
                                        wariant.ReplaceValue (i, v);
                                        continue;
                                    }
                                }
                            }
                        }
                        _reportError ("OrgByName() failed");
                        return false;
                    }
                    else if (functionName == "MajorPerson") {
                        // MajorPerson(town) stores a PersonRef to the person of the named town's
                        // TownHall building.
                        if (parts.Length != 2)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var townName = parts [1];
                            var townId = WorldMap.TownIdByName (townName);
                            if (townId == -1) {
                                _reportError ("Unknown town: " + townName);
                            }
                            else {
                                var town = Game.wmNodeManager.GetTown (townId);
                                var townHall = town.BuildingData(ETownBuilding.TownHall);
                                var v = VValue.Create<VValuePersonRef> (value.name);
                                v.value = new PersonRef (townHall.person);
                                wariant.ReplaceValue (i, v);
                                continue;
                            }
                        }
                        _reportError ("MajorPerson() failed");
                        return false;
                    }
                    else if (functionName == "CreatePerson") {
                        // CreatePerson(kind, level, dialog[, town]) creates a person through
                        // Game.personPool according to kind and attaches a dialog from Resources
                        // plus this list as dialog arguments. It then stores a PersonRef holding
                        // the person's UID and name. Any kind not listed below is passed to
                        // GeneratePersonBySet as a set name.
                        if (parts.Length < 4)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var description = parts [1]; // Passenger, Refugee, Wanted, Mercenary, Target, BanditPassenger, QuestGiver
                            // The level must parse as an int. The dialog argument is appended to
                            // dialogPrefix, so "Guide" loads
                            // "Database/System/DialogSystem/Characters/Guide" as a TextAsset.
                            var avgLevel = int.Parse(parts [2]);
                            var dialogPath = dialogPrefix + parts [3];
                            var dialogRes = new TextAssetRef() {
                                path = dialogPath,
                                obj = string.IsNullOrEmpty(dialogPath) ? null : Resources.Load(dialogPath, typeof(TextAsset)) as TextAsset
                            };
                            Person person;
                            // QuestGiver ignores the level argument and passes 1. The Wanted and
                            // set-based calls get no dialog from the pool, but every kind has
                            // dialog and dialogWArgs assigned below.
                            if (description == "Passenger")
                                person = Game.personPool.CreatePassenger (dialogRes, funcContext, avgLevel);
                            else if (description == "Refugee")
                                person = Game.personPool.CreateRefugee (dialogRes, funcContext, avgLevel);
                            else if (description == "Mercenary")
                                person = Game.personPool.CreateMercenary (dialogRes, funcContext, avgLevel);
                            else if (description == "Target")
                                person = Game.personPool.CreateTarget (dialogRes, funcContext, avgLevel);
                            else if (description == "Wanted")
                                person = Game.personPool.CreateWanted (avgLevel);
                            else if (description == "BanditPassenger") {
                                // BanditPassenger is generated from the set of that name, gets the
                                // Wanted and Passenger groups added, and is assigned the Bandits
                                // organization.
                                person = Game.personPool.GeneratePersonBySet ("BanditPassenger", avgLevel, 200f);
                                person.group |= Person.EGroup.Wanted | Person.EGroup.Passenger;
                                person.org =  new OrganizationRef("Bandits");
                            }
                            else if (description == "QuestGiver")
                                person = Game.personPool.CreateQuestGiver (dialogRes, funcContext, 1);
                            else {
                                person = Game.personPool.GeneratePersonBySet (description, avgLevel, 200f);    
                            }
                            if (person == null) {
                                _reportError ("CreatePerson(): Could not create person of typeset '" + description + "'");
                                return false;
                            }
                            // These two assignments run for every kind and replace whatever the
                            // pool call stored in these fields.
                            person.dialog = dialogRes;
                            person.dialogWArgs = funcContext;
                            
                            var v = VValue.Create<VValuePersonRef> (value.name);
                            
                            v.value = new PersonRef() {
                                personUID = person.UID,
                                personName = person.name
                            };
                            wariant.ReplaceValue (i, v);
                            // With a fifth argument, the person is force-inserted as a platform
                            // place at cell (-1, -1) in that town's location. It is spawned at
                            // once only when the player is at that town in a non-tutorial station
                            // and the person's org id is -1. Without a fifth argument,
                            // person.RemoveCharacter is called.
                            if (parts.Length > 4) {
                                var strTownName = parts [4];
                                var townPlace = new PersonTownPlace () {
                                    type = PersonTownPlace.EType.TownPlatform,
                                    personUID = person.UID,
                                    cellPosition = new CellPositionContext (-1, -1)
                                };
                                var townLocation = Game.personPool.GetTownLocation (strTownName);
                                townLocation.AddPlace (townPlace, true, true); // Force insert
                                if (Game.player.CurrentTownName == strTownName && Game.IsStation && Station.Instance.CurrentTown.StationType != EStationType.Tutorial) {
                                    if (person.org.id == -1)
                                        Game.personPool.SpawnPersonViewOnPlatform (townPlace);
                                }
                            } else {
                                person.RemoveCharacter ();
                            }
                            continue;
                        }
                        _reportError ("CreatePerson() failed");
                        return false;
                    }

                    else if (functionName == "SetPersonOrg") {
                        // SetPersonOrg(personField, orgField) resolves both field addresses, finds
                        // the person through Game.personPool.PersonByRef, and gives it a new
                        // OrganizationRef built from the org value. The string value itself is not
                        // replaced.
                        if (parts.Length < 2)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var personArgPath = parts [1];
                            var personRefArg = funcContext.Value<VValuePersonRef>(personArgPath, false);
                            if (personRefArg == null) {
                                _reportError ("Unknown PersonRef argument: " + personArgPath);
                            }
                            else {
                                var orgPath = parts [2];
                                var orgRefArg = funcContext.Value<VValueOrganizationRef> (orgPath, false);

                                if (orgRefArg == null) {
                                    _reportError ("Unknown OrganizationRef argument: " + orgPath);
                                }
                                else {
                                    var person = Game.personPool.PersonByRef (personRefArg.value);
                                    if (person != null) {
                                        person.org = new OrganizationRef(orgRefArg.value);
                                        continue;
                                    } else {
                                        _reportError ("Unknown person by ref " + personArgPath);
                                    }
                                }
                            }
                        }
                        _reportError ("SetPersonOrg() failed");
                        return false;
                    }
                    else if (functionName == "CreateNPC") {
                        // CreateNPC(town0, town1, npc[, personField]) uses the NPC area between
                        // the two towns, which must be empty. It turns the value into an NpcRef
                        // and adds an "area" value with the area's name and a "person" value. An
                        // occupied area gives a warning and false.
                        if (parts.Length < 4)
                            _reportError ("Invalid function use: " + text);
                        else {
                            var town0Name = parts [1];
                            var town1Name = parts [2];
                            var npcPath = parts [3];
                            var npcArea = Game.wmNpcManager.GetAreaBetweenTowns (town0Name, town1Name);
                            if (npcArea == null) {
                                _reportError ("No area found: " + town0Name + " - " + town1Name);
                            } else {
                                if (npcArea.IsEmpty) {
                                    // ReplaceValue<VValueNpcRef> and AddValue<T> return the new
                                    // value, so each value is filled in the same statement that
                                    // creates it.
                                    wariant.ReplaceValue<VValueNpcRef>(i, value.name).value = new WMNpcAsset(npcPath);
                                    wariant.AddValue<VValueNpcAreaRef>("area", true).value = new WMNpcAreaAsset() { name = npcArea.name };
                                    // The person comes from personField only when exactly five
                                    // parts are given; any other count stores an empty PersonRef.
                                    if (parts.Length == 5) {
                                        var personPath = parts [4];
                                        var personRef = funcContext.Value<VValuePersonRef>(personPath, false);
                                        if (personRef == null) {
                                            _reportError ("CreateNPC(): Unknown person: " + personPath);
                                            return false;
                                        } else {
                                            wariant.AddValue<VValuePersonRef>("person", true).value = personRef.value;
                                        }
                                    } else {
                                        wariant.AddValue<VValuePersonRef>("person", true).value = new PersonRef();
                                    }
                                    wariant.ApplyValues();
                                    continue;
                                } else {
                                    _reportWarning ("CreateNPC() failed: Area " + town0Name + " - " + town1Name + " is already occupied");
                                    return false;
                                }
                            }
                        }
                        _reportError ("CreateNPC() failed");
                        return false;
                    }
                    else
                    {
                        // Any other text is evaluated as arithmetic only if no character is a
                        // letter. The full text is used, not the split parts, so "2 * (3 + 4)"
                        // gives 14, stored as a float. Text containing a letter, even "1e3", only
                        // gets a warning and stays a string without failing the run.
                        bool valid = true;
                        for (int j = 0, JJcount = text.Length; j != JJcount; j++) {
                            if (char.IsLetter (text, j)) {
                                valid = false;
                                break;
                            }
                        }
                        if (valid) {
                            try {
                                var calc = new ExpressionCalculator (text);
                                var lexem = calc.Calculate ();
                                // A result that is not a value leaves the string unchanged and
                                // reports nothing.
                                if (lexem.IsValue) {
                                    var v = VValue.Create<VValueFloat> (value.name);
                                    v.value = lexem.value;
                                    wariant.ReplaceValue (i, v);
                                }
                            } catch (Exception e) {
                                _reportError ("Expression error: " + e);
                                return false;
                            }
                        } else {
                            _reportWarning ("String '" + text + "' was not interpreted");
                        }
                    }
                }
                catch (Exception e) {
                    // Catches exceptions from every branch, such as float.Parse on "abc". Only
                    // e.Message is reported here, whereas the expression branch reports the whole
                    // exception.
                    _reportError ("Expression '" + text + "' error: " + e.Message);
                    return false;
                }
            }
            // ApplyValues runs once per group, after all of its values are evaluated.
            wariant.ApplyValues ();
        }
        // True means every string value of every group was processed, including those that
        // produced only a warning.
        return true;
    }
}
