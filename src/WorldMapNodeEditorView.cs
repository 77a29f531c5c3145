/*
 * Editor-side node of the world map graph: each node keeps outgoing links, each carrying a spline
 * from its position to the child's, and in edit mode it swaps its displayed model whenever the
 * context's view prefab changes. Links count in either direction when checked, so HasChild looks
 * in both nodes' lists, and removal walks every node the world map editor returns.
 */
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;

[ExecuteInEditMode]
[System.Serializable]
public class WorldMapNodeEditorView : MonoBehaviour
{
    public WorldMapNodeEditorContext context;

    private GameObject _cacheViewPref;
    private static Mesh _sharedMesh;
    private static Texture _texture;
    private bool _cacheMeshRendererEnable = false;
    private const float DeltaYPos = 0.5f;
    [HideInInspector]
    public List<NodeLink> nodeLinkList = new List<NodeLink>();

    public void Start()
    {
        // IDs are checked only in edit mode, never while playing.
        if (Application.isPlaying)
            return;
        WorldMapEditor.CheckID(this);
    }

    /// <summary>
    /// If B links to A, A.HasChild(B) is true even though A's own list has no link to B.
    /// </summary>
    public bool HasChild(WorldMapNodeEditorView child)
    {
        foreach (var nodeLink in nodeLinkList)
        {
            if (nodeLink.targetNode == child)
                return true;
        }
        foreach (var nodeLink in child.nodeLinkList)
        {
            if (nodeLink.targetNode == this)
                return true;
        }
        return false;
    }

    public void AddChild(WorldMapNodeEditorView child)
    {
        // The spline takes the positions and ids at the moment of linking and is not updated here
        // when the nodes move.
        nodeLinkList.Add(new NodeLink(child, new Spline(Position, child.Position, context.id, child.context.id)));
    }

    public void RemoveChild(WorldMapNodeEditorView child)
    {
        foreach (var nodeLink in nodeLinkList)
        {
            if (nodeLink.targetNode == child)
            {
                // The loop breaks right after removing, since changing a list during foreach makes
                // the next step throw; only the first matching link is removed.
                nodeLinkList.Remove(nodeLink);
                break;
            }
        }
    }

    public void Remove()
    {
        var nodeArray = WorldMapEditor.GetWMNodeEditorViewArray();
        if (nodeArray == null)
            return;
        foreach (var node in nodeArray)
        {
            if (node == this)
                continue;
            // Drops every link other nodes hold to this one; links held by this node are left as
            // they are.
            node.RemoveChild(this);
        }
    }

    public void Update()
    {
        var tmpViewPref = context.GetViewPrefab(0);

        // Children are rebuilt only when the prefab reference changes, including a change to or
        // from null.
        if (context != null && _cacheViewPref != tmpViewPref) //load model        
        {
            _cacheViewPref = tmpViewPref;

            // Find all direct children of this node.
            Transform[] children = base.transform.gameObject.GetComponentsInChildren<Transform>();
            List<GameObject> childrenList = new List<GameObject>();
            foreach (Transform tran in children)
            {
                // GetComponentsInChildren also returns this transform and grandchildren, so the
                // parent check keeps only direct children.
                if (tran.parent == this.transform)
                {
                    childrenList.Add(tran.gameObject);
                }
            }

            // Destroy all direct children of this node.
            foreach (GameObject tGo in childrenList)
            {
                // DestroyImmediate is needed because this runs in edit mode, where Destroy cannot
                // be used.
                DestroyImmediate(tGo);
            }

            // Load the new view prefab, if any.
            if (_cacheViewPref != null)
            {

                GameObject tGo = Instantiate(_cacheViewPref);
                // The new instance is reset to the node's local origin, zero rotation and unit
                // scale.
                tGo.transform.parent = this.transform;
                tGo.transform.localPosition = Vector3.zero;
                tGo.transform.localEulerAngles = Vector3.zero;
                tGo.transform.localScale = Vector3.one;
            }
        }
    }

    private bool _IsTown
    {
        get
        {
            return context.townHolder != null;
        }
    }
    public void OnDrawGizmos()
    {
    }

    private void DrawDebugText(Vector3 pos, string text, bool isTown)
    {
    }

   
    /// <summary>
    /// Only unlinks the node from the others; the game object itself is not destroyed here.
    /// </summary>
    public void DestroyNode()
    {
        Remove();
    }

    public Vector3 Position
    {
        get
        {
            return transform != null ? transform.position : Vector3.zero;
        }
    }

    private void ShowSimpleNode(bool show)
    {
        if (context.townHolder != null)
            show = false;
    }


}
