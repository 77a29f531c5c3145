/*
 * Serializable keeper of GameObjects typed to TacticalPointsLibraryHolder.
 */
using UnityEngine;
using System;
using ModelPart;
using Object = UnityEngine.Object;

[Serializable]
public class TPLibraryObjectKeeper : GameObjectKeeperTyped<TacticalPointsLibraryHolder>
{
}
