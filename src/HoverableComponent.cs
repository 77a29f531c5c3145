/*
 * Applies hover highlighting to a list of renderers through a hover visitor and keeps each
 * renderer's original shader. The shaders are saved once, on the first Init from Start or the
 * Enabled setter. Restore writes them back by list position.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public struct HoverOptions {
    public Color mainColor;
    public Color outlineColor;
    public Shader shader;
    public float outlineSize;

    public HoverOptions(Color hoverMainColor, Color hoverOutlineColor, Shader hoverShader, float lineSize) {
        mainColor = hoverMainColor;
        outlineColor = hoverOutlineColor;
        outlineSize = lineSize;
        shader = hoverShader;
    }

    public HoverOptions(HoverOptions reference) {
        mainColor = reference.mainColor;
        outlineColor = reference.outlineColor;
        shader = reference.shader;
        outlineSize = reference.outlineSize;
    }
}

public class HoverableComponent : MonoBehaviour, IHoverable
{
    public HoverOptions onHoverOptions = new HoverOptions(); 
    public List<Renderer> rendererList;
    private List<Shader> _savedShaders;
    private bool _inited = false;
    private bool _enabled = false;

    void Start() {
        Init();
    }

    public bool Enabled {
        get {
            return _enabled;
        }
        set {
            // Every change runs Init and then Restore before storing the value, so the original
            // shaders come back whether the component is being turned on or off.
            Init();
            Restore();
            _enabled = value;
        }
    }
    public void Init() {
        // Runs its body only once. It also sets the component enabled, so Enabled reads false
        // until Init has run.
        if (!_inited) {
            _enabled = true;
            _inited = true;
            _savedShaders = new List<Shader>();
            foreach (Renderer renderer in rendererList) {
                _savedShaders.Add(renderer.material.shader);
            }
        }
    }

    #region Implementation: IHoverable
    public void HoverStart(IHoverVisitor visitor)
    {
        if (Enabled) {
            visitor.HoverStart(this, rendererList, onHoverOptions);
        } else {
            // When disabled, a hover start only puts the saved shaders back, and the visitor is
            // not called.
            Restore();
        }
    }
    public void Hover(IHoverVisitor visitor, InputOptions options){
        visitor.Hover(this, rendererList, onHoverOptions);
    }
    public void HoverEnd(IHoverVisitor visitor)
    {
        visitor.HoverEnd(this, rendererList);
    }
    #endregion

    public void Restore() {
        // Shaders are matched by index, so rendererList must keep the order and length it had when
        // Init ran.
        int count = 0;
        foreach (Renderer renderer in rendererList) {
            renderer.material.shader = _savedShaders[count++];
        }
    }

}
