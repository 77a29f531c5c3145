/*
 * Unity component that stores an integer item UID on its GameObject.
 */
using UnityEngine;

public class UniqueID: MonoBehaviour {
	public int itemUID;
}
