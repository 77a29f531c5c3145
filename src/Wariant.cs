/*
 * Keeps a named set of VValues in two forms. One is values, the list of compact JSON strings that
 * serialization sees, since _realValues is JsonIgnore'd; the other is _realValues, a lazily parsed
 * cache of VValue objects. Readers call _ensureSynched to parse the strings on first use. Every
 * mutator edits the cache and then calls ApplyValues, which rewrites all strings from it, so the
 * cache governs once it exists. ApplyToText fills {name} tags in text from the values.
 * ExpandByBracketedValues adds town, span or person references for {#id} tags, and TryToAbsorb
 * pulls same-named values in from another Wariant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

using Object = System.Object;
using Random = System.Random;

[Serializable]
public class Wariant : ICloneable {
    /// <summary>
    /// Copied by the copy constructor but not compared by Equals.
    /// </summary>
    public bool showName;
    public string name;
    
    /// <summary>
    /// Each entry is the Formatting.None text of one VValue.Serialize(), and its position is the
    /// index used by ByIndex.
    /// </summary>
    public List<string> values;
    
    [JsonIgnore]
    private List<VValue> _realValues;

    public Wariant() {
        name = String.Empty;
        values = new List<string>();
    }

    public Wariant(string _name) {
        name = _name;
        values = new List<string>();
    }

    /// <summary>
    /// Copies the strings rather than the VValue objects and leaves the cache null, so the clone
    /// parses its own independent instances; cache edits on other that were never applied are not
    /// carried over.
    /// </summary>
    public Wariant(Wariant other) {
        name = other.name;
        showName = other.showName;
        values = new List<string>(other.values);
        _realValues = null;
    }
    
    public VValue ByIndex(int idx) {
        _ensureSynched();
        
        // An index past the end yields null instead of throwing.
        if (idx >= _realValues.Count) {
            return null;
        }
        return _realValues[idx];
    }

    public T ByIndex<T>(int idx) where T : VValue {
        _ensureSynched();
        
        if (idx >= _realValues.Count) {
            return null;
        }
        // The as-cast gives null when the stored kind is not T, which ApplyToText uses to test
        // each kind in turn.
        return _realValues[idx] as T;
    }
    
    /// <summary>
    /// Matches only an entry whose runtime class is T and whose name equals fieldName. If the name
    /// exists with another class, AddValue&lt;T&gt; finds the name, logs "already exists" and
    /// returns null. So Value&lt;VValueInt&gt;("x") on a stored VValueBool "x" returns null.
    /// </summary>
    public T Value<T>(string fieldName, bool createIfAbsent = true) where T : VValue, new() {
        // even if sometimes do eat up some extra CPU cycles, but it's better to always check because if sourse data changes we would get invalid values
        T result = null;
        
        for (int idx = 0; idx < Count; idx++) {
            var variant = ByIndex<T>(idx);
            if (variant != null && variant.name == fieldName) {
                result = variant;
                break;
            }
        }

        // With createIfAbsent false, a missing field returns null and nothing is added.
        if (!createIfAbsent && result == null) {
            return null;
        }

        return result ?? AddValue<T>(fieldName);
    }

    [JsonIgnore]
    public int Count { get { return values.Count; } }

    /// <summary>
    /// Regenerates every string from the cache. On a fresh instance it first parses values, so each
    /// string is round-tripped through its VValue and normalized.
    /// </summary>
    public void ApplyValues()
    {
        if (_realValues == null)
        {
            _ensureSynched();
        }
        
        values.Clear();
        for (int i = 0; i < _realValues.Count; i++) {
            values.Add(_realValues[i].Serialize().ToString(Formatting.None));
        }
    }

    /// <summary>
    /// Once a cache exists, a count mismatch means values was edited directly, and the cache wins:
    /// with 3 cached entries and a fourth string appended, ApplyValues rewrites values back to 3.
    /// Same-count edits to values go unnoticed.
    /// </summary>
    private void _ensureSynched() {
        if (_realValues != null) {
            if (values.Count != _realValues.Count) {
                ApplyValues();
            }
            return;
        }
        
        _realValues = new List<VValue>(values.Count);
        
        foreach(var val in values) {
            // A malformed string throws here, and an unknown type tag throws from VValue.Create.
            var o = JObject.Parse(val);
            _realValues.Add(VValue.Create(o));
        }
    }
    
    /// <summary>
    /// Returns the first entry with that name; AddValue refuses duplicates, but FormValues and
    /// ReplaceValue do not check.
    /// </summary>
    public VValue ByName(string _name) {
        _ensureSynched();
        foreach (var val in _realValues) {
            if (val.name == _name) {
                return val;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first entry of that kind, even if several exist.
    /// </summary>
    public VValue ByType(VValue.EType _type) {
        _ensureSynched();
        foreach (var val in _realValues) {
            if (val.type == _type) {
                return val;
            }
        }
        return null;
    }

    /// <summary>
    /// Discards all current entries and builds empty ones from parallel arrays: types {Int, Bool}
    /// with names {"a","b"} give two fresh values, and names must be at least as long as types.
    /// </summary>
    public void FormValues(VValue.EType[] types, string[] names) {
        if(_realValues == null) _realValues = new List<VValue>();
        
        _realValues.Clear();
        for (int i = 0; i < types.Length; i++) {
            _realValues.Add(VValue.Create(types[i], names[i]));
        }

        ApplyValues();
    }

    /// <summary>
    /// With errorIfExists, a duplicate name is logged and the Wariant is left untouched; without
    /// it, the given instance replaces the same-named slot. The instance is stored by reference
    /// either way.
    /// </summary>
    public void AddValue(VValue addValue, bool errorIfExists = true) {
        _ensureSynched();
        
        int idx = 0;
        for (int count = _realValues.Count; idx != count; idx++) {
            VValue val = _realValues[idx];
            if (val.name == addValue.name) {
                if (errorIfExists) {
                    Debug.LogError("Wariant field already exists: " + addValue.name);
                    return;
                }
                break;
            }
        }

        // When no name matched, the loop ran to the end, so idx equals Count and the value is
        // appended.
        if (idx >= _realValues.Count) {
            _realValues.Add(addValue);
        } else {
            _realValues[idx] = addValue; 
        }
        

        ApplyValues();
    }

    public void RemoveValue(int index) {
        _ensureSynched();
        
        if (index >= 0 && index < _realValues.Count) {
            _realValues.RemoveAt(index);
        }
        
        ApplyValues();
    } 

    public int IndexOf(string _name) {
        _ensureSynched();
        for (int i = 0, count = _realValues.Count; i != count; i++) {
            VValue val = _realValues[i];
            if (val.name == _name) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Builds an empty value of the given kind. When errorIfExists is false and the name exists,
    /// the stored entry is swapped only if its type differs, so same-typed existing data is kept.
    /// </summary>
    public VValue AddValue(VValue.EType type, string _name, bool errorIfExists = true) {
        _ensureSynched();
        
        int idx = 0;
        for (int count = _realValues.Count; idx != count; idx++) {
            VValue val = _realValues[idx];
            if (val.name == _name) {
                if (errorIfExists) {
                    Debug.LogError("Wariant field already exists: " + _name);
                    return null;
                }
                break;
            }
        }

        VValue addValue = VValue.Create(type, _name);
        
        if(idx >= _realValues.Count) {
            _realValues.Add(addValue);
        } else if(_realValues[idx].type != type) {
            _realValues[idx] = addValue;
        }

        ApplyValues();
        return addValue;
    }

    /// <summary>
    /// Same rules as the EType overload, with the kind taken from T's constructor.
    /// </summary>
    public T AddValue<T>(string _name, bool errorIfExists = true) where T : VValue, new() {
        _ensureSynched();
        
        int idx = 0;
        for (int count = _realValues.Count; idx != count; idx++) {
            VValue val = _realValues[idx];
            if (val.name == _name) {
                if (errorIfExists) {
                    Debug.LogError("Wariant field already exists: " + _name);
                    return null;
                }
                break;
            }
        }
        
        T addValue = VValue.Create<T>(_name);
        
        if(idx >= _realValues.Count) {
            _realValues.Add(addValue);
        } else if(_realValues[idx].type != addValue.type) {
            _realValues[idx] = addValue;
        }
        
        ApplyValues();
        return addValue;
    }

    /// <summary>
    /// No name check is made, so the new value can duplicate another entry's name; an index past
    /// the end returns null.
    /// </summary>
    public VValue ReplaceValue(int idx, VValue newValue) {
        _ensureSynched();
        
        if (idx >= _realValues.Count) {
            return null;
        }
        
        _realValues[idx] = newValue;
        
        ApplyValues();
        
        return _realValues[idx];
    }

    public T ReplaceValue<T>(int idx, string _name) where T : VValue, new() {
        _ensureSynched();
        
        if (idx >= _realValues.Count) {
            return null;
        }
        
        T newVariant = VValue.Create<T>(_name);
        _realValues[idx] = newVariant;
        
        ApplyValues();
        return newVariant;
    }

    /// <summary>
    /// Pairs each local entry with the first not-yet-used entry of other that has the same name. An
    /// equal type adopts other's instance. An Int/Float pair converts the number, and any other
    /// type mismatch is ignored. A local WariantFList not paired with the current other entry
    /// passes other into each nested Wariant. The result is always true.
    /// </summary>
    public bool TryToAbsorb(Wariant other) {
        _ensureSynched();
        other._ensureSynched();
        
        // Indices of other's entries already consumed, so each entry is used at most once.
        HashSet<int> skipIndices = new HashSet<int>();
        
        for (int i = 0; i < _realValues.Count; i++) {
            // Reads other's cache directly; it was synched at the start of this method.
            for (int j = 0; j < other._realValues.Count; j++) {
                bool localFloat = _realValues[i].type == VValue.EType.Float;
                bool otherFloat = other._realValues[j].type == VValue.EType.Float;
                bool localInt = _realValues[i].type == VValue.EType.Int;
                bool otherInt = other._realValues[j].type == VValue.EType.Int;

                if (_realValues[i].name == other._realValues[j].name && !skipIndices.Contains(j)) {
                    if (_realValues[i].type == other._realValues[j].type) {
                        // Stores other's instance by reference, so a later field change through
                        // either Wariant shows in both caches.
                        _realValues[i] = other._realValues[j];
                        skipIndices.Add(j);
                    } else if ((localFloat && otherInt) || (localInt && otherFloat)) {
                        // Convert.ToInt32 rounds to the nearest integer with ties to even: 2.5
                        // becomes 2 and 3.5 becomes 4.
                        if (localInt) {
                            ((VValueInt)_realValues[i]).value = Convert.ToInt32(((VValueFloat)other._realValues[j]).value);
                        } else {
                            ((VValueFloat)_realValues[i]).value = ((VValueInt)other._realValues[j]).value;
                        }
                        skipIndices.Add(j);
                    }
                } else if (_realValues[i].type == VValue.EType.WariantFList) {
                    VValueWariantFList wList = _realValues[i] as VValueWariantFList;
                    foreach (var w in wList.value) {
                        w.TryToAbsorb(other);
                    }
                }
            }
        }
        
        ApplyValues();
        
        return true;
    }

    /// <summary>
    /// Each index is tested against every supported kind. A kind not listed below leaves strValue
    /// null, and its {name} tag stays in the text. Tags are matched by the exact stored name inside
    /// braces.
    /// </summary>
    public string ApplyToText(
        string text,
        bool localize = false,
        bool recolor = false,
        string good = null,
        string bad = null
    ) {

        // Null arguments fall back to the UI highlight color and a dark red.
        if (good == null) good = UIHelper.ClrHighlightDarkHex;
        if (bad == null) bad = "#551111";
        
        string result = text;
        // Not reset for each value, so with recolor on, once a negative number appears every later
        // substitution in the same call also uses bad.
        string currentColorString = good;

        for (int idx = 0; idx < Count; idx++) {
            var variant = ByIndex(idx);
            string variantName = variant.name;
            string strValue = null;
            bool couldHaveSpaces = false; // implies the case when replacing a tag with a string that contains a space. if in the text, such a tag is not within quotes - add them.

            VValueString sVal = ByIndex<VValueString>(idx);
            if (sVal != null) {
                couldHaveSpaces = true;
                strValue = sVal.value;
                if(localize) {
                    // A name containing "name" in any case, such as "targetName", is localized as
                    // a person name; any other string uses the Quest category.
                    if (variantName.ToLower().Contains("name")) {
                        strValue = UIHelper.LocalizedPersonName(strValue);
                    } else {
                        strValue = strValue.Localize(ELCategory.Quest);
                    }
                }
            }
            
            VValueBool boolVal = ByIndex<VValueBool>(idx);
            if (boolVal != null) {
                strValue = boolVal.value ? "true" : "false";
            }

            VValueInt intVal = ByIndex<VValueInt>(idx);

            if (intVal != null) {
                int val = intVal.value;

                if (localize) {
                    string vnl = variantName.ToLower();
                    // The checks run in order, so a name like "moneyTime" formats as money.
                    // Attitude gets a plus sign only when positive: 5 gives "+5", while -5 falls
                    // through to the plain "-5".
                    if (vnl.Contains("price") || vnl.Contains("money")) {
                        strValue = UIHelper.MoneyToString(val, true, false, false);
                    } else if (vnl.Contains("attitude") && val > 0) {
                        strValue = "+" + val;
                    } else if (vnl.Contains("time") || vnl.Contains("duration") || vnl.Contains("days")) {
                        strValue = UIHelper.DaysHoursToString(val, 2);
                    } else if (vnl.Contains("percent")) {
                        strValue = UIHelper.IntPercentToString(val, true);
                    }
                }

                // Left null when no keyword matched or localize is off, so the number prints with
                // the default format.
                if (strValue == null) {
                    strValue = val.ToString();
                }
                
                if (val < 0 && recolor) {
                    currentColorString = bad;
                }
            }

            VValueFloat floatVal = ByIndex<VValueFloat>(idx);
            if (floatVal != null) {
                float val = floatVal.value;
                
                if (localize) {
                    string vnl = variantName.ToLower();
                    if (vnl.Contains("price") || vnl.Contains("money")) {
                        strValue = UIHelper.MoneyToString(val, true, false, false);
                    } else if (vnl.Contains("attitude") && val > 0) {
                        strValue = "+" + val;
                    } else if ( vnl.Contains("time") || vnl.Contains("duration") || vnl.Contains("days")) {
                        strValue = UIHelper.DaysHoursToString(val, 2);
                    } else if (variantName.ToLower().Contains("percent")) {
                        strValue = UIHelper.PercentToString(val, true);
                    }
                }

                if (strValue == null) {
                    // One decimal place in the current culture, so 3 prints as "3.0" where the
                    // decimal separator is a dot.
                    strValue = val.ToString("F1");
                }
                
                if (val < 0 && recolor) {
                    currentColorString = bad;
                }
            }

            VValueTownRef townRef = ByIndex<VValueTownRef>(idx);
            if (townRef != null) {
                strValue = townRef.value.TownName;
                if(localize) {
                    strValue = strValue.Localize(ELCategory.Name);
                }
            }

            VValueNpcAreaRef npcAreaRef = ByIndex<VValueNpcAreaRef>(idx);
            if (npcAreaRef != null) {
                // The text comes from the area's span name; when the area is not found the tag
                // stays unreplaced.
                WMNpcArea area = Game.wmNpcManager.GetNpcArea(npcAreaRef.value);
                    
                if (area != null) {
                    SpanRef targetSpan = area.Span; 
                    strValue = targetSpan.Name(localize);
                }
            }

            VValueSpanRef spanRef = ByIndex<VValueSpanRef>(idx);
            if (spanRef != null) {
                strValue = spanRef.value.Name(localize);
            }

            VValueOrganizationRef orgRef = ByIndex<VValueOrganizationRef>(idx);
            if (orgRef != null) {
                strValue = orgRef.value.Name;
                // The null check keeps a nameless organization from reaching Localize.
                if(localize && strValue != null) strValue = strValue.Localize(ELCategory.Name);
            }

            VValuePersonRef prsRef = ByIndex<VValuePersonRef>(idx);
            if (prsRef != null) {
                strValue = prsRef.value.Name;
                if(localize && strValue != null) strValue = UIHelper.LocalizedPersonName(strValue);
            }

            VValueQuestRef qstRef = ByIndex<VValueQuestRef>(idx);
            if (qstRef != null) {
                strValue = qstRef.value.questId;
            }

            VValueGoods goodsRef = ByIndex<VValueGoods>(idx);
            if (goodsRef != null) {
                strValue = goodsRef.value.ToString();
            }

            VValueItemRef itemRef = ByIndex<VValueItemRef>(idx);
            if (itemRef != null) {
                strValue = itemRef.value.itemTypeUID.ToString();
            }

            // The localized path never adds quotes. The plain path quotes a string value
            // containing a space unless the first occurrence of the tag is already wrapped in
            // quotes. With msg = "hi there", `say {msg}` becomes `say "hi there"`, while `say
            // "{msg}"` keeps a single pair of quotes.
            if (strValue != null && variantName != null) {
                if(localize) {
                    result = result.SmartReplace("{" + variantName + "}", 
                        (recolor ? strValue.SetColor(currentColorString) : strValue));
                } else {
                    string toReplace = "{" + variantName + "}";
                    bool addQuotes = false;
                    if (couldHaveSpaces && strValue.Contains(" ")) {
                        int matchIndex = result.IndexOf(toReplace);
                        if (matchIndex >= 0) {
                            int nextCharIndex = matchIndex + toReplace.Length;
                            if (matchIndex == 0 || result[matchIndex - 1] != '"' || result[nextCharIndex] != '"') {
                                addQuotes = true;
                            }
                        }
                    }
                    result = result.SmartReplace(toReplace, addQuotes ? ("\"" + strValue + "\"") : strValue);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Runs once per regex match for side effects on this Wariant. The two groups are the whole
    /// match and "word", so "{#smith}" yields the key "#smith". Lookups run in order: an existing
    /// value, then a town, an NPC area and a person, and the first hit wins.
    /// </summary>
    private string RandomBracketsMatchFound(Match m) {
        if (m.Groups.Count != 2) {
            return String.Empty;
        }

        string match = "#" + m.Groups[1].Value;

        if (ByName(match) != null) {
            return match;
        }

        // it's a town place
        string variant = Game.personPool.RandomTownNameById(match);
        // A result different from the id is taken as a found town.
        if (variant != match) {
            AddValue<VValueTownRef>(match, false).value.townName = variant;
            // AddValue already serialized the empty reference; this writes again so the town name
            // set on the returned instance reaches values.
            ApplyValues();
            return match;
        }
        
        // it's a npc area
        WMNpcArea area = Game.wmNpcManager.GetNpcArea(new WMNpcAreaAsset(match));
        
        if (area != null) {
            AddValue<VValueSpanRef>(match, false).value = new SpanRef(area.Span);
            ApplyValues();
            return match;
        } 
        
        // it's a person
        int personUID = Game.personPool.RandomPersonUIDById(match);
        // Only an existing person gets a reference; otherwise nothing is added and the key is
        // still returned.
        if (Game.personPool.PersonExists(personUID)) {
            AddValue<VValuePersonRef>(match, false).value = new PersonRef(personUID);
            ApplyValues();
            return match;
        }
            
        return match;
    }

    public void ExpandByBracketedValues(string text) {
        try {
            // Matches "{#", a run of word characters starting at a word boundary, then "}".
            Regex regex = new Regex(@"{#\b(?<word>\w+)}");
            // Replace serves only to visit each match; its returned string is discarded, so text
            // is unchanged and the entries added to this Wariant are the only effect.
            regex.Replace(text, new MatchEvaluator(this.RandomBracketsMatchFound));
        } catch (ArgumentException) {
            Debug.LogError("Syntax error in the regular expression");
        }
    }

    /// <summary>
    /// An overload, not an override of object.Equals. It compares the name and the serialized
    /// strings in order, ordinally, so showName and cache edits not yet applied are ignored.
    /// </summary>
    public bool Equals(Wariant other) {
        if (values.Count != other.values.Count) {
            return false;
        }

        if (name != other.name) {
            return false;
        }

        for (int i = 0, count = values.Count; i != count; i++) {
            if (values[i] != other.values[i]) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Uses the copy constructor, so the clone parses its own VValue instances instead of sharing
    /// them.
    /// </summary>
    public object Clone() {
        return new Wariant(this);
    }
}
