/*
 * Inspector component listing the sound descriptions for gameplay events, UI actions, alerts and
 * train movement, plus two slide clips. SoundManager.Load reads the gameplay, UI and alert fields
 * into its ESoundUI table and trainOnWorldMapList into the train sound sequence; the headers only
 * group fields in the inspector.
 */
using System.Collections.Generic;
using UnityEngine;

public class UISounds : MonoBehaviour
{
    [Header("Gameplay")]
    public SoundDesc purchase;
    public SoundDesc gameWin;
    public SoundDesc gameOver;
    public SoundDesc townClock;
    public SoundDesc takeLoot;
    public SoundDesc newspaper;
    public SoundDesc levelUp;
    public SoundDesc addWayPoint;
    public SoundDesc accident;
    public SoundDesc carriageBreakage;
    [Header("UI")]
    public SoundDesc dragAndDrop;
    public SoundDesc select;
    public SoundDesc clickButton;
    public SoundDesc showDialog;
    public SoundDesc closeDialog;
    public SoundDesc showHidePanel;
    public SoundDesc scroll;
    public SoundDesc disabledScroll;
    [Header("Alerts")]
    public SoundDesc positiveAlert;
    public SoundDesc negativeAlert;
    public SoundDesc activateQuest;
    public SoundDesc success;
    [Header("Train")]
    public List<SoundDesc> trainOnWorldMapList;
    public List<SoundDesc> trainOnStationList;
    [Header("Common")]
    [Tooltip("character panel in fight scenes")]
    public AudioClip buttonSlideIn;
    [Tooltip("character panel in fight scenes")]
    public AudioClip buttonSlideOut;
}
