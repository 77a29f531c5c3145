/*
 * Lazily loads person-generation settings from a prefab and keeps them in a static cache, and
 * defines a serializable area entry that groups area places under an area name. The Data getter
 * loads the prefab, instantiates it to reach the holder component, caches that component's data
 * and then destroys the instance.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class PersonGenerationData
{
    private const string prefabPath = "Database/System/PersonPool/PersonGeneration";
    public List<PersonSet> sets;

    private static PersonGenerationData _cached;

    public static PersonGenerationData Data
    {
        get
        {
            // Each failure path returns null before _cached is set, so a later access tries the
            // load again.
            if (_cached == null)
            {
                GameObject prefab = Preloader.LoadGameObject(prefabPath, false);
                if (prefab == null)
                {
                    Debug.LogError("Can't load prefab: " + prefabPath);
                    return null;
                }

                GameObject gameObj = GameObject.Instantiate(prefab);
                if (gameObj == null)
                {
                    Debug.LogError("Can't instantiate prefab: " + prefabPath);
                    return null;
                }

                PersonGenerationDataHolder holder = gameObj.GetComponent<PersonGenerationDataHolder>();
                if (holder == null)
                {
                    Debug.LogError("Invalid organizations prefab: " + prefabPath);
                    return null;
                }

                _cached = holder.data;
                // The instance was needed only to read its holder, so it is destroyed right away
                // while _cached keeps the data reference.
                GameObject.DestroyImmediate(gameObj);
            }

            return _cached;
        }
    }
}

[Serializable]
public class PersonGenerationDataHolder : MonoBehaviour
{
    public PersonGenerationData data;
}

[Serializable]
public class PersonAreaLocation
{
    public string areaName;
    public List<PersonAreaPlace> persons;

    public PersonAreaLocation()
    {
        // Starts with an empty list so callers can add places without a null check.
        persons = new List<PersonAreaPlace>();
    }
}
