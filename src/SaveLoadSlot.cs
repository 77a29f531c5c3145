/*
 * One save/load slot entry: holds its widgets and slot data, and hands each pointer click on it to
 * the owning dialog's OnSlotClicked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SaveLoadSlot : MonoBehaviour, IPointerClickHandler
{
    public Toggle toggle;
    public Text info;
    public Text info2;
    public Text systemInfo;
    public Text systemInfo2;
    public Image image;
    [HideInInspector] public string sceneName;
    [HideInInspector] public SaveGameProvider.Slot slot;
    [HideInInspector] public DateTime systime;
    [HideInInspector] public string cannotLoadReason;
    /// <summary>
    /// Hidden from the inspector, so code assigns it before clicks arrive.
    /// </summary>
    [HideInInspector] public NUSaveLoadDialog2 dialog;
    public void OnPointerClick (PointerEventData eventData)
    {
        dialog.OnSlotClicked(this);
    }
}
