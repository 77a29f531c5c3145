/*
 * Scene component that builds the world's objects at start. Awake registers it as the static
 * instance. Start first sets up the root objects, because the other loaders read those roots; it
 * then turns each direct child of the stationary root into a stationary world object and each
 * direct child of the event marker root into an event marker. Finally it spawns landscape objects
 * from a data prefab at random horizontal positions under a newly created landscape root. Created
 * objects are added to WorldObjectManager or EventMarkerManager.
 */
using UnityEngine;

public class WorldObjectLoader : MonoBehaviour
{
    /// <summary>
    /// Name given to the GameObject that LoadRootObjects creates as the parent of all landscape
    /// objects.
    /// </summary>
    private const string landscapeObjectsRootName = "LandscapeObjectRoot";

    /// <summary>
    /// Set in Awake and cleared in OnDestroy; a second loader logs an error but still replaces the
    /// first.
    /// </summary>
    public static WorldObjectLoader instance;
    public GameObject landscapeDataObject;
    [HideInInspector] public GameObject WorldObjectsRoot { get; set; }
    [HideInInspector] public GameObject StationaryObjectsRoot { get; set; }
    [HideInInspector] public GameObject LandscapeObjectsRoot { get; set; }
    [HideInInspector] public GameObject EventMarkersRoot { get; set; }

    /// <summary>
    /// Resource path passed to Preloader.LoadGameObject to get the landscape data prefab.
    /// </summary>
    [NonLocalizable] public string landscapeDataObjectUri;

    /// <summary>
    /// Scene-assigned roots; LoadRootObjects copies them into the matching properties, which the
    /// loaders then read.
    /// </summary>
    public GameObject stationaryObjectsRoot;
    public GameObject eventMarkersRoot;

    public void Awake()
    {
        if (instance != null)
        {
            Debug.LogError("WorldObjectLoader is initialised twice");
        }
        instance = this;
    }

    public void Start()
    {
        // Roots must be set first; the three loaders after it read StationaryObjectsRoot,
        // EventMarkersRoot, WorldObjectsRoot and LandscapeObjectsRoot.
        LoadRootObjects();
        LoadStationarObjects();
        LoadEventMarkers();
        LoadLandscapeObjects();
    }

    protected void OnDestroy()
    {
        instance = null;
    }

    private void LoadRootObjects()
    {
        WorldObjectsRoot = gameObject;
        // A new empty object is created on every call; it is only parented under WorldObjectsRoot
        // later, in LoadLandscapeObjects.
        LandscapeObjectsRoot = new GameObject(landscapeObjectsRootName);

        StationaryObjectsRoot = stationaryObjectsRoot;
        EventMarkersRoot = eventMarkersRoot;
    }

    private void LoadLandscapeObjects()
    {
        GameObject dataRootObject = Preloader.LoadGameObject(landscapeDataObjectUri);
        if (dataRootObject == null)
        {
            Debug.LogError("LandscapeDataObject is null, path: " + landscapeDataObjectUri);
            return;
        }

        if (WorldObjectsRoot == null)
        {
            Debug.LogError("WorldObjectsRoot is null");
            return;
        }
        GameObject parent = LandscapeObjectsRoot;
        parent.transform.parent = WorldObjectsRoot.transform;

        // The prefab's LandscapeTypeHolder context lists entries, each with a landObject template,
        // a count and railroad offset limits.
        LandscapeTypeContext ctx = dataRootObject.GetComponent<LandscapeTypeHolder>().context;

        for (int i = 0; i < ctx.worldObjectList.Length; i++)
        {
            WorldObjectList wol = ctx.worldObjectList[i];
            // Each entry is created count times from the same landObject, so a count of 3 yields
            // three separate world objects.
            for (int j = 0; j < wol.count; j++)
            {
                GameObject landObject = wol.landObject;

                WorldObjectHolder wh = landObject.GetComponent<WorldObjectHolder>();
                WorldObject wObject = WorldObject.Factory.Instance.CreateLandscapeObject(wh.Context, parent);
                if (wObject == null)
                {
                    continue;
                }

                wObject.RailroadMinOffset = wol.railroadMinOffset;
                wObject.RailroadMaxOffset = wol.railroadMaxOffset;

                // Random.value lies in [0, 1], so the position lands in [-0.5, 0.5] times
                // worldLengthHor, centred on zero; for example a length of 1000 and a value of
                // 0.25 give -250.
                wObject.SetPosition(SpecialModifiers.Context.worldLengthHor * (-0.5f + Random.value));

                if (wObject != null)
                {
                    WorldObjectManager.instance.Add(wObject);
                }
            }
        }
    }

    private void LoadStationarObjects()
    {
        GameObject dataRootObject = StationaryObjectsRoot;
        if (dataRootObject != null)
        {
            Transform root = dataRootObject.GetComponent<Transform>();
            // GetComponentsInChildren also returns the root itself and deeper descendants; the
            // check below keeps only direct children, so nested transforms stay part of their
            // parent object.
            Transform[] objs = dataRootObject.GetComponentsInChildren<Transform>();
            if (objs != null)
            {
                foreach (Transform t in objs)
                {
                    if ((t != dataRootObject.transform) && (t.parent == root))
                    {
                        WorldObject stationarObject = WorldObject.Factory.Instance.CreateStationaryObject(dataRootObject, t.gameObject);
                        if (stationarObject != null)
                            WorldObjectManager.instance.Add(stationarObject);
                    }
                }
            }
        }
        else
        {
            Debug.LogError("StationaryObjectsRoot is null");
        }
    }

    private void LoadEventMarkers()
    {
        GameObject dataRootObject = EventMarkersRoot;
        if (dataRootObject != null)
        {
            Transform root = dataRootObject.GetComponent<Transform>();
            Transform[] objs = dataRootObject.GetComponentsInChildren<Transform>();
            if (objs != null)
            {
                foreach (Transform t in objs)
                {
                    if ((t != dataRootObject.transform) && (t.parent == root))
                    {
                        GameObject marker = t.gameObject;
                        Vector3 v = marker.transform.position;
                        // Each marker is moved to a height of 5 while keeping its x and z.
                        marker.transform.position = new Vector3(v.x, 5.0f, v.z);

                        // Use Holder pattern
                        EventMarkerView emView = marker.GetComponent<EventMarkerView>();
                        // Children without an EventMarkerView are left in place and get no
                        // EventMarker.
                        if (emView == null)
                        {
                            continue;
                        }

                        // The marker's own GameObject and the markers root are passed along with
                        // the holder's context.
                        EventMarker em = EventMarker.Factory.Instance.CreateEventMarker(emView.EventMarkerHolder.Context, marker, dataRootObject);
                        if (em != null)
                            EventMarkerManager.instance.Add(em);
                    }
                }
            }
        }
        else
        {
            Debug.LogError("EventMarkersRoot is null");
        }
    }
}
