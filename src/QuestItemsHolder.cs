/*
 * Unity component that exposes one serialized ChestContext field.
 */
using UnityEngine;

[System.Serializable]
public class QuestItemsHolder : MonoBehaviour {
    public ChestContext playerChest;
}
