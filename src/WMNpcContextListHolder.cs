/*
 * Unity component holding serializable NPC context arrays, one per faction or population group.
 */
using UnityEngine;

[System.Serializable]
public class WMNpcContextListHolder : MonoBehaviour
{
    public WMNpcContext[] civilian;
    public WMNpcContext[] natives;
    public WMNpcContext[] bandits;
    public WMNpcContext[] union;
    public WMNpcContext[] confederate;
}
