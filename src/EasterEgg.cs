/*
 * Makes a scene object a one-shot clickable easter egg that runs a list of quest actions. Start
 * hooks it into input through a TappableHolder, so hovering can show its tooltip and selecting
 * executes it while it is active. Whether it is active depends on a local executed flag, a
 * game-date window and the EasterEggManager's record of executed guids. Execute adds to that
 * record, so the egg stays spent across loads.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class EasterEgg :MonoBehaviour, IHoverable, ISelectable
{
    private bool isExecuted = false;
    
    public bool hideOnExecute = false;
    
    public DateTimeUnityEditor startTime;
    public DateTimeUnityEditorSpan timeSpan = GameTimeLine.timeSpan50years;

    /// <summary>
    /// Active only from startTime to startTime plus timeSpan, both ends inclusive, and only while
    /// neither this object nor the manager has recorded the egg as executed.
    /// </summary>
    protected bool IsActive
    {
        get
        {
            var active = !isExecuted;
            var start = startTime.SystemDateTime;
            var end = start + timeSpan.SystemTimeSpan;
            active &= start <= Game.timeLine.Date;
            active &= Game.timeLine.Date <= end;
            active &= Game.easterEggManager.IsEnableEasterEgg(strGuid);
            
            return active;
        }
    }
    
    [HideInInspector] 
    public string strGuid;

    public List<QuestAction> questActionList;

    private NUToolTip _tooltip;

    [UsedImplicitly]
    void Start()
    {
        TappableHolder tappableHolder= gameObject.GetComponent<TappableHolder>();
        if (tappableHolder == null) tappableHolder = gameObject.AddComponent<TappableHolder>();
        tappableHolder.hoverableItem = this;
        tappableHolder.selectableItem = this;

        _tooltip = gameObject.GetComponent<NUToolTip>();
        if (_tooltip != null)
        {
            _tooltip.enabled = IsActive;
        }
    }

    public void Execute()
    {
        isExecuted = true;
        
        Game.easterEggManager.AddExecutedGuid(strGuid);

        if (_tooltip != null)
        {
            _tooltip.enabled = false;
        }
        
        if (hideOnExecute)
        {
            gameObject.SetActive(false);
        }

        // The quest actions run last, after the egg has been marked spent and possibly hidden.
        QuestActionList.PerformActionList(questActionList);
    }

    public void SetGuid() {
        strGuid = Guid.NewGuid().ToString();
    }

    #region IHoverable members

    public void HoverStart(IHoverVisitor visitor)
    {
        if (_tooltip != null)
        {
            _tooltip.enabled = IsActive;
        }

        if (IsActive)
            visitor.HoverStart(this);
    }

    public void Hover(IHoverVisitor visitor, InputOptions options)
    {
        visitor.Hover(this);
    }

    public void HoverEnd(IHoverVisitor visitor)
    {
        visitor.HoverEnd(this);
    }

    #endregion


    #region ISelectable members

    public void Set(ISelectionVisitor selectionVisitor, InputOptions inputOptions)
    {
        if (IsActive)
            Execute();
    }

    #endregion
}
