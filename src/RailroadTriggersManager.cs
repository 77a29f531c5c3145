/*
 * Builds trigger objects at the ends of each railroad segment of the RailroadHolder on the same
 * GameObject, registers their sphere colliders in a collision group, and reruns collision checks
 * when rebuilt or moved. Setting Disabled or Acceptor to a new value marks the component dirty and
 * runs Update at once. Update rebuilds triggers when dirty, then checks the group against others
 * if it rebuilt or the transform moved. OnDisable removes the group, and Clear deletes every child
 * whose name contains the trigger name.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class RailroadTriggersManager : MonoBehaviour, ISavable {
    /// <summary>
    /// New triggers are instantiated at this far-off point before being placed.
    /// </summary>
    private static Vector3 _defaultPosition = new Vector3(-10000, 0, 10000);
    private const string TriggerObjectPath = "Database/System/RailroadCurves/Editor/Trigger_object";
    private const string TriggerStartMaterial = "Database/System/RailroadCurves/Editor/Trigger_material_start";
    /// <summary>
    /// Substring Clear looks for in child names; every trigger name built as "_trigger_i_j"
    /// contains it.
    /// </summary>
    private const string Name = "_trigger";
    private Material _triggerStartMaterial;
    private Transform _transform;
    private Vector3 _previousPosition;
    private Quaternion _previousRotation;
    private GameObject _triggerTemplate;
    /// <summary>
    /// -1 means no collision group is registered yet.
    /// </summary>
    private int _groupId = -1;
    private RailroadHolder _holder;
    [SerializeField]
    private bool _acceptor;
    [SerializeField]
    private bool _disabled = false;
    private bool _dirty = false;
    private RailroadTriggersCollisionGroup _collisionGroup;
    private readonly List<GameObject> _triggers = new List<GameObject>();

    public bool Disabled
    {
        get
        {
            return _disabled;
        }
        set
        {
            if (_disabled != value)
            {
                _disabled = value;
                SetDirty(true);
                Update();
            }
        }
    }
    public bool Acceptor {
        get {
            return _acceptor;
        }
        set {
            if (_acceptor != value) {
                _acceptor = value;
                SetDirty(true);
                Update();
            }
        }
    }

    public void SetDirty(bool dirty) {
        _dirty = dirty;
    }

    public void Start() {
        Init();
    }
    /// <summary>
    /// Called from Start; UpdateTriggers also calls it when no holder is cached yet.
    /// </summary>
    private void Init() {
		_holder = GetComponent<RailroadHolder>();
        _transform = transform;
        _previousPosition = _transform.position;
        _previousRotation = _transform.rotation;
        _triggerTemplate = Preloader.LoadGameObject(TriggerObjectPath, false);
        _triggerStartMaterial = (Material)Resources.Load(TriggerStartMaterial, typeof(Material));
        _triggerTemplate.name = "_template";
    }
    public void Update() {
        // Captured before the flag is cleared, so a rebuild still leads to a collision check even
        // without movement.
        bool updated = _dirty;
        if (_dirty) {
            UpdateTriggers();
            _dirty = false;
        }
        if (updated || IsPositionOrRotationChanged()) {
            if (_groupId != -1) {
                if (RailroadTriggersCollisionManager.Instance.CheckCollisionForGroup(_groupId)) {
                }
            }
        }
    }
    private bool IsPositionOrRotationChanged() {
        Vector3 position = _transform.position;
        Quaternion rotation = _transform.rotation;
        // Position changes count only above 0.001 units and rotation on any difference; the stored
        // pose is updated only when a change is found.
        if ((position - _previousPosition).magnitude > 0.001f || rotation != _previousRotation) {
            _previousPosition = position;
            _previousRotation = rotation;
            return true;
        }
        return false;
    }

    public void UpdateTriggers() {
        // Old triggers are destroyed before new ones are built.
        Clear();
		if (_holder == null) {
			Init();
		}
        // The first build creates a group; later builds empty the existing one without removing
        // it, so the id stays the same.
        if (_groupId == -1) {
            _groupId = RailroadTriggersCollisionManager.Instance.CreateAndAddCollisionGroup(out _collisionGroup);
        }
        else {
            RailroadTriggersCollisionManager.Instance.CleanUpCollisionGroup(_groupId);
        }
        Railroad railroad = _holder.Railroad;
        for (int i = 0, iCount = railroad.Count; i < iCount; ++i) {
            RailroadSegment segment = railroad[i];
            CreateTriggerObjects(segment, i);
            // Segments with no previous segment, or whose previous is the root, also get a start
            // trigger.
            if (segment.Previous == null || segment.Previous == railroad.RootSegment) {
                CreateTriggerObjects(segment, i, true);
            }
        }
    }
    private void CreateTriggerObjects(RailroadSegment segment, int index = 0, bool startTrigger = false) {
        Vector3 position = _transform.position;
        RailroadSegmentBaseCurve curve = segment.Curve;
        // A start trigger is made once for path 0; otherwise one trigger is made per curve path.
        for (int j = 0, jCount = startTrigger ? 1 : curve.CurvesCount; j < jCount; ++j) {
            GameObject obj = Instantiate(_triggerTemplate, _defaultPosition, Quaternion.identity);

            RailroadConnectionTrigger trigger = obj.GetComponent<RailroadConnectionTrigger>();
            trigger.Acceptor = _acceptor;
            trigger.Disabled = _disabled;
            trigger.StartTrigger = startTrigger;
            trigger.RailroadHolder = GetComponent<RailroadHolder>();
            // OriginId indexes the holder context's segment list.
            int segmentContextIndex = segment.OriginId;
            trigger.RailroadSegmentContextIndex = segmentContextIndex;
            trigger.RailroadSegmentContext = _holder.Context.railroadSegments[segmentContextIndex];
            trigger.PathIndex = j;

            obj.name = "_trigger_" + index + "_" + j;

            Vector3 start, end;
            RailroadHelper.GetCurveMarkupLinesDirection(segment, j, out start, out end);
            // Start triggers sit at the base line start, face the start vector and use the start
            // material; end triggers sit at the path end and face the end vector. Both are offset
            // by the manager's world position only.
            if (startTrigger) {
                obj.transform.position = segment.BaseLineStartPoint + position;
                obj.transform.right = start;
                obj.GetComponent<Renderer>().material = _triggerStartMaterial;
            }
            else {
                obj.transform.position = segment.GetBaseLineEndPoint(j) + position;
                obj.transform.right = end;
            }
            // Parented after placement; Unity keeps the world pose when the parent is set this
            // way.
            obj.transform.parent = _transform;
            obj.GetComponent<RailroadConnectionTrigger>().Init();
            // The collider joins the group that collision checks use.
            _collisionGroup.Add(obj.GetComponent<SphereCollider>());
        }
    }

    public void OnDisable() {
        if (_groupId != -1) {
            // Removes the group entirely; resetting the id makes the next UpdateTriggers create a
            // new one.
            RailroadTriggersCollisionManager.Instance.CleanUpCollisionGroup(_groupId, true);
        }
        _groupId = -1;
        _collisionGroup = null;
    }

    public void Clear() {
        List<GameObject> colliders = _triggers;
        for (int i = 0, iCount = colliders.Count; i < iCount; ++i) {
            GameObject obj = colliders[i];
            if (obj != null) {
                DestroyImmediate(colliders[i]);
            }
        }
        colliders.Clear();
        Transform tr = transform;
        int count = tr.childCount;
        // Iterates backwards because destroying a child shifts the indices of later children.
        for (int i = count - 1; i >= 0; --i) {
            Transform obj = tr.GetChild(i);
            if (obj.name.Contains(Name)) {
                DestroyImmediate(obj.gameObject);
            }
        }
    }

    /// <summary>
    /// Generated triggers are deleted before saving.
    /// </summary>
    public void PrepareToSave() {
        Clear();
    }
}
