/*
 * Serializable, editor-facing description of a feature: its keys as InitialWhat entries plus the
 * same settings a runtime Feature carries. FeatureManager turns these into Feature objects when it
 * reads the prefab, and builds them back from Feature objects when saving. UpdateName produces the
 * inspector label.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class InitialFeature
{
    /// <summary>
    /// For editor purposes only
    /// </summary>
    [HideInInspector] public string name = null;

    public bool active = true;
    public bool value = false;
    public GameUsage gameUsage = null;
    public bool usageFailedValue = false;
    public List<InitialWhat> whats = null;
    public QuestCheckList toggleConditions = null;
    public bool externalToggleCheck = false;
    public bool recurrent = false;
    public List<QuestAction> toggleActions = null;

    public InitialFeature()
    {
        gameUsage = new GameUsage();
        // New entries default to reporting true when their usage check fails, overriding the field
        // initializer.
        usageFailedValue = true;
        whats = new List<InitialWhat>();
        toggleConditions = new QuestCheckList();
        toggleActions = new List<QuestAction>();
    }

    public InitialFeature(InitialFeature other)
    {
        value = other.value;
        name = other.name;
        gameUsage = new GameUsage(other.gameUsage);
        usageFailedValue = other.usageFailedValue;

        whats = new List<InitialWhat>();
        foreach (InitialWhat iw in other.whats)
        {
            whats.Add(new InitialWhat(iw.what()));
        }
        toggleConditions = new QuestCheckList(other.toggleConditions);
        externalToggleCheck = other.externalToggleCheck;
        recurrent = other.recurrent;
        toggleActions = new List<QuestAction>(other.toggleActions);
    }

    /// <summary>
    /// Rebuilds typed keys by parsing the FeatureRef string, so saved keys match what
    /// WhatKey.Create produces.
    /// </summary>
    public InitialFeature(FeatureRef key, Feature feature)
    {
        active = feature.active;
        value = feature.value;
        gameUsage = new GameUsage(feature.gameUsage);
        usageFailedValue = feature.usageFailedValue;

        whats = new List<InitialWhat>();
        foreach (WhatKey k in key.whats())
        {
            whats.Add(new InitialWhat(k));
        }

        toggleConditions = new QuestCheckList(feature.toggleConditions);
        externalToggleCheck = feature.externalToggleCheck;
        recurrent = feature.recurrent;
        toggleActions = new List<QuestAction>(feature.toggleActions);
       
        UpdateName();
    }

    /// <summary>
    /// Keys are joined with commas, then the condition texts follow in parentheses, so two keys and
    /// two checks give something like C=A,C=B (x &amp; y). Each separator comes from the operation
    /// of the check after it, so the first check's operation never appears.
    /// </summary>
    public void UpdateName()
    {
        name = null;
        foreach (InitialWhat i in whats)
        {
            name = name == null ? i.what().Key() : name + "," + i.what().Key();
        }

        if (!toggleConditions.IsEmpty)
        {
            name += " (";
            for (int i = 0, c = toggleConditions.checkList.Count; i != c; ++i)
            {
                QuestCheck qc = toggleConditions.checkList[i];
                if (i > 0)
                {
                    name += qc.operation == QuestCheck.BoolOperation.Or ? " | " : " & ";
                }
                name += qc.InspectorText();
            }
            name += ")";
        }
    }
}
