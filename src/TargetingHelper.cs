/*
 * Draws the targeting display for the TargetingViewData last passed to SetData. Awake stores the
 * component as the static Instance, instantiates the sphere prefab, and reads the line material
 * and four colours from SpecialModifiersCharacter.Context. While data is set, each OnRenderObject
 * call tints the line material and the sphere's renderers by the inRange flag. It also places and
 * scales the sphere and draws the point list as GL line segments. With no data the sphere is
 * hidden.
 */
using System.Collections.Generic;
using UnityEngine;

public class TargetingHelper : MonoBehaviour {
    private const string SpherePath = "Database/System/Weapons/SphereHolder";
    private TargetingViewData _targetData;
    private GameObject _sphere;
    private static TargetingHelper _instance;

    private Material _lineMaterial;
    private Color _inRangeColor;
    private Color _outRangeColor;

    private Color _inRangeTargetColor;
    private Color _outRangeTargetColor;


    public static TargetingHelper Instance {
        get { return _instance; }
    }

    private void Awake() {
        _instance = this;
        _sphere = Instantiate(Preloader.LoadGameObject(SpherePath, false));

        _lineMaterial = SpecialModifiersCharacter.Context.lineMaterial;
        _inRangeColor = SpecialModifiersCharacter.Context.inRangeColor;
        _outRangeColor = SpecialModifiersCharacter.Context.outRangeColor;
        _inRangeTargetColor = SpecialModifiersCharacter.Context.inRangeTargetColor;
        _outRangeTargetColor = SpecialModifiersCharacter.Context.outRangeTargetColor;
    }

    public void SetData(TargetingViewData data) {
        _targetData = data;
    }

    private void OnRenderObject() {
        if (_targetData != null) {
            _lineMaterial.SetColor("_EmissionColor", _targetData.inRange ? _inRangeColor : _outRangeColor);
            
            _sphere.SetActive(true);
            _sphere.transform.position = _targetData.spherePosition;
            // E.g. a scaleFactor of 1.5 gives a uniform scale of 3.
            _sphere.transform.localScale = Vector3.one * _targetData.scaleFactor * 2;

            var renderers = _sphere.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renderers.Length; i++) {
                // Renderer.material gives each renderer its own material instance, so the tint
                // does not alter the shared asset.
                renderers[i].material.color = _targetData.inRange ? 
                    _inRangeTargetColor : _outRangeTargetColor;
            }
            
            
            if (_targetData.points.Count > 0) {
                // SetPass makes the line material current for the immediate-mode lines. n points
                // draw n-1 segments, each joining consecutive points.
                _lineMaterial.SetPass(0);
                GL.Begin(GL.LINES);
                for (var i = 1; i < _targetData.points.Count; ++i) {
                    GL.Vertex(_targetData.points[i - 1]);
                    GL.Vertex(_targetData.points[i]);
                }
                GL.End();
            }
        } else if (_sphere != null) {
            _sphere.SetActive(false);
        }
    }
}


public class TargetingViewData {
    public List<Vector3> points;
    public Vector3 spherePosition;
    public bool inRange;
    public float scaleFactor;

    public TargetingViewData() {
        points = new List<Vector3>();
    }

    public void Clear() {
        points.Clear();
        // Resets the scale to 1 but leaves spherePosition and inRange as they were.
        scaleFactor = 1;
    }
}
