/*
 * Per-skill search settings. Init flattens the kind/priority pairs into an array indexed by each
 * kind's bit position. GetPriorities returns null until Init has run with a non-empty list.
 */
using System;
using UnityEngine;

[Serializable]
public class SkillTacticalPointPriorities
{
    public ESkillKind skillKind;
    public ENodeSearchKind searchKind;
    public ETacticalPointSlotKind slotKind;
    public TacticalPointKindPriorityPair[] priorities;
    private int[] _priorities;

    public int[] GetPriorities()
    {
        return _priorities;
    }

    public void Init()
    {
        if (priorities != null && priorities.Length > 0)
        {
            _priorities = new int[NodeSearchAlgorithms.tacticalPointKindsCount];

            foreach (TacticalPointKindPriorityPair tpPriorityPair in priorities)
            {
                // Kinds are single-bit values, so log2 gives the index: kind 8 lands at index 3. A
                // repeated kind overwrites the earlier priority.
                _priorities[(int) Mathf.Log((int) tpPriorityPair.tacticalPointKind, 2)] = tpPriorityPair.priority;
            }
        }
    }
}
