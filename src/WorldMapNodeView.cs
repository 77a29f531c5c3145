/*
 * Shows one world-map node and the NPC standing on it. InitView places the node; for nodes that
 * are not real towns, it also builds a clickable collider with a disabled tooltip at the NPC spot
 * and marks the model dirty. Each frame, Update follows the model position, and CheckNPC rebuilds
 * the NPC view and tooltip while the model is dirty. Hover calls pass on to the NPC view's
 * hoverable component when one exists.
 */
using UnityEngine;

public class WorldMapNodeView : BaseView<WorldMapNode, WorldMapNodeContext>, IHoverable
{
	public GameObject ColliderObj { get; private set; }

    private Vector3 _lastPosition;
    private GameObject _npcViewGo;
    private NUToolTip _toolTip;
    private HoverableComponent _hoverableNPC;

    public void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(transform.position, 0.1f);
    }

    public override void InitView(WorldMapNode model, WorldMapNodeContext context)
    {
        base.InitView(model, context);
        name = "Node " + model.Id;
        // Real towns get the town name appended, e.g. node 5 of a town named X becomes "Node 5
        // (X)".
        if (model.IsRealTown)
            name += " (" + model.Town.Name + ")";

        transform.position = model.Position;
        if (model.IsRealTown)
            transform.eulerAngles = context.eulerAngles;

		if (!Model.IsRealTown)
		{
			ColliderObj = new GameObject("Node " + model.Id + " clickable collider");
            ColliderObj.transform.SetParent(transform, false);
			var box = ColliderObj.gameObject.AddComponent<BoxCollider>();
			box.size = new Vector3(0.4f, 0.6f, 0.4f);
			box.center = new Vector3(0, 0.25f, 0);
			box.gameObject.layer = LayerMask.NameToLayer("Clickable");

			ColliderObj.transform.position = model.npcPos;

			_toolTip = ColliderObj.AddComponent<NUToolTip>();
			_toolTip.enabled = false;

			// Forces the first Update to run CheckNPC, which sets collider visibility and builds
			// the NPC view.
			model.IsDirty = true;
		}
    }

    public void Update()
    {
        if (Model == null)
			return;

        // _lastPosition starts at zero, so the first frame copies any non-zero model position;
        // after that, only real moves touch the transform.
        if (Vector3.SqrMagnitude(_lastPosition - Model.Position) > 0)
        {
            Vector3 position = Model.Position;
            transform.position = position;
            _lastPosition = position;
        }

        CheckNPC();
    }

    private void CheckNPC()
    {
        // Real-town nodes get no collider, so they return here; other nodes only do work after
        // something sets IsDirty.
        if (ColliderObj == null || !Model.IsDirty)
            return;

        Model.IsDirty = false;
        WMNpc npc = Game.wmNpcManager.GetNpcHoldedNode(Model.Id);
        // The collider, and with it clicking and the tooltip, is active only while some NPC holds
        // this node.
        if (!Model.IsRealTown)
            ColliderObj.SetActive(npc != null);

        if (npc == null)
        {
            ClearNpcView();
            return;
        }

        // Any existing view is torn down first, so repeated dirty passes do not stack NPC objects;
        // a new view appears only if the NPC is visible and on the road.
        ClearNpcView();
        if (npc.IsVisibleOnMap && npc.IsOnRoad)
            CreateNpcView();
    }

    private void ClearNpcView()
    {
        _hoverableNPC = null;
        if (_npcViewGo == null)
            return;

        _toolTip.enabled = false;
        Destroy(_npcViewGo);
        _npcViewGo = null;
    }

    private void CreateNpcView()
    {
        WMNpc npc = Game.wmNpcManager.GetNpcHoldedNode(Model.Id);
        if (npc == null || !npc.IsVisibleOnMap)
            return;

        // An empty view path returns before the prefab and the tooltip are set up.
        var path = GetViewUri(npc);
        if (path == string.Empty)
            return;

        GameObject prefab = Preloader.LoadPrefab(path);
        if (prefab != null)
        {
            _npcViewGo = Instantiate(prefab);
            _hoverableNPC = _npcViewGo.GetComponent<HoverableComponent>();
			_npcViewGo.transform.parent = transform;
			_npcViewGo.transform.position = Model.npcPos;
            // Faces the NPC toward the node centre, then zeroes the pitch so it stays upright when
            // the two points differ in height.
            _npcViewGo.transform.forward = transform.position - _npcViewGo.transform.position;

			Vector3 eulerAngles = _npcViewGo.transform.eulerAngles;
			eulerAngles.x = 0;
			_npcViewGo.transform.eulerAngles = eulerAngles;
		}

        if (_toolTip != null && !string.IsNullOrEmpty(npc.toolTip))
        {
            _toolTip.enabled = true;
            _toolTip.text = npc.toolTip.Localize(ELCategory.Tooltip);
            _toolTip.isLocalized = true;
        }
	}

	private string GetViewUri(WMNpc npc)
    {
        return npc.wmNpcView.path;
    }

    protected override void OnDestroyUIInternal()
    {
        transform.parent = null;
        base.OnDestroyUIInternal();
    }

    #region IHoverable

    public void HoverStart(IHoverVisitor visitor)
    {
        if (_hoverableNPC != null)
            _hoverableNPC.HoverStart(visitor);
	}

    public void Hover(IHoverVisitor visitor, InputOptions options)
    {
        if (_hoverableNPC != null)
            _hoverableNPC.Hover(visitor, options);
	}

    public void HoverEnd(IHoverVisitor visitor)
    {
        if (_hoverableNPC != null)
            _hoverableNPC.HoverEnd(visitor);
    }

    #endregion

    protected override void OnDestroyView()
    {
        base.OnDestroyView();
    }
}
