/*
 * Serializable holder pairing a GameObject reference with a goURI string marked NonLocalizable.
 */
using System;
using UnityEngine;

[Serializable]
public class GameObjectKeeper
{
	public GameObject go;

	[NonLocalizable]
	public string goURI;
}
