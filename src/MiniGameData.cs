using UnityEngine;

/// <summary>
/// This class contains necessary dynamic data for miniGames usage. Should be used at runtime only.
/// </summary>
public class MiniGameData
{
    /// <summary>
    /// A part of 1 means the segment is fully passed, i.e. the walker stands on the next node.
    /// </summary>
    public const float DefaultSegmentPartPassed = 1f;

    #region Public properties

	public IMiniGameRequestable MiniGameRequestable
    {
        get { return _miniGameRequestable; }
    }

    public GOAP.WalkableTarget Target
    {
        get;
        set;
    }

    /// <summary>
    /// Returns the same instance as Target; no new object is created.
    /// </summary>
    public GOAP.WalkableTarget TargetNewInstance
    {
        get { return Target; }
    }

    public int MiniGameId
    {
        get { return _miniGameId; }
    }

	public int LastTacticalPointId
	{
		get { return _lastTacticalPointId; }
		set { _lastTacticalPointId = value; }
    }

    /// <summary>
    /// The previous id is recorded only on a real change, so setting the same id twice keeps the
    /// older history.
    /// </summary>
    public int TacticalPointId
    {
        get { return _tacticalPointId; }
        set 
        {
			if(_tacticalPointId != value) {
			   	_lastTacticalPointId = _tacticalPointId;
				_tacticalPointId = value;
			}
		}
    }

    public int SlotId
    {
        get { return _slotId; }
        set { _slotId = value; }
    }

    public int PreviousNodeId
    {
        get { return _previousNodeId; }
        set { _previousNodeId = value; }
    }

    public int NextNodeId
    {
        get { return _nextNodeId; }
        set { _nextNodeId = value; }
    }
    
    public int CurrentNodeId
    {
        get { return _currentNodeId; }
        set { _currentNodeId = value; }
    }

    /// <summary>
    /// Part of the current segment already passed, clamped to [0, 1].
    /// </summary>
    public float PassedSegmentPart
    {
        get { return _passedSegmentPart; }
        set { _passedSegmentPart = Mathf.Clamp01(value); }
    }

    /// <summary>
    /// Distance between the segments' nodes.
    /// Should be defined and updated by user him-/herself before using 
	/// <see cref="PassedSegmentPart"/> property. 
    /// </summary>
    public float DistanceBetweenNodes
    {
        get { return _distanceBetweenNodes; }
        set { _distanceBetweenNodes = value; }
    }

    /// <summary>
    /// Read-only property!
    /// </summary>
    public Vector3 NextNodePosition
    {
        get { return _nextNodePosition; }
    }

    /// <summary>
    /// Read-only property!
    /// </summary>
    public Vector3 PreviousNodePosition
    {
        get { return _previousNodePosition; }
    }
    #endregion

    #region Private fields
    private readonly int _miniGameId;
    private int _tacticalPointId = -1;
    private int _lastTacticalPointId = -1;
    private int _slotId = -1;

    /// <summary>
    /// All node ids use -1 to mean "not set".
    /// </summary>
    private int _previousNodeId = -1;   //< Id of node which precedes next node, can be taken from any node.
    private int _currentNodeId = -1;
    private float _passedSegmentPart = DefaultSegmentPartPassed;
    private int _nextNodeId = -1;       //< Id of node which follows from current one (next if using links between nodes).
    private float _distanceBetweenNodes;
    private Vector3 _nextNodePosition = Vector3.zero;   //< Dummy position of next selected node, can be obtained by GetDummyWorldPosition() method.
    private Vector3 _previousNodePosition = Vector3.zero;   //< Dummy position of previous selected, can be obtained by GetDummyWorldPosition() method.
    private readonly IMiniGameRequestable _miniGameRequestable;
    #endregion

    #region Constructors
    /// <summary>
    /// A null start node leaves every node id at -1 and the segment part at 1.
    /// </summary>
    public MiniGameData(IMiniGameRequestable miniGameRequestable, int miniGameId, IWalkable startNode) {
        _miniGameRequestable = miniGameRequestable;
        _miniGameId = miniGameId;

        if (startNode != null) {
            SetCurrentNode(startNode);
        }
    }

    /// <summary>
    /// LastTacticalPointId is not copied; the copy starts it at -1.
    /// </summary>
    public MiniGameData(MiniGameData data) {
        _miniGameRequestable    = data.MiniGameRequestable;
        _miniGameId             = data.MiniGameId;
	
        _currentNodeId          = data.CurrentNodeId;
        _nextNodeId             = data.NextNodeId;
        _nextNodePosition       = data.NextNodePosition;
        _previousNodeId         = data.PreviousNodeId;
        _previousNodePosition   = data.PreviousNodePosition;
        _passedSegmentPart      = data.PassedSegmentPart;
        _distanceBetweenNodes   = data.DistanceBetweenNodes;
        _slotId                 = data.SlotId;
        _tacticalPointId        = data.TacticalPointId;
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Returns the first set id in the order current, next, previous, or -1 when none is set.
    /// </summary>
    public int GetInitedNodeId()
    {
        return _currentNodeId != -1 ? _currentNodeId : _nextNodeId != -1 ? _nextNodeId : _previousNodeId; 
    }

    /// <summary>
    /// Gets id of closest node to the current tacpoint.
    /// If no current node set, then should be refactored, because shouldn't
    /// count if user on midl between nodes.
    /// </summary>
    /// <returns>The closest node identifier.</returns>
    public int GetClosestNodeId()
    {
        // Between nodes the walker counts as nearer to the next node from halfway on: a part of
        // 0.5 picks next, 0.49 picks previous.
        return _currentNodeId != -1 ? _currentNodeId : (_nextNodeId != -1 && _passedSegmentPart >= 0.5f) ? _nextNodeId : _previousNodeId;
    }

    /// <summary>
    /// Gets id of furthest node from the current tacpoint.
    /// If no current node set, then should be refactored, because shouldn't
    /// count if user on midl between nodes.
    /// </summary>
    /// <returns>The furthest node identifier.</returns>
    public int GetFurthestNodeId()
    {
        // Mirror of GetClosestNodeId: from halfway on the previous node is the furthest; otherwise
        // the next node.
        return _currentNodeId != -1 ? _currentNodeId : (_previousNodeId != -1 && _passedSegmentPart >= 0.5f) ? _previousNodeId : _nextNodeId;
    }

    /// <summary>
    /// Moving onto a new segment: the old next node becomes the previous one and progress restarts
    /// at 0. A null argument only clears the previous id and keeps the rest.
    /// </summary>
    public void SetNextNode(IWalkable next)
    {
        if (next != null)
        {
            _previousNodeId = _nextNodeId;
            _currentNodeId = -1;

            _previousNodePosition = _nextNodePosition;
            _nextNodePosition = next.GetDummyWorldPosition();
            // Example: previous at (0,0,0) and next at (3,4,0) gives a distance of 5.
            _distanceBetweenNodes = (_nextNodePosition - _previousNodePosition).magnitude;
            _passedSegmentPart = 0.0f;
            _nextNodeId = next.Id;
        }
        else
        {
            _previousNodeId = -1;
        }
    }

    /// <summary>
    /// Standing on a node sets next to the same id and the part to 1, so a later SetNextNode makes
    /// this node the previous one.
    /// </summary>
    public void SetCurrentNode(IWalkable current)
    {
        if (current != null)
        {
            _currentNodeId = current.Id;
            _nextNodeId = _currentNodeId;
            _previousNodeId = -1;
            _nextNodePosition = current.GetDummyWorldPosition();
            _passedSegmentPart = DefaultSegmentPartPassed;
            _distanceBetweenNodes = 0.0f;
        }
        else
        {
            // A null node clears only the current id; next and previous stay as they were.
            _currentNodeId = -1;
        }
    }
    #endregion
}
