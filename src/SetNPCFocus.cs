/// <summary>
/// Focuses a circle on the NPC of world-map node nodeID; initialization fails unless the node
/// exists and is an NPC town.
/// </summary>
public class SetNPCFocus : SetFocusAction
{
    public int nodeID;
    public float radius = 120;

    WorldMapNode _node;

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
        if (_node == null || !_node.IsNpcTown)
        {
            return false;
        }

        return true;
    }

    protected override bool CompleteActionInternal()
    {
        return true;
    }

    protected override void UpdateInternal(float dt)
    {
        // Lifts the point 0.1 above npcPos and passes 1.25 times the radius, 150 for the default
        // 120.
        if (_node != null)
            focusComponent.Set(_node.npcPos + new UnityEngine.Vector3(0, 0.1f, 0), radius, radius * 1.25f, 1f);
    }
}
