/*
 * Caches GameObject prefabs loaded from Resources, keyed by lowercased path, through one static
 * instance. LoadGameObject checks the instance's dictionary first and stores each successful load
 * there. When createPreloaderPrefab is set, it also records each loaded object and its path in
 * entries and uriList. On Awake, paths already in uriList are loaded again to warm the cache; if
 * recording is enabled, the list is cleared first, so nothing is reloaded. Unload calls Destroy on
 * the recorded entries and clears all state, including the static instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class Preloader : MonoBehaviour
{
    public List<GameObject> entries;
    public bool tracePreloaded;
    public bool createPreloaderPrefab;
    public string prefabUri;

    public bool traceCacheMisses = true;

    public static Preloader instance;

    [HideInInspector]
    public readonly List<string> uriList = new List<string>();

    private readonly Dictionary<string, GameObject> _itemsDict = new Dictionary<string, GameObject>();

    protected void Awake()
    {
        if (instance != null)
        {
            Debug.LogError("Instantiated more then once");
        }
        instance = this;
        LifetimeManager.SetValue(this, string.Empty);

        if (createPreloaderPrefab)
        {
            uriList.Clear();
        }

        foreach (var uri in uriList)
        {
            LoadGameObject(uri, true);
        }
    }

    private void Clear()
    {
        for (int i = 0; i < entries.Count; i++)
        {
            Destroy(entries[i]);
        }

        entries.Clear();
        _itemsDict.Clear();
        uriList.Clear();

        instance = null;
    }

    protected void OnDestroy()
    {
    }

    public static void Unload()
    {
        instance.Clear();
    }

    public static GameObject LoadGameObject(string uri, bool isPreload = false)
    {
        // Lowercasing makes cache keys case-insensitive, and the same lowered string is passed to
        // Resources.Load.
        uri = uri.ToLower();
        GameObject result;
        if (instance != null)
        {
            if (instance._itemsDict.TryGetValue(uri, out result))
            {
                return result;
            }
        }

        result = Resources.Load(uri, typeof(GameObject)) as GameObject;
        if (result != null && instance != null)
        {
            if (instance.createPreloaderPrefab)
            {
                instance.entries.Add(result);
                instance.uriList.Add(uri);
            }

            instance._itemsDict.Add(uri, result);
        }

        return result;
    }

    public static GameObject LoadPrefab(string path, string parentPath = "", bool showError = true)
    {
        var resource = Resources.Load(path, typeof(GameObject)) as GameObject;
        // When showError is false, a missing resource returns null without logging.
        if (resource == null && showError)
        {
            string error = "Can't load " + path + (string.IsNullOrEmpty(parentPath) ? string.Empty : " in " + parentPath);
            Debug.LogError(error);
            return null;
        }

        return resource;
    }
}
