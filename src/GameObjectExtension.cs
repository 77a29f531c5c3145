/*
 * Calls SetActive only for a non-null object whose activeSelf differs from the requested state.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public static class GameObjectExtension {
    public static void SetActiveOnce(this GameObject gameObject, bool state)
    {
        if (gameObject != null && gameObject.activeSelf != state) {
            gameObject.SetActive(state);
        }
    }
}
