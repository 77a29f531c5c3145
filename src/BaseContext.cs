using System;
using UnityEngine;

/// <summary>
/// Designer-set data of a model: the view uris or view prefabs it is shown with and the uri of the
/// holder prefab it came from. Out-of-range view indexes give null.
/// </summary>
[Serializable]
public class BaseContext
{
    public string[] viewUri;
    public GameObject[] viewPrefab;
    // Empty, not null, when the context was not loaded from a holder (a loaded one holds a string
    // as Unity's serializer gives it); callers read it unguarded.
    public string holderUri = "";

    public string GetViewURI(int index = 0)
    {
        return viewUri != null && index >= 0 && index < viewUri.Length ? viewUri[index] : null;
    }

    public int GetViewURIsCount()
    {
        return viewUri != null ? viewUri.Length : 0;
    }

    public GameObject GetViewPrefab(int index = 0)
    {
        return viewPrefab != null && index >= 0 && index < viewPrefab.Length ? viewPrefab[index] : null;
    }

    public int GetViewPrefabsCount()
    {
        return viewPrefab != null ? viewPrefab.Length : 0;
    }

    /// <summary>
    /// Builds the model (and, outside unit tests, its view and controller) from this context.
    /// Contexts placed in levels override it; the base has nothing to build.
    /// </summary>
    public virtual void InstantiateMVC(bool unitTest = false)
    {
    }
}
