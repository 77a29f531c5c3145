/*
 * Identifies a feature by one string: the Key() of each WhatKey joined with commas. Equality and
 * hashing use only that string, so refs built from lists, single keys or copies of the same keys
 * compare equal and work as dictionary keys. whats() splits the string back and parses each part
 * with WhatKey.Create. FeatureValue asks the game's feature manager for the current value.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class FeatureRef
{
    public string whatSKey = null;

    public FeatureRef()
    {
        whatSKey = string.Empty;
    }

    public FeatureRef(FeatureRef other)
    {
        whatSKey = other.whatSKey;
    }

    public FeatureRef(List<WhatKey> whats)
    {
        whatSKey = string.Empty;

        if (whats != null)
        {
            foreach (WhatKey k in whats)
            {
                // The first key is taken as is and later ones follow a comma, so keys C=A and C=B
                // give C=A,C=B.
                whatSKey = string.IsNullOrEmpty(whatSKey) ? k.Key() : whatSKey + "," + k.Key();
            }
        }
    }

    public FeatureRef(WhatKey what)
    {
        whatSKey = what != null ? what.Key() : string.Empty;
    }

    public FeatureRef(List<InitialWhat> whats)
    {
        whatSKey = string.Empty;

        if (whats != null)
        {
            foreach (InitialWhat w in whats)
            {
                whatSKey = string.IsNullOrEmpty(whatSKey) ? w.what().Key() : whatSKey + "," + w.what().Key();
            }
        }
    }

    public List<WhatKey> whats()
    {
        List<WhatKey> ret = new List<WhatKey>();

        // Each comma-separated part becomes its own key, reversing the list constructors.
        string[] keys = whatSKey.Split(',');
        foreach (string k in keys)
        {
            ret.Add(WhatKey.Create(k));
        }

        return ret;
    }

    public override string ToString()
    {
        return whatSKey;
    }

    public bool FeatureValue()
    {
        // Outside play mode, or before the manager exists, every feature reads as enabled.
        if (Application.isPlaying && Game.featureManager != null)
        {
            return Game.featureManager.FeatureValue(this, true);
        }

        return true;
    }

    public override bool Equals(object obj)
    {
        FeatureRef other = obj as FeatureRef;
        if (other == null)
        {
            return false;
        }

        return other.whatSKey == this.whatSKey;
    }

    public bool Equals(FeatureRef r)
    {
        if (r == null)
        {
            return false;
        }

        return r.whatSKey == this.whatSKey;
    }

    public override int GetHashCode()
    {
        if (whatSKey == null)
        {
            return 0;
        }

        return whatSKey.GetHashCode();
    }
}
