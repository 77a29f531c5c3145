/*
 * Scene object that mirrors one WMShip. The constructor instantiates the prefab for the ship's
 * type, parents it under the world map water root, and scales and orients it along the ship's
 * direction. Update copies the position with a small direction-dependent offset and writes Alpha
 * into the material colour. Clear destroys the object.
 */
using UnityEngine;

public class WMShipView
{
    public WMShipView(WMShip ship)
    {
        ShipModel = ship;

        WMShipContext context = WMShipManager.Holder.GetContextByType(ship.Type);
        // Falls back to a test prefab when the type has no context or the context has no prefab.
        GameObject pref = (context != null && context.pref != null) ? context.pref : SpecialModifiersGUI.Context.PrefWMShipsTest;

        _transform = Object.Instantiate<GameObject>(pref).transform;

        _transform.SetParent(BaseGameScene<WorldMapScene>.instance.waterObjectRootTr);
        _transform.position = ShipModel.Position;
        _transform.localScale = Vector3.one*WMShipManager.Holder.shipModelScale;
        _renderer = _transform.GetComponent<Renderer>();

        // Rotation is set only here, from the direction at creation time.
        _transform.rotation = Quaternion.LookRotation(ship.Direction);
    }

    public WMShip ShipModel { get; private set; }

    private readonly Transform _transform;
    private readonly Renderer _renderer;

    /// <summary>
    /// The two offsets keep opposite-direction traffic 0.4 apart along z.
    /// </summary>
    private readonly Vector3 _offsetFromHarbor = new Vector3(0, 0, 0.2f);
    private readonly Vector3 _offsetToHarbor = new Vector3(0, 0, -0.2f);

    public void Update()
    {
        if (_transform == null)
        {
            return;
        }

        _transform.position = ShipModel.IsMoveFromHarbor
            ? ShipModel.Position + _offsetFromHarbor
            : ShipModel.Position + _offsetToHarbor;

        _renderer.material.SetColor("_Color", new Color(1, 1, 1, ShipModel.Alpha));
    }

    public void Clear()
    {
        Object.Destroy(_transform.gameObject);
    }
}
