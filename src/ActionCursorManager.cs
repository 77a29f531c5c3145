/*
 * Keeps one shared cursor object and remembers, per owner id, which target it should follow and at
 * what offset. SetCursor stores or updates an owner's record and shows the cursor there,
 * ShowTarget re-shows a stored record, and HideCursor forgets the owner and hides the cursor. The
 * record last shown is copied into the _last fields, which Update uses each frame to keep the
 * cursor on the target while its owner stays valid.
 */
using System.Collections.Generic;
using UnityEngine;

internal class ActionCursorManager : Singleton<ActionCursorManager>
{
    private class ActionCursor
    {
        public ICoursable lastParent;
        public Vector3 offset;
        public readonly int ownerId;

        public ActionCursor(ICoursable parent, Vector3 targetOffset, int ownerID)
        {
            lastParent = parent;
            offset = targetOffset;
            ownerId = ownerID;
        }
    }

    private const string ActionCursorPrefabPath = "UI/ActionCursor";

    /// <summary>
    /// One record per owner, but only one cursor object exists, so whichever record was shown last
    /// is the one displayed.
    /// </summary>
    private readonly Dictionary<int, ActionCursor> _actionCursorMap = new Dictionary<int, ActionCursor>();

    private readonly GameObject _cursor;
    private readonly Transform _transform;

    /// <summary>
    /// Copy of the record currently displayed, read by Update and UpdateCursorPosition.
    /// </summary>
    private int _lastOwnerID;
    private ICoursable _lastParent;
    private Vector3 _offset;

    public ActionCursorManager()
    {
        GameObject prefab = (GameObject) Resources.Load(ActionCursorPrefabPath, typeof(GameObject));
        _cursor = Object.Instantiate(prefab);
        _transform = _cursor.transform;
        _cursor.name = "ActionCursor";
        _cursor.SetActive(false);
    }

    public void SetCursor(ICoursable parent, int ownerID, Vector3 offset = default(Vector3), bool updateAccordingDirection = false)
    {
        ActionCursor actionCursor;
        if (_actionCursorMap.TryGetValue(ownerID, out actionCursor)) {
            actionCursor.lastParent = parent;
            actionCursor.offset = offset;
        } else {
            actionCursor = new ActionCursor(parent, offset, ownerID);
            _actionCursorMap.Add(ownerID, actionCursor);
        }
        InitCursor(actionCursor);
    }

    public void ShowTarget(int ownerID)
    {
        // Hidden first, so an owner with no record, or a record without a parent, leaves the
        // cursor hidden.
        _cursor.SetActive(false);
        ActionCursor actionCursor;
        if (_actionCursorMap.TryGetValue(ownerID, out actionCursor) && actionCursor.lastParent != null) {
            InitCursor(actionCursor);
        }
    }

    public void HideCursor(int ownerID)
    {
        // Hides the cursor whichever owner is on display; the _last fields are kept, but Update
        // only moves the cursor and never reactivates it, so it stays hidden until SetCursor or
        // ShowTarget.
        _actionCursorMap.Remove(ownerID);
        _cursor.SetActive(false);
    }

    private void InitCursor(ActionCursor cursor)
    {
        _offset = cursor.offset;
        _lastParent = cursor.lastParent;
        _lastOwnerID = cursor.ownerId;
        UpdateCursorPosition();
        _cursor.SetActive(true);
    }

    private void UpdateCursorPosition()
    {
        if (_transform != null && _lastParent != null) {
            _transform.position = _lastParent.Position + _offset;
			// Turns the cursor so its local x axis points along the target's direction.
			_transform.right = _lastParent.Direction;
        }
    }

    public void Update(float dTime)
    {
        // When the owner is no longer valid the cursor is hidden, though its record stays in the
        // map.
        if (_lastParent != null && Singleton<CharacterManager>.instance.EntityIsValid(_lastOwnerID)) {
            UpdateCursorPosition();
        } else {
            _cursor.SetActive(false);
        }
    }

    protected override void DestroyInstance()
    {
        if (_actionCursorMap != null) {
            _actionCursorMap.Clear();
        }
        // Object.Destroy is not allowed outside play mode, so DestroyImmediate is used there.
        if (Application.isPlaying) {
            Object.Destroy(_cursor);
        } else {
            Object.DestroyImmediate(_cursor);
        }
    }
}
