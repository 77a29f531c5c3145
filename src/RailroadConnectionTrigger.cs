/*
 * Joins two railroads in the editor when a connection trigger of one touches an acceptor trigger
 * of another, and lets a trigger be dragged to move its parent. OnTriggerEnter chooses merge or
 * push from the StartTrigger flag, then marks the other trigger for deletion. Update also runs in
 * edit mode: it turns the trigger's own local move into a horizontal move of the parent, and it
 * destroys the parent once ToDelete is set. Init, called from Start, must run first or Update does
 * nothing.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RailroadConnectionTrigger : MonoBehaviour
{
    private const float Delta = 0.00001f;
    
    private Vector3 _previousPosition;
    private Transform _transform;
    private Transform _parentTransform;

    public int PathIndex { get; set; }
    public int RailroadSegmentContextIndex { get; set; }
    public RailroadSegmentContext RailroadSegmentContext { get; set; }
    public RailroadHolder RailroadHolder { get; set; }
    public bool Disabled { get; set; }
    public bool Acceptor { get; set; }
    public bool StartTrigger { get; set; }
    public bool ToDelete { get; set; }

    public void Start()
    {
        Init();
    }
    public void OnDestroy()
    {
    }

    public bool OnTriggerEnter(Collider other)
    {
        if (other == null)
        {
            return false;
        }   
        var startTrigger = StartTrigger;
        var trackHolder = RailroadHolder;        
        var collidedConnection = other.GetComponent<RailroadConnectionTrigger>();        
        // Only an acceptor reacts, and only to a live non-acceptor trigger of the opposite
        // start/end kind that belongs to a different railroad.
        if (Acceptor && collidedConnection != null
            && collidedConnection.StartTrigger != startTrigger
            && trackHolder != collidedConnection.RailroadHolder
            && trackHolder != null
            && collidedConnection.RailroadHolder != null
            && !collidedConnection.ToDelete && !collidedConnection.Disabled
            && !collidedConnection.Acceptor)
        {
            // Disabling the other sphere stops this contact from firing again while the other
            // trigger waits for deletion.
            other.GetComponent<SphereCollider>().enabled = false;
            var connected = false;
            // An end trigger appends the other railroad after its own segment; a start trigger
            // instead inserts this railroad after the other railroad's segment.
            if (!startTrigger)
            {
                trackHolder.Context.Merge(RailroadSegmentContext, PathIndex, collidedConnection.RailroadHolder.Context, true);
                connected = true;
            }
            else
            {
                trackHolder.Context.Push(collidedConnection.RailroadHolder.Context
                    , collidedConnection.RailroadSegmentContext, collidedConnection.PathIndex, true);
                connected = true;
            }
            
            if (connected)
            {
                collidedConnection.ToDelete = true;
                trackHolder.UpdateSegments(null, Vector3.zero, true, true);
            }
            return connected;
        }
        return false;
    }

    public void Init()
    {
        _transform = transform;
        _parentTransform = transform.parent;
        _previousPosition = _transform.localPosition;
    }

    public void Update()
    {
        if (_parentTransform == null)
        {
            return;
        }
        // Changes no larger than Delta count as no move, so float noise does not shift the parent.
        var offset = _transform.localPosition - _previousPosition;
        if (offset.magnitude > Delta)
        {
            // The vertical part is dropped and the trigger snaps back, so a drag of (1, 2, 0)
            // moves the parent by (1, 0, 0).
            offset.y = 0.0f;
            _transform.localPosition = _previousPosition;
            _parentTransform.position += offset;
        }
        if (ToDelete)
        {
            DestroyImmediate(_parentTransform.gameObject);
        }
    }   
}
