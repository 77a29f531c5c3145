/*
 * Mirrors a feature's boolean value onto a scene object: the GameObject's active state, its
 * BoxCollider's enabled flag or its Button's interactable flag, chosen by type. Awake reads the
 * value once and applies it. Update then polls roughly every 0.1 seconds and reapplies only on
 * change, running the configured actions when the value turns true. In GameObject mode the
 * component also registers with the feature manager, so toggles and loads still reach it while the
 * object is inactive and its Update is not running.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class FeatureChecker : MonoBehaviour, IFeatureToggleObserver
{
    public FeatureRef featureRef = null;
    public GameObject featureObjectRef;
    public EType type = EType.GameObject;
    public List<QuestAction> actions = null;

    private bool _value = false;
    private float _curTime = 0.0f;

    private NUHighlight _highlighter = null;
    private BoxCollider _cachedCollider = null;
    private Button _cachedButton = null;

    private float _nextUpdateTime = 0.1f;

    public enum EType
    {
        GameObject,
        Collider,
        Button
    }

    /// <summary>
    /// Collider and Button modes act only on components that Awake found on this same GameObject.
    /// When none was found, the call does nothing.
    /// </summary>
    void _applyFeatureValue(bool value)
    {
        if (type == EType.GameObject)
        {
            if (featureObjectRef == null)
            {
                featureObjectRef = gameObject;
            }

            featureObjectRef.SetActive(value);
        }
        else if (type == EType.Collider)
        {
            if (_cachedCollider != null)
            {
                _cachedCollider.enabled = value;
            }
        }
        else if (type == EType.Button && _cachedButton != null)
        {
            _cachedButton.interactable = value;
        }
    }

    private void _checkFeature()
    {
        // Comparing against the cached _value means the actions fire once per false-to-true
        // change, not on every poll.
        bool newValue = featureRef.FeatureValue();
        if (_value != newValue)
        {
            _value = newValue;
            _applyFeatureValue(_value);

            if (_value)
            {
                QuestActionList.PerformActionList(actions, null, true);
            }
        }
    }

    [UsedImplicitly]
    void Awake()
    {
        _cachedCollider = GetComponent<BoxCollider>();
        _cachedButton = GetComponent<Button>();

        // Applied before the first Update so the object starts in the right state, without running
        // the actions.
        _value = featureRef.FeatureValue();
        _applyFeatureValue(_value);

        if (type == EType.GameObject)
        {
            if (Game.featureManager != null)
            {
                Game.featureManager.RegisterFeatureObserver(featureRef, this);
            }
        }
    }

    private void _activateHighlighter()
    {
        _highlighter = gameObject.GetComponent<NUHighlight>();
        if (_highlighter == null)
        {
            _highlighter = gameObject.AddComponent<NUHighlight>();
        }
        _highlighter.useCanvasGroup = false;
    }

    [UsedImplicitly]
    void Update()
    {
        _curTime += Time.deltaTime;
        // At 60 frames per second a check runs about every six or seven frames. The timer resets
        // to zero, so leftover time is dropped.
        if (_curTime > _nextUpdateTime)
        {
            _curTime = 0.0f;
            _checkFeature();
        }
    }

    [UsedImplicitly]
    void OnDestroy()
    {
        if (type == EType.GameObject)
        {
            if (Game.featureManager != null)
            {
                Game.featureManager.UnregisterFeatureObserver(featureRef, this);
            }
        }
    }

    #region IFeatureToggleObserver
    /// <summary>
    /// Re-reads through featureRef instead of using the passed value, so the usage check and
    /// default rules of FeatureValue still apply.
    /// </summary>
    public void OnFeatureInit(FeatureRef key, bool value)
    {
        _value = featureRef.FeatureValue();
        _applyFeatureValue(_value);
    }

    /// <summary>
    /// Sets the active state directly whatever the type. This callback is registered only in
    /// GameObject mode.
    /// </summary>
    public void OnFeatureToggled(FeatureRef key, bool newValue)
    {
        if (key.Equals(featureRef))
        {
            if (featureObjectRef == null)
            {
                featureObjectRef = gameObject;
            }

            featureObjectRef.SetActive(newValue);
        }
    }

    #endregion
}
