/*
 * Holds a list of town references and picks one at random each time Town is read, or null when the
 * list is empty.
 */
using System;
using UnityEngine;

[System.Serializable]
public class TownRefSet
{
    public TownRefFList towns = new TownRefFList();

    public TownRefSet()
    {
    }

    public TownRef Town
    {
        get
        {
            if (towns.Count == 0)
                return null;
            int index = Game.random.Range(0, towns.Count);
            return towns[index];
        }
    }
}
