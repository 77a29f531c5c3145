/*
 * Scene component that keeps a serialized list of world map node contexts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class WorldMapModifiersHolder : MonoBehaviour
{
	public List<WorldMapNodeContext> nodeContextList;
}
