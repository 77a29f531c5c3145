/*
 * Shows or hides UI parts based on a quest checklist. It checks once when enabled, then again
 * every updatePeriod seconds of real time. Visibility uses canvas group alpha when requested,
 * otherwise it toggles each part's active state.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public class ConditionalOpacity : MonoBehaviour
{
    public QuestCheckList conditions;
    public List<GameObject> parts;
    public bool useCanvasGroup;
    public float updatePeriod;
    
    public CanvasGroup canvasGroup;

    private float _updateTime;

    [UsedImplicitly]
    private void Awake()
    {
        // Adds a CanvasGroup only when canvas mode is requested and none is assigned.
        if (useCanvasGroup && canvasGroup == null)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
    }

    [UsedImplicitly]
    private void OnEnable()
    {
        _checkConditions();
    }

    [UsedImplicitly]
    private void Update()
    {
        // _updateTime starts at 0, so the first Update after enabling checks again at once. With
        // updatePeriod 0.5, later checks run about twice per real second.
        _updateTime -= Game.RealDeltaTime;
        if (_updateTime < 0.0f)
        {
            _updateTime = updatePeriod;
            _checkConditions();
        }
    }

    private void _checkConditions()
    {
        bool isOk = conditions.IsOk;
        if (useCanvasGroup && canvasGroup != null)
        {
            // Only alpha changes; the objects stay active.
            canvasGroup.alpha = isOk ? 1 : 0;
        }
        else
        {
            foreach (GameObject go in parts)
            {
                go.SetActive(isOk);
            }
        }
    }
}
