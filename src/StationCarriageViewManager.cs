/*
 * Singleton registry of station carriage views. One UpdateManager call refreshes all of them,
 * GetViewByModel finds the view for a carriage, and SomeCarriageIsDragging reports whether any
 * carriage is being dragged. Instance creates a host GameObject carrying the component on first
 * access. OnDestroy clears the list, drops the static reference so the next access builds a fresh
 * manager, and destroys the host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JetBrains.Annotations;

/// <summary>
/// Manager to update all carriage views on the station in one update
/// </summary>
public class StationCarriageViewManager : MonoBehaviour
{
    private static StationCarriageViewManager _instance;
    private readonly List<StationCarriageView> _stationCarriageViews;
    
    public bool isEnabled = true;
    
    /// <summary>
    /// The list is created in the constructor, so it is ready as soon as AddComponent returns
    /// inside Instance.
    /// </summary>
    public StationCarriageViewManager()
    {
        _stationCarriageViews = new List<StationCarriageView>();
    }
    
    public static StationCarriageViewManager Instance
    {
        get
        {
            if (_instance == null)
            {
                var registryGo = new GameObject("StationCarriageViewManager");
                _instance = registryGo.AddComponent<StationCarriageViewManager>();
            }

            return _instance;
        }
    }
    
    public void RegisterCarriageview(StationCarriageView view)
    {
        // Duplicate registrations are ignored, so each view is updated at most once per
        // UpdateManager call.
        if (!_stationCarriageViews.Contains(view))
        {
            _stationCarriageViews.Add(view);
        }
    }

    public void RemoveCarriageView(StationCarriageView view)
    {
        if (_stationCarriageViews.Contains(view))
        {
            _stationCarriageViews.Remove(view);
        }
    }

    public StationCarriageView GetViewByModel(Carriage carriage)
    {
        // Returns the first view whose Model equals the carriage, or null when none matches.
        return _stationCarriageViews.Find(view => view.Model == carriage);
    }

    [UsedImplicitly]
    public void UpdateManager()
    {
        // Setting isEnabled to false pauses every carriage view update without unregistering any
        // view.
        if (isEnabled)
        {
            for (int i = 0; i < _stationCarriageViews.Count; i++)
            {
                var view = _stationCarriageViews[i];
                // Null entries are skipped but stay in the list.
                if (view != null)
                {
                    _stationCarriageViews[i].UpdateCarriageView();
                }
            }
        }
    }

    public bool SomeCarriageIsDragging
    {
        get
        {
            // True if at least one registered view's model is dragging, and false for an empty
            // list.
            return _stationCarriageViews.Any(view => view.Model.IsDragging);
        }
    }

    void OnDestroy()
    {
        _stationCarriageViews.Clear();
        
        _instance = null;
        Destroy(gameObject);
    }
}
