/*
 * Singleton that calls UpdateLight on every registered street light from its own Update each
 * frame, unless isEnabled is false. Instance creates a host GameObject on first access, and
 * RegisterLight ignores duplicates. OnDestroy clears the list, resets the singleton and destroys
 * the host.
 */
using UnityEngine;
using System.Collections.Generic;
using JetBrains.Annotations;

public class StreetLightManager : MonoBehaviour
{
    private static StreetLightManager _instance;
    private readonly List<StreetLight> _lights;

    public bool isEnabled = true;
    
    public StreetLightManager()
    {
        _lights = new List<StreetLight>();
    }
    
    public static StreetLightManager Instance
    {
        get
        {
            if (_instance == null)
            {
                var registryGo = new GameObject("StreetLightManager");
                _instance = registryGo.AddComponent<StreetLightManager>();
            }

            return _instance;
        }
    }

    public void RegisterLight(StreetLight streetLight)
    {
        if (!_lights.Contains(streetLight))
        {
            _lights.Add(streetLight);
        }
    }
    
    [UsedImplicitly]
    void Update()
    {
        if (isEnabled)
        {
            for (int i = 0; i < _lights.Count; i++)
            {
                var light = _lights[i];
                // Null entries are skipped but stay in the list, because this class never removes
                // lights.
                if (light != null)
                {
                    _lights[i].UpdateLight();
                }
            }
        }
    }

    void OnDestroy()
    {
        _lights.Clear();
        
        _instance = null;
        
        Destroy(gameObject);
    }
}
