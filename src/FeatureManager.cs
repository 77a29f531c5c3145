/*
 * Owns every runtime Feature, keyed by FeatureRef, along with the observers that want to hear
 * about changes. The set of features always comes from a prefab: Load overlays saved values onto
 * it, and GetSaveData turns the map back into InitialFeature entries. Reads and writes resolve
 * keys through _featureByKey, which falls back to a substring match on the joined key string. A
 * toggle flips the value, runs the feature's actions and notifies observers. CheckConditions, run
 * from OnHourUpdate and OnEnterTown, toggles each usable feature whose conditions pass, and
 * repeats while toggles that have actions keep happening.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public class FeatureManager : ITimeHourUpdateable
{
    [System.Serializable]
    public class Data
    {
        public List<InitialFeature> ifeatures = null;

        public Data()
        {
            ifeatures = new List<InitialFeature>();
        }

        public Data(Data other)
        {
            ifeatures = new List<InitialFeature>(other.ifeatures);
        }

        /// <summary>
        /// Converts each map entry back to its serializable form. InitialFeature splits the key
        /// string into typed keys again.
        /// </summary>
        public Data(Dictionary<FeatureRef, Feature> map)
        {
            ifeatures = new List<InitialFeature>();

            foreach (KeyValuePair<FeatureRef, Feature> kv in map)
            {
                InitialFeature initial = new InitialFeature(kv.Key, kv.Value);
                ifeatures.Add(initial);
            }
        }
    }

    private const string featuresPrefab = "Database/System/FeatureSystem/GameFeatures";

    public readonly WhatKey plannedEventsEnabledKey = new CustomWhatKey("PlannedHistoryEvents");
    public readonly WhatKey randomEventsEnabledKey = new CustomWhatKey("RandomHistoryEvents");

    /// <summary>
    /// Replaced wholesale by Load, so a Feature reference held across a load points into the old
    /// map.
    /// </summary>
    private Dictionary<FeatureRef, Feature> _featureMap = new Dictionary<FeatureRef, Feature>();
    /// <summary>
    /// Observers are grouped by the exact key they registered with, which may differ from the map
    /// key that key resolves to.
    /// </summary>
    private readonly Dictionary<FeatureRef, HashSet<IFeatureToggleObserver>> _observersMap =
        new Dictionary<FeatureRef, HashSet<IFeatureToggleObserver>>();

    /// <summary>
    /// Registers for hourly callbacks only if the time line exists at construction. Destroy undoes
    /// the registration.
    /// </summary>
    public FeatureManager()
    {
        if (Game.timeLine != null)
        {
            Game.timeLine.RegisterOneHourListener(this);
        }
    }

    public void Destroy()
    {
        if (Game.timeLine != null)
        {
            Game.timeLine.UnregisterOneHourListener(this);
        }
    }

    #region Prefab load
    public static Dictionary<FeatureRef, Feature> PrefabFeatures()
    {
        // Each failure below is logged and returns null to the caller.
        GameObject prefab = Preloader.LoadGameObject(featuresPrefab, false);
        if (prefab == null)
        {
            Debug.LogError("Can't load game features prefab: " + featuresPrefab);
            return null;
        }

        GameObject go = Object.Instantiate(prefab);
        if (go == null)
        {
            Debug.LogError("Can't instantiate prefab: " + featuresPrefab);
            return null;
        }

        FeatureKeyListHolder holder = go.GetComponent<FeatureKeyListHolder>();
        if (holder == null)
        {
            Debug.LogError("Invalid game features prefab: " + featuresPrefab);
            return null;
        }

        Object.DestroyImmediate(go);

        // Manual deep copy 
        Dictionary<FeatureRef, Feature> map = new Dictionary<FeatureRef, Feature>();
        foreach (InitialFeature f in holder.features)
        {
            FeatureRef key = new FeatureRef(f.whats);
            // When two entries produce the same joined key string, the first one wins and later
            // ones are logged and skipped.
            if (map.ContainsKey(key))
            {
                Debug.LogError("FeatureManager: Duplicated feature key " + key);
                continue;
            }
            Feature featureCopy = new Feature(f);
            map.Add(key, featureCopy);
        }

        return map;
    }
    #endregion

    #region Init, Load or Store data for save

    public static Data GetInitData()
    {
        Dictionary<FeatureRef, Feature> prefabFeatures = FeatureManager.PrefabFeatures();
        
        Data ret = new Data(prefabFeatures);
        return ret;
    }

    public void Load(Data data)
    {
        // The prefab decides which features exist, so a save can only change features still
        // defined there.
        _featureMap = FeatureManager.PrefabFeatures();

        if (data != null)
        {
            // Add new features to the system

            foreach (FeatureRef featureRef in _featureMap.Keys)
            {
                bool found = false;
                foreach (InitialFeature iData in data.ifeatures)
                {
                    FeatureRef dataRef = new FeatureRef(iData.whats);
                    if (dataRef.Equals(featureRef))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    Debug.Log("<color=blue>GameFeature " + featureRef + " is new!</color>");
                }
            }

            foreach (InitialFeature iData in data.ifeatures)
            {
                FeatureRef dataRef = new FeatureRef(iData.whats);
                // Saved features that are no longer in the prefab are dropped.
                if (!_featureMap.ContainsKey(dataRef))
                {
                    Debug.Log("<color=blue>GameFeature " + iData.name + " is no more, removed</color>");
                    continue;
                }

                Feature feature = _featureMap[dataRef];
                // An entry whose value matches the prefab also keeps the prefab's conditions, even
                // when the saved conditions differ.
                if (feature.value == iData.value)
                {
                    // No difference
                    continue;
                }

                // The saved QuestCheckList object itself becomes the feature's list.
                feature.value = iData.value;
                // Copy conditions from save file as they can be changed
                feature.toggleConditions = iData.toggleConditions;

                if (_observersMap.ContainsKey(dataRef))
                {
                    foreach (IFeatureToggleObserver observer in _observersMap[dataRef])
                    {
                        // Uses OnFeatureInit, not a toggle, so the value is restored without
                        // running toggle actions. Only observers registered under this exact key
                        // are told.
                        observer.OnFeatureInit(dataRef, feature.value);
                    }
                }
            }
        }
    }

    public Data GetSaveData()
    {
        Data ret = new Data(_featureMap);
        return ret;
    }
    #endregion

    #region Feature management

    /// <summary>
    /// The HashSet keeps one entry per observer, so registering twice adds nothing and one
    /// unregister removes it.
    /// </summary>
    public void RegisterFeatureObserver(FeatureRef key, [NotNull] IFeatureToggleObserver observer)
    {
        if (!_observersMap.ContainsKey(key))
        {
            _observersMap.Add(key, new HashSet<IFeatureToggleObserver>());
        }
        _observersMap[key].Add(observer);
    }

    public void UnregisterFeatureObserver(FeatureRef key, [NotNull] IFeatureToggleObserver observer)
    {
        // Unregistering under a key that never had observers logs an error. An unknown observer
        // under a known key is ignored silently.
        if (!_observersMap.ContainsKey(key))
        {
            Debug.LogError("No observers registered for key " + key);
            return;
        }
        _observersMap[key].Remove(observer);
    }

    /// <summary>
    /// Wraps one key in a list so the FeatureRef string equals what a single-key prefab feature
    /// produces.
    /// </summary>
    public static FeatureRef Key(WhatKey what)
    {
        List<WhatKey> ret = new List<WhatKey>();
        ret.Add(what);
        return new FeatureRef(ret);
    }

    /// <summary>
    /// Looks for an exact match first. Otherwise it takes the first map key, in dictionary
    /// enumeration order, whose joined string contains the requested string. For example, a request
    /// for C=B finds a feature keyed C=A,C=B, so a multi-key feature answers for each of its parts.
    /// </summary>
    private Feature _featureByKey([NotNull] FeatureRef key)
    {
        if (_featureMap.ContainsKey(key))
        {
            return _featureMap[key];
        }

        foreach (FeatureRef fkey in _featureMap.Keys)
        {
            if (fkey.whatSKey.Contains(key.whatSKey))
            {
                return _featureMap[fkey];
            }
        }

        return null;
    }

    /// <summary>
    /// Three outcomes: the default when the feature is unknown or inactive, usageFailedValue when
    /// its usage check fails, and the stored value otherwise.
    /// </summary>
    public bool FeatureValue([NotNull] FeatureRef key, bool defaultValue = true)
    {
        Feature feature = _featureByKey(key);
        if (feature == null || !feature.active)
        {
            return defaultValue;
        }

        if (!feature.gameUsage.CanBeUsed)
        {
            return feature.usageFailedValue;
        }

        return feature.value;
    }

    public bool FeatureValue([NotNull] WhatKey what, bool defaultValue = true)
    {
        return FeatureValue(Key(what), defaultValue);
    }

    /// <summary>
    /// Does nothing when the value already matches. With externalToggleCheck set and non-empty
    /// conditions, the change also requires those conditions to pass.
    /// </summary>
    public void SetFeatureValue([NotNull] FeatureRef key, bool value)
    {
        Feature feature = _featureByKey(key);
        if (feature == null || !feature.active)
        {
            return;
        }

        if (!feature.gameUsage.CanBeUsed)
        {
            return;
        }


        if (feature.value != value)
        {
            if (!feature.externalToggleCheck || feature.toggleConditions.IsEmpty || feature.toggleConditions.IsOk)
            {
                _toggleFeature(key, feature);
            }
        }
    }

    public void SetFeatureValue([NotNull] WhatKey what, bool value)
    {
        SetFeatureValue(Key(what), value);
    }

    /// <summary>
    /// Unlike SetFeatureValue, this flips the value without consulting the toggle conditions.
    /// </summary>
    public void ToggleFeatureValue([NotNull] WhatKey what)
    {
        FeatureRef key = Key(what);
        Feature feature = _featureByKey(key);
        if (feature == null || !feature.active || !feature.gameUsage.CanBeUsed)
        {
            return;
        }

        _toggleFeature(key, feature);
    }

    /// <summary>
    /// The value flips first, so the actions and observers see the new value. Non-recurrent
    /// features have their condition list cleared here.
    /// </summary>
    private void _toggleFeature([NotNull] FeatureRef key, [NotNull] Feature feature)
    {
        feature.value = !feature.value;
        if (!feature.recurrent)
        {
            feature.toggleConditions.checkList.Clear();
        }
        Debug.Log("Feature '" + key + "' => " + feature.value);

        QuestActionList.PerformActionList(feature.toggleActions, null, false);

        // ToList takes a snapshot of the key/set pairs, so actions or observers may add new keys
        // to _observersMap during the loop. Every key that resolves to this same Feature is
        // notified, including partial keys matched by substring.
        foreach (KeyValuePair<FeatureRef, HashSet<IFeatureToggleObserver>> okv in _observersMap.ToList())
        {
            if (_featureByKey(okv.Key) == feature)
            {
                foreach (IFeatureToggleObserver observer in okv.Value)
                {
                    observer.OnFeatureToggled(okv.Key, feature.value);
                }
            }
        }
    }

    /// <summary>
    /// Returns true only if some toggled feature has toggle actions; both callers then rebuild the
    /// event panel. A pass that toggles only features without actions ends the loop. Only toggles
    /// with actions count toward the 1000 cap, and brokenFeatureRef names the last such feature
    /// seen.
    /// </summary>
    public bool CheckConditions()
    {
        bool anyHasActions = false;
        // Inspect if any feature was toggled and has an action
        // As we cannot iterate and change the collection at the same time
        // repeat the loop until no feature gets toggled
        // Also break on too many iterations because of an endless loop

        int iterations = 0;
        FeatureRef brokenFeatureRef = null;
        bool anythingChangedAndRetry;
        do
        {
            anythingChangedAndRetry = false;
            foreach (KeyValuePair<FeatureRef, Feature> kv in _featureMap)
            {
                Feature feature = kv.Value;
                // Unusable or inactive features, and those without conditions, are never toggled
                // here.
                if (!feature.gameUsage.CanBeUsed || !feature.active)
                {
                    continue;
                }
                if (feature.toggleConditions.IsEmpty)
                {
                    continue;
                }

                // Each passing check flips the value, so a condition that stays true can flip a
                // recurrent feature back on a later pass.
                if (feature.toggleConditions.IsOk)
                {
                    _toggleFeature(kv.Key, feature);
                    if (feature.toggleActions.Count > 0)
                    {
                        anyHasActions = true;
                        anythingChangedAndRetry = true;
                        ++iterations;
                        brokenFeatureRef = kv.Key;
                    }
                }
            }

            if (iterations > 1000)
            {
                Debug.LogError("Feature '" + brokenFeatureRef.whatSKey + "' is toggling endlessly - check the conditions!");
                break;
            }
        } while (anythingChangedAndRetry);

        return anyHasActions;
    }
    #endregion

    #region Event handling
    public void OnEnterTown()
    {
        // need immediate update for the UI
        if (CheckConditions())
        {
            UIManager.instance.UpdateEventPanel(forceRebuild: true);
        }
    }
    
    public void OnHourUpdate(int hours)
    {
        // Runs the same check once per game hour. The hours argument is not used.
        if (CheckConditions())
        {
            UIManager.instance.UpdateEventPanel(forceRebuild: true);
        }
    }
    #endregion
}
