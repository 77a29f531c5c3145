/*
 * Handles hover in the station scene, where hovering mostly outlines objects and shows a Speak
 * cursor over characters and buildings that can be talked to. Each HoverStart builds HoverOptions
 * from the shared defaultHoverOptions, sometimes replacing the shader, colour or size, and
 * outlines through OnHoverStart or HoverStartInternal. Each HoverEnd restores the shaders the same
 * way. The person, building and easter-egg end handlers also reset the cursor to Default.
 */
using UnityEngine;

public class StationSceneHoverVisitor : BaseHoverVisitor
{
    public StationSceneHoverVisitor()
    {
    }

    public override void HoverStart(PersonController hoveredActor)
    {
        hoveredActor.View.OnHoverStart();

        // Only non-enemy people are checked, and only when the global person pool exists; Speak
        // requires the pool entry with the same UID to report CanSpeak, otherwise the cursor is
        // left unchanged.
        if (Game.personPool != null && !hoveredActor.Model.IsEnemy)
        {
            var person = Game.personPool.PersonById(hoveredActor.Model.UID);
            if (person != null && person.CanSpeak)
                Singleton<CursorManager>.instance.SetCursor(ECursorType.Speak);
        }

        OnHoverStart(hoveredActor.View.gameObject, defaultHoverOptions);
    }

    public override void HoverEnd(PersonController person)
    {
        person.View.OnHoverEnd();
        Singleton<CursorManager>.instance.SetCursor(ECursorType.Default);
        OnHoverEnd(person.View.gameObject);
    }

    public override void HoverStart(TurretController turretController)
    {
        // Turrets keep the default colours but use the plain outline shader instead of the
        // inverted-fill one.
        var options = new HoverOptions(defaultHoverOptions);
        options.shader = _outlineShader;
        OnHoverStart(turretController.View.gameObject, options);
    }

    public override void HoverEnd(TurretController turretController)
    {
        OnHoverEnd(turretController.View.gameObject);
    }

    public override void HoverStart(BigTurretController turretController)
    {
        var options = new HoverOptions(defaultHoverOptions);
        options.shader = _outlineShader;
        OnHoverStart(turretController.View.gameObject, options);
    }

    public override void HoverEnd(BigTurretController turretController)
    {
        OnHoverEnd(turretController.View.gameObject);
    }

    public override void HoverStart(EconomyItemController item)
    {
        OnHoverStart(item.View.gameObject, defaultHoverOptions);
    }

    public override void HoverEnd(EconomyItemController item)
    {
        OnHoverEnd(item.View.gameObject);
    }

    public override void HoverStart(BigItemController itemController)
    {
        OnHoverStart(itemController.View.gameObject, defaultHoverOptions);
    }

    public override void HoverEnd(BigItemController itemController)
    {
        OnHoverEnd(itemController.View.gameObject);
    }

    public override void HoverStart(ChestController chest)
    {
        OnHoverStart(chest.View.gameObject, defaultHoverOptions);
    }

    public override void HoverEnd(ChestController chest)
    {
        OnHoverEnd(chest.View.gameObject);
    }

    public override void HoverStart(EconomyPileController itemController)
    {
        OnHoverStart(itemController.View.gameObject, defaultHoverOptions);
    }

    public override void HoverEnd(EconomyPileController itemController)
    {
        OnHoverEnd(itemController.View.gameObject);
    }
    
    /// <summary>
    /// A carriage and the carriage it contains are outlined together. Renderers from both views go
    /// into one list so that a single HoverStartInternal call saves all their shaders; a second
    /// call would clear the first set.
    /// </summary>
    public override void HoverStart(StationCarriageController carriage)
    {
        var renderers = new System.Collections.Generic.List<Renderer>();
        var skinnedMeshRenderers = carriage.View.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
        var meshRenderers = carriage.View.gameObject.GetComponentsInChildren<MeshRenderer>();
        renderers.AddRange(skinnedMeshRenderers);
        renderers.AddRange(meshRenderers);

        if (carriage.Model.ContainableCarriage != null)
        {
            var view = StationCarriageViewManager.Instance.GetViewByModel(carriage.Model.ContainableCarriage);
            if (view != null)
            {
                skinnedMeshRenderers = view.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
                meshRenderers = view.gameObject.GetComponentsInChildren<MeshRenderer>();
                renderers.AddRange(skinnedMeshRenderers);
                renderers.AddRange(meshRenderers);
            }
        }
        
        BaseHoverVisitor.HoverStartInternal(renderers, BaseHoverVisitor.defaultHoverOptions);
    }

    /// <summary>
    /// Rebuilds the same combined list so that the contained carriage's renderers get their shaders
    /// back along with the outer carriage's.
    /// </summary>
    public override void HoverEnd(StationCarriageController carriage)
    {
        var renderers = new System.Collections.Generic.List<Renderer>();
        var skinnedMeshRenderers = carriage.View.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
        var meshRenderers = carriage.View.gameObject.GetComponentsInChildren<MeshRenderer>();
        renderers.AddRange(skinnedMeshRenderers);
        renderers.AddRange(meshRenderers);

        if (carriage.Model.ContainableCarriage != null)
        {
            var view = StationCarriageViewManager.Instance.GetViewByModel(carriage.Model.ContainableCarriage);
            if (view != null)
            {
                skinnedMeshRenderers = view.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
                meshRenderers = view.gameObject.GetComponentsInChildren<MeshRenderer>();
                renderers.AddRange(skinnedMeshRenderers);
                renderers.AddRange(meshRenderers);
            }
        }


        BaseHoverVisitor.HoverEndInternal(renderers);
    }

    public override void HoverStart(Building building)
    {
        // Depot and Market buildings get the outline but no Speak cursor.
        if (building.type != ETownBuilding.Depot && building.type != ETownBuilding.Market)
            Singleton<CursorManager>.instance.SetCursor(ECursorType.Speak);
        var options = new HoverOptions(defaultHoverOptions);
        // Yellow (1, 0.92, 0.016, 1) times 0.8 gives about (0.8, 0.74, 0.013, 0.8), alpha
        // included.
        options.outlineColor = Color.yellow * 0.8f;
        options.shader = _outlineShader;
        OnHoverStart(building.gameObject, options);
    }

    public override void HoverEnd(Building building)
    {
        Singleton<CursorManager>.instance.SetCursor(ECursorType.Default);
        OnHoverEnd(building.gameObject);
    }

    public override void HoverStart(CharacterLobbyView person)
    {
        // Lobby characters keep the inverted-fill shader and size from the defaults.
        var options = new HoverOptions(defaultHoverOptions);
        options.outlineColor = Color.green * 0.8f;
        OnHoverStart(person.gameObject, options);
    }

    public override void HoverEnd(CharacterLobbyView person)
    {
        OnHoverEnd(person.gameObject);
    }

    public override void HoverStart(EasterEgg easterEgg)
    {
        // Full-alpha green and a 0.003 width, thicker than OutlineSize's 0.0025, make this outline
        // stronger than the others in this class.
        var options = new HoverOptions(defaultHoverOptions);
        options.outlineColor = Color.green;
        options.shader = _outlineShader;
        options.outlineSize = 0.003f;
        OnHoverStart(easterEgg.gameObject, options);
    }

    public override void HoverEnd(EasterEgg easterEgg)
    {
        // Resets the cursor although HoverStart for easter eggs never sets one.
        Singleton<CursorManager>.instance.SetCursor(ECursorType.Default);
        OnHoverEnd(easterEgg.gameObject);
    }
}
