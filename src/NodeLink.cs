/*
 * Serializable pairing of a WorldMapNodeEditorView target with a Spline, both set once by the
 * constructor.
 */
using System;


[Serializable]
public class NodeLink
{
    public WorldMapNodeEditorView targetNode;
    public Spline spline;

    public NodeLink(WorldMapNodeEditorView targetNode, Spline spline)
    {
        this.targetNode = targetNode;
        this.spline = spline;
    }
}
