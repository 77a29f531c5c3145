/*
 * Keeps edge-of-screen pointers for enemy characters. The Instance getter creates the manager on
 * first use. RegisterMarker spawns a marker from a prefab for each enemy passed in, and Update,
 * every frame, hides markers whose character is on screen or gone and pins the rest to the screen
 * border, turned toward their target. Unregistermarker and OnDestroy destroy marker objects, and
 * OnDestroy also clears the singleton so a later Instance call builds a new one.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public class OffscreenMarkerManager : MonoBehaviour
{
    private const string PrefabPath = "Database/System/DialogSystem/NUOffscreenMarker";
    
    private GameObject _prefab;
    private static OffscreenMarkerManager _instance;
    /// <summary>
    /// Replaced from the current screen size before each use.
    /// </summary>
    private Vector2 _screenCenter = new Vector2(640, 360);
    private Rect _testRect;
    public float border = 32;

    public static OffscreenMarkerManager Instance
    {
        get 
        {
            // Unity's overloaded equality also treats a destroyed manager as null, so access after
            // destruction creates a fresh one.
            if (_instance == null)
            {
                GameObject go = new GameObject("OffscreenMarkerManager");
                _instance = go.AddComponent<OffscreenMarkerManager>();
            }
            return _instance;
        }
    }
    
    /// <summary>
    /// Holds one entry per registration and is created in Awake, so registration relies on Awake
    /// having run.
    /// </summary>
    private List<MarkerPair> _markerHolderList;

    class MarkerPair
    {
        public Character model;
        public NUOffscreenMarker marker;
        public Vector3 lastPosition;
    }
    
    void Awake()
    {
        _markerHolderList = new List<MarkerPair>();
        _testRect = new Rect(0f, 0f, Screen.width, Screen.height);
        
        _prefab = Preloader.LoadPrefab(PrefabPath, string.Empty, true);
    }

    [UsedImplicitly]
    void Update()
    {
        for (int i = 0; i < _markerHolderList.Count; i++)
        {
            MarkerPair holder = _markerHolderList[i];
            if (holder != null && holder.marker != null)
            {
                if (holder.model != null)
                {
                    holder.lastPosition = holder.model.Position;
                    Vector3 screenPos = Camera.main.WorldToScreenPoint(holder.model.Position);
                    Vector2 point = new Vector2(screenPos.x, screenPos.y);

                    // Rebuilt each frame so that resolution changes are picked up.
                    _testRect = new Rect(0f, 0f, Screen.width, Screen.height);

                    if (_testRect.Contains(point))
                    {
                        holder.marker.gameObject.SetActive(false);
                    }
                    else
                    {
                        // Clamps the point inside a band border pixels wide. For example, on a
                        // 1280 by 720 screen with border 32, a target at (1500, 300) maps to
                        // (1248, 300).
                        Vector2 screenCenterPos = new Vector2(Mathf.Clamp(point.x, border, Screen.width - border),
                            Mathf.Clamp(point.y, border, Screen.height - border));

                        holder.marker.gameObject.SetActive(true);

                        _screenCenter = new Vector2(Screen.width / 2f, Screen.height / 2f);
                        Vector2 limitedDirection = screenCenterPos - _screenCenter;
                        // Points from the target's screen point toward the centre; for the example
                        // above it is about (-0.998, 0.070).
                        Vector2 normDir = (_screenCenter - point).normalized;

                        holder.marker.SetRotation(normDir);
                        // Equals the clamped point, written relative to the screen centre.
                        holder.marker.transform.position = _screenCenter + limitedDirection;
                    }
                }
                else
                {
                    holder.marker.gameObject.SetActive(false);
                }
            }
        }
    }

    public void RegisterMarker(Character character)
    {
        // Non-enemies get no marker, and registering the same character twice makes two markers.
        if (character.IsEnemy)
        {
            GameObject rtGO = GameObject.Instantiate(_prefab);
            rtGO.transform.SetParent(UIManager.instance.NUToolTipRoot, true);
            rtGO.transform.localScale = Vector3.one;
            
            var marker = rtGO.GetComponent<NUOffscreenMarker>();
            MarkerPair pair = new MarkerPair()
            {
                model = character,
                marker = marker,
            };
            pair.marker.Init(character);
            _markerHolderList.Add(pair);
        }
    }

    public void Unregistermarker(Character character)
    {
        // Walks backward and stops at the first match, so one call removes one marker even if the
        // character was registered twice.
        for (int i = _markerHolderList.Count - 1; i >= 0; i--)
        {
            MarkerPair holder = _markerHolderList[i];
            if (holder != null && holder.marker != null && holder.model == character)
            {
                Destroy(holder.marker.gameObject);
                _markerHolderList.RemoveAt(i);
                break;
            }
        }
    }

    [UsedImplicitly]
    void OnDestroy()
    {
        for (int i = 0; i < _markerHolderList.Count; i++)
        {
            if (_markerHolderList[i] != null)
            {
                Destroy(_markerHolderList[i].marker.gameObject);
            }
        }
        _markerHolderList.Clear();
        // Clearing the static reference lets Instance build a new manager later.
        _instance = null;
        Destroy(gameObject);
    }
}
