/*
 * Abstract base for the typed keys. It carries the kind tag that InitialWhat switches on, and a
 * factory that parses a key string back into the matching subclass, reversing each subclass's
 * Key().
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public abstract class WhatKey : GFKey
{
    public enum EWhatKey
    {
        Custom,
        Building,
        Quest,
        QuestTemplate,
        Town,
        Area,
        Accident,

        PersonGroup
    }

    /// <summary>
    /// Every subclass constructor overwrites this with its own kind.
    /// </summary>
    [HideInInspector] public EWhatKey type = EWhatKey.Custom;

    /// <summary>
    /// Prefixes are tested in turn; none is a prefix of another, so the order does not change the
    /// result. Enum-backed kinds use Enum.Parse, which throws on an unknown name. A string with no
    /// known prefix returns null.
    /// </summary>
    public static WhatKey Create([NotNull] string skey)
    {
        //BUILDING
        if (skey.StartsWith("BLD="))
        {
            string v = skey.Substring("BLD=".Length);
            ETownBuilding buildingType = (ETownBuilding) Enum.Parse(typeof (ETownBuilding), v);
            return new BuildingWhatKey(buildingType);
        }

        if (skey.StartsWith("PG="))
        {
            string v = skey.Substring("PG=".Length);
            Person.EGroup personGroup = (Person.EGroup) Enum.Parse(typeof (Person.EGroup), v);
            return new PersonGroupWhatKey(personGroup);
        }

        if (skey.StartsWith("Q="))
        {
            string v = skey.Substring("Q=".Length);
            // For example, Q=abc becomes a QuestWhatKey whose QuestRef has questId abc.
            return new QuestWhatKey(new QuestRef() {questId = v});
        }

        if (skey.StartsWith("QT="))
        {
            string v = skey.Substring("QT=".Length);
            return new QuestTemplateWhatKey(new QuestTemplateRef() {id = v});
        }

        if (skey.StartsWith("C="))
        {
            string v = skey.Substring("C=".Length);
            return new CustomWhatKey(v);
        }

        if (skey.StartsWith("T="))
        {
            string v = skey.Substring("T=".Length);
            return new TownWhatKey(v);
        }

        if (skey.StartsWith("A="))
        {
            string v = skey.Substring("A=".Length);

            return new AreaWhatKey(v);
        }

        if (skey.StartsWith("ACC="))
        {
            string v = skey.Substring("ACC=".Length);
            EAccidentType accident = (EAccidentType) Enum.Parse(typeof (EAccidentType), v);
            return new AccidentWhatKey(accident);
        }

        return null;
    }
}
