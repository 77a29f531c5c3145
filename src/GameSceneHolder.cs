using UnityEngine;

/// <summary>
/// Root component of a game scene prefab, referenced through ScenePrefabRef.
/// </summary>
public class GameSceneHolder : MonoBehaviour
{
}
