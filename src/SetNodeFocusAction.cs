/// <summary>
/// Focuses a width-by-height box at world-map node nodeID, shifted by offset; initialization fails
/// only when the node is not found.
/// </summary>
public class SetNodeFocusAction : SetFocusAction
{
    public int nodeID;
    public UnityEngine.Vector3 offset;
    public int width = 600;
    public int height = 600;


    private WorldMapNode _node;

    public override GameActionType Actiontype
    {
        get
        {
            return GameActionType.UIAction;
        }
    }

    protected override bool InitializeFocusComponent()
    {
        _node = Game.wmNodeManager.GetNode(nodeID);
        return _node != null;
    }

    protected override bool CompleteActionInternal()
    {
        return true;
    }

    protected override void UpdateInternal(float dt)
    {
        if (_node != null)
        {
            // Placed again every frame, so the box follows the node's current Position.
            focusComponent.Set(_node.Position + offset, width, height, 1f);
        }
    }
}
