/*
 * Process-wide registry of trigger collision groups, created on first access and dropped by Fini.
 * Each new group gets the next integer id. CheckCollisionForGroup tests one group against every
 * other group and passes each pair with exactly one acceptor to the acceptor's trigger, stopping
 * at the first trigger that reports true. Groups are emptied or removed by id through
 * CleanUpCollisionGroup.
 */
using System.Collections.Generic;
using UnityEngine;

public class RailroadTriggersCollisionManager {
    private static RailroadTriggersCollisionManager _instance;

    /// <summary>
    /// Next id to hand out; ids rise by one and are not reused within an instance.
    /// </summary>
    private int _collisionElementIdCount = 0;

    private List<RailroadTriggersCollisionGroup> _collisionGroups = new List<RailroadTriggersCollisionGroup>();

    private RailroadTriggersCollisionManager() {
    }

    public static RailroadTriggersCollisionManager Instance {
        get {
            if (_instance == null) {
                _instance = new RailroadTriggersCollisionManager();
            }
            return _instance;
        }
    }
    public static void Fini() {
        _instance = null;
    }

    public int CreateAndAddCollisionGroup(out RailroadTriggersCollisionGroup triggersCollisionGroup) {
        triggersCollisionGroup = new RailroadTriggersCollisionGroup(_collisionElementIdCount++);
        _collisionGroups.Add(triggersCollisionGroup);
        // Returns the id just assigned: with the counter at 2 the group gets 2, the counter
        // becomes 3, and 2 is returned.
        return _collisionElementIdCount - 1;
    }
    public bool CheckCollisionForGroup(int id) {
        RailroadTriggersCollisionGroup collisionGroup = FindCollisionGroup(id);
        int count = _collisionGroups.Count;
        for (int i = 0; i < count; ++i) {
            RailroadTriggersCollisionGroup colGroup = _collisionGroups[i];
            // The group is compared with every other registered group; it skips itself by
            // reference.
            if (colGroup != collisionGroup) {
                foreach (RailroadTriggerCollidersPair pair in colGroup.CheckIntersection(collisionGroup)) {
                    Collider first = pair.First;
                    Collider second = pair.Second;
                    RailroadConnectionTrigger trigger1 = first.gameObject.GetComponent<RailroadConnectionTrigger>();
                    RailroadConnectionTrigger trigger2 = second.gameObject.GetComponent<RailroadConnectionTrigger>();
                    bool isAcceptor1 = trigger1.Acceptor;
                    bool isAcceptor2 = trigger2.Acceptor;
                    // Exclusive or keeps only pairs with exactly one acceptor; pairs of two
                    // acceptors or two non-acceptors are ignored.
                    if (isAcceptor1 ^ isAcceptor2) {
                        Collider sColl = second;
                        RailroadConnectionTrigger sTrigger = trigger1;
                        // The acceptor's trigger receives the other collider: by default trigger1
                        // gets second, and when the second is the acceptor trigger2 gets first.
                        if (isAcceptor2) {
                            sColl = first;
                            sTrigger = trigger2;
                        }
                        if (sTrigger.OnTriggerEnter(sColl)) {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }
    public RailroadTriggersCollisionGroup FindCollisionGroup(int id) {
        // Searches from the end and returns the first match, or null when no group has the id.
        for (int i = _collisionGroups.Count - 1; i >= 0; --i) {
            RailroadTriggersCollisionGroup collisionGroup = _collisionGroups[i];
            if (collisionGroup.Id == id) {
                return collisionGroup;
            }
        }
        return null;
    }
    public void CleanUpCollisionGroup(int id, bool remove = false) {
        for (int i = _collisionGroups.Count - 1; i >= 0; --i) {
            RailroadTriggersCollisionGroup triggersCollisionGroup = _collisionGroups[i];
            if (triggersCollisionGroup.Id == id) {
                // Only the first matching group is cleaned, and it is taken out of the list only
                // when remove is true.
                triggersCollisionGroup.CleanUp(remove);
                if (remove) {
                    _collisionGroups.Remove(triggersCollisionGroup);
                }
                break;
            }
        }
    }

    protected void DestroyInstance() {
        _collisionGroups.Clear();
        _collisionGroups = null;
    }

}
