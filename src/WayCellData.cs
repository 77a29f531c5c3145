/*
 * Save state of one way between two nodes: its lock flag, unlock price and permission, plus an
 * attached conversation, person and usage. Unlock and SetLock change the flag and notify
 * subscribed delegates with the new state. Unlock also grants an achievement once no locked way
 * remains. The flag is serialized privately and exposed read-only through IsUnlocked, and the
 * delegate is excluded from serialization.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class WayCellData
{
    [NonLocalizable]
    public string name;
    public int from;
    public int to;
    [SerializeField]
    [JsonProperty]
    private bool _isEnabled;

    [NonSerialized]
    [JsonIgnore] 
    private OnWayCellChangeState _onChangeState;

    public ConversationData conversation;
    public PersonRef person;
    public GameUsage usage;

    public float unlockPrice = 100;
    public bool isUnlockAllowed = true;

    public WayCellData(int x, int y)
    {
        from = x;
        to = y;
        unlockPrice = 100;
    }

    private WayCellData()
    {
    }

    public WayCellData(WayCell cell)
    {
        from = cell.x;
        to = cell.y;
    }

    /// <summary>
    /// Nested objects are copied through their own constructors, and usage is never null
    /// afterwards. Subscribed delegates are not copied.
    /// </summary>
    public WayCellData(WayCellData other)
    {
        name = other.name;
        from = other.from;
        to = other.to;
        unlockPrice = other.unlockPrice;
        isUnlockAllowed = other.isUnlockAllowed;

        _isEnabled = other._isEnabled;

        conversation = other.conversation != null ? new ConversationData(other.conversation) : null;
        person = other.person != null ? new PersonRef(other.person) : null;
        usage = other.usage != null ? new GameUsage(other.usage) : new GameUsage();
    }

    public void SetChangeStateDelegate(OnWayCellChangeState deleg)
    {
        // Uses +=, so each call adds a handler, and the same delegate added twice fires twice;
        // ClearDelegate removes them all.
        _onChangeState += deleg;
    }

    public void ClearDelegate()
    {
       _onChangeState = null;
    }

    [JsonIgnore]
    public bool IsUnlocked
    {
        get
        {
            return _isEnabled;
        }
    }

    public void Unlock()
    {
        // When unlocking is not allowed, nothing changes and no one is notified.
        if (!isUnlockAllowed)
        {
            return;
        }

        // Set before OnUnlock so that, if this way is among those HasLockedWay checks, it already
        // counts as open.
        _isEnabled = true;

        OnUnlock();

        if (_onChangeState != null)
        {
            _onChangeState(true);
        }
    }

    private void OnUnlock()
    {
        if (!Game.wmNodeManager.WaysData.HasLockedWay())
        {
            SALManager.UnlockAchievement(EAchievement.ROADS_OPEN_ALL);
        }
    }

    public void SetLock()
    {
        // Unlike Unlock, this ignores isUnlockAllowed and always notifies.
        _isEnabled = false;

        if (_onChangeState != null)
        {
            _onChangeState(false);
        }
    }
}
