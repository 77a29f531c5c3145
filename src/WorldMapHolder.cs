/*
 * Serializable component holding a WorldMapContext through BaseHolder, adding no members.
 */
using System;
using UnityEngine;

[Serializable]
public class WorldMapHolder : BaseHolder<WorldMapContext>
{
}
