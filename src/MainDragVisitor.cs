/*
 * Drag visitor whose ground altitude is the railroad's vertical offset.
 */
using UnityEngine;

public class MainDragVisitor : BaseDragVisitor
{
    public override float GroundAltitude
    {
        get { return Railroad.RailroadYOffset; }
    }
}
