/*
 * Highlights world-map towns on hover. It moves one projector node onto the hovered town and sizes
 * it from the town's Highlighting component, and hover end hides it again. MakeHighlighted always
 * calls GetProjectorNode first, which sets _projector before it is used.
 */
using UnityEngine;

public class WorldMapSceneHoverVisitor : BaseHoverVisitor {
    /// <summary>
    /// Static, so the material is loaded from Resources once and shared by all instances of this
    /// visitor.
    /// </summary>
    private static Material _highlightMaterial = null;
    private GameObject _projectorNode = null;
    private Projector _projector = null;

    private GameObject GetProjectorNode() {
        // On first use, looks up an existing node by name and reuses its Projector, so separate
        // visitor instances share one node. If none exists, it creates one and parents it to the
        // scene root.
        if (_projectorNode == null) {
            _projectorNode = GameObject.Find("WorldMapProjectorNode");
            if (_projectorNode == null) {
                _projectorNode = new GameObject("WorldMapProjectorNode");
                if (_highlightMaterial == null) {
                    _highlightMaterial = Resources.Load("HoverHighlighter/ProjectorLightMaterial", typeof(Material)) as Material;
                }
                // Rotating 90 degrees about X turns the projector's forward axis downward onto the
                // map. It starts orthographic, with zero size and disabled, until a town is
                // hovered.
                _projectorNode.transform.Rotate(90, 0, 0);
                _projector = _projectorNode.AddComponent<Projector>();
                _projector.orthographic = true;
                _projector.orthographicSize = 0;
                _projector.material = _highlightMaterial;
                _projector.enabled = false;
                // Zero excludes no layers until a hovered town supplies its own mask.
                _projector.ignoreLayers = 0;
                _projectorNode.transform.parent = WorldMapScene.instance.sceneObjectRootTr;
            } else {
                _projector = _projectorNode.GetComponent<Projector>();
            }
        }

        return _projectorNode;
    }

    public override void HoverStart(WorldMapTownController worldMapTownController) {
        MakeHighlighted(worldMapTownController.View.gameObject);
    }

    public override void HoverEnd(WorldMapTownController worldMapTownController) {
        MakeHighlighted(null);
    }

    private void MakeHighlighted(GameObject go) {
        GameObject projectorNode = GetProjectorNode();
        if (go != null) {
            Highlighting highlightingComponent = go.GetComponent<Highlighting>();
            if (highlightingComponent != null) {
                // With worldPositionStays false, the Highlighting place value is used as a local
                // offset from that component's transform.
                projectorNode.transform.SetParent(highlightingComponent.transform, false);
                projectorNode.transform.localPosition = highlightingComponent.place;
                _projector.orthographicSize = highlightingComponent.size;
                _projector.ignoreLayers = highlightingComponent.ignoreMask.value;
                _projector.enabled = true;
            } else {
                // A town without a Highlighting component gets no highlight, and the node goes
                // back under the scene root.
                projectorNode.transform.SetParent(WorldMapScene.instance.sceneObjectRootTr, false);
                _projector.enabled = false;
            }
        } else {
            // Hover end returns the node to the scene root and disables the projector, so no town
            // stays highlighted.
            projectorNode.transform.SetParent(WorldMapScene.instance.sceneObjectRootTr, false);
            _projector.enabled = false;
        }
    }
}
