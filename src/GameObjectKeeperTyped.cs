/*
 * Adds a hidden field recording the MonoBehaviour type argument T for each instance.
 */
using System;
using UnityEngine;

[Serializable]
public class GameObjectKeeperTyped<T> : GameObjectKeeper where T : MonoBehaviour
{
	[HideInInspector] public Type type = typeof(T);
}
