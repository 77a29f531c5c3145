/*
 * Supplies an empty handler for every hoverable kind, plus the shared machinery that swaps
 * renderer shaders to draw outlines and later puts them back. OnHoverStart and OnHoverEnd gather a
 * GameObject's skinned and mesh renderers and pass them on. HoverStartInternal records each
 * renderer's original shaders in the static _savedShaders map, then applies the hover shader and
 * colours. HoverEndInternal puts those shaders back and empties the map. The map is static and
 * cleared at every start, so only one hover is tracked at a time across all visitors. A start must
 * be followed by its end, or by RestoreShaders, before the next start, or the earlier originals
 * cannot be restored.
 */
using System.Collections.Generic;
using UnityEngine;

public class BaseHoverVisitor : IHoverVisitor
{
    /// <summary>
    /// Written to each material's _OutlineSize; the fill variant below is slightly thinner and used
    /// with the inverted-fill shader.
    /// </summary>
    public const float OutlineSize = 0.0025f;
    protected const float OutlineFillSize = 0.002f;

    /// <summary>
    /// Looked up by name in every constructor; Shader.Find returns null when the shader is not
    /// included in the build.
    /// </summary>
    protected Shader _outlineShader;
    protected Shader _outlineInvFillShader;

    /// <summary>
    /// Original shaders per renderer, stored in material order so HoverEndInternal can restore them
    /// by index.
    /// </summary>
    protected static Dictionary<Renderer, List<Shader>> _savedShaders;

    /// <summary>
    /// Static but rebuilt by every constructor, using the inverted-fill shader that the
    /// constructing visitor just looked up.
    /// </summary>
    public static HoverOptions defaultHoverOptions;

    public BaseHoverVisitor()
    {
        _outlineShader = Shader.Find("Custom/Outline3");
        _outlineInvFillShader = Shader.Find("Custom/Outline4");

        // Every visitor construction replaces the shared map, so creating a visitor while a hover
        // is active drops the shaders saved for that hover.
        _savedShaders = new Dictionary<Renderer, List<Shader>>();
        defaultHoverOptions = new HoverOptions(Color.white, Color.green * 0.8f, _outlineInvFillShader, OutlineSize);
    }
    /// <summary>
    /// LayerMask.NameToLayer returns -1 when no such layer is defined; no GameObject sits on layer
    /// -1, so in that case the layer check never skips a renderer.
    /// </summary>
    private static readonly int NonHoverableLayer = LayerMask.NameToLayer("skipHoverable");

    /// <summary>
    /// This and the hook methods below are empty defaults, so a target type a visitor does not
    /// override gets no feedback at all.
    /// </summary>
    public virtual void OnEnter()
    {
    }

    public virtual void OnExit()
    {
    }

    public virtual void Reset()
    {
    }

    public virtual void HoverStart(PersonController person)
    {
    }

    public virtual void Hover(PersonController person)
    {
    }

    public virtual void HoverEnd(PersonController person)
    {
    }

    public virtual void HoverStart(TransportController transport)
    {
    }

    public virtual void Hover(TransportController transport)
    {
    }

    public virtual void HoverEnd(TransportController transport)
    {
    }

    public virtual void HoverStart(FixPointController fixPointController)
    {
    }

    public virtual void Hover(FixPointController fixPointController)
    {
    }

    public virtual void HoverEnd(FixPointController fixPointController)
    {
    }

    public virtual void HoverStart(FireController fireController)
    {
    }

    public virtual void Hover(FireController fireController)
    {
    }

    public virtual void HoverEnd(FireController fireController)
    {
    }

    public virtual void HoverStart(TenderController tenderController)
    {
    }

    public virtual void Hover(TenderController tenderController)
    {
    }

    public virtual void HoverEnd(TenderController tenderController)
    {
    }

    public virtual void HoverStart(StationCarriageController carriage)
    {
    }

    public virtual void Hover(StationCarriageController carriage)
    {
    }

    public virtual void HoverEnd(StationCarriageController carriage)
    {
    }

    public virtual void HoverStart(TurretController turret)
    {
    }

    public virtual void Hover(TurretController turret)
    {
    }

    public virtual void HoverEnd(TurretController turret)
    {
    }

    public virtual void HoverStart(BigTurretController turret)
    {
    }

    public virtual void Hover(BigTurretController turret)
    {
    }

    public virtual void HoverEnd(BigTurretController turret)
    {
    }

    public virtual void HoverStart(TacticalPointController tacticalPoint)
    {
    }

    public virtual void Hover(TacticalPointController tacticalPoint)
    {
    }

    public virtual void HoverEnd(TacticalPointController tacticalPoint)
    {
    }

    public virtual void HoverStart(CharacterLobbyView person)
    {
    }

    public virtual void Hover(CharacterLobbyView person)
    {
    }

    public virtual void HoverEnd(CharacterLobbyView person)
    {
    }

    public virtual void HoverStart(EconomyItemController itemController)
    {
    }

    public virtual void Hover(EconomyItemController itemController)
    {
    }

    public virtual void HoverEnd(EconomyItemController itemController)
    {
    }

    public virtual void HoverStart(BigItemController itemController)
    {
    }

    public virtual void Hover(BigItemController itemController)
    {
    }

    public virtual void HoverEnd(BigItemController itemController)
    {
    }

    public virtual void HoverStart(EconomyPileController itemController)
    {
    }

    public virtual void Hover(EconomyPileController itemController)
    {
    }

    public virtual void HoverEnd(EconomyPileController itemController)
    {
    }

    public virtual void HoverStart(ChestController itemController)
    {
    }

    public virtual void Hover(ChestController itemController)
    {
    }

    public virtual void HoverEnd(ChestController itemController)
    {
    }

    public virtual void HoverStart(Ground ground)
    {
    }

    public virtual void Hover(Ground ground)
    {
    }

    public virtual void HoverEnd(Ground ground)
    {
    }

    public virtual void HoverStart(Building building)
    {
    }

    public virtual void Hover(Building building)
    {
    }

    public virtual void HoverEnd(Building building)
    {
    }

    /// <summary>
    /// Generic path for components that carry their own renderer list and options; the end path
    /// also calls hoverable.Restore after the shaders are put back.
    /// </summary>
    public virtual void HoverStart(HoverableComponent hoverable, List<Renderer> renderers, HoverOptions options)
    {
        HoverStartInternal(renderers, options);
    }

    public virtual void HoverEnd(HoverableComponent hoverable, List<Renderer> renderers)
    {
        HoverEndInternal(renderers);
        hoverable.Restore();
    }

    public virtual void HoverStart(WorldMapTownController worldMapTownController)
    {
    }

    public virtual void Hover(WorldMapTownController worldMapTownController)
    {
    }

    public virtual void HoverEnd(WorldMapTownController worldMapTownController)
    {
    }
    
    public virtual void HoverStart(HealZoneSlotCellInfo cellInfo)
    {
    }

    public virtual void Hover(HealZoneSlotCellInfo cellInfo)
    {
    }

    public virtual void HoverEnd(HealZoneSlotCellInfo cellInfo)
    {
    }

    public virtual void HoverStart(CarriageCellInfo cellInfo)
    {
    }

    public virtual void Hover(CarriageCellInfo cellInfo)
    {
    }

    public virtual void HoverEnd(CarriageCellInfo cellInfo)
    {
    }

    public virtual void HoverStart(HealZoneController healZone)
    {
    }

    public virtual void Hover(HealZoneController healZone)
    {
    }

    public virtual void HoverEnd(HealZoneController healZone)
    {
    }

    public virtual void Hover(HoverableComponent hoverable, List<Renderer> renderers, HoverOptions options)
    {
    }

    public virtual void HoverStart(WorldMapNodeController worldMapNodeController)
    {
    }

    public virtual void Hover(WorldMapNodeController worldMapNodeController)
    {
    }

    public virtual void HoverEnd(WorldMapNodeController worldMapNodeController)
    {
    }

    public virtual void HoverStart(EasterEgg easterEgg)
    {
    }

    public virtual void Hover(EasterEgg easterEgg)
    {
    }

    public virtual void HoverEnd(EasterEgg easterEgg)
    {
    }

    protected void OnHoverStart(GameObject gameObject, HoverOptions hoverOptions)
    {
        // Skinned renderers come first, then mesh renderers; GetComponentsInChildren includes the
        // object itself but by default skips inactive children.
        var renderers = new List<Renderer>();
        var skinnedMeshRenderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
        var meshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
        renderers.AddRange(skinnedMeshRenderers);
        renderers.AddRange(meshRenderers);
        // An object without renderers is skipped entirely, leaving _savedShaders as it was, since
        // HoverStartInternal would otherwise clear it.
        if (renderers.Count > 0)
        {
            HoverStartInternal(renderers, hoverOptions);
        }
    }

    protected void OnHoverEnd(GameObject gameObject)
    {
        var renderers = new List<Renderer>();
        var skinnedMeshRenderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
        renderers.AddRange(skinnedMeshRenderers);
        var meshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
        renderers.AddRange(meshRenderers);
        if (renderers.Count > 0)
        {
            HoverEndInternal(renderers);
        }
    }

    protected static void HoverStartInternal(List<Renderer> renderers, HoverOptions hoverOptions)
    {
        // Clearing first means the map describes only the renderers of the current hover.
        _savedShaders.Clear();
        for (var i = 0; i < renderers.Count; i++)
        {
            var renderer = renderers[i];
            // Markers, selection visuals, shadows, grid markers and renderers on the skip layer
            // keep their own look, so they are neither saved nor changed.
            if (renderer.gameObject.layer == NonHoverableLayer ||
                renderer.material.name.Contains("SelectionMaterial") || renderer.gameObject.name.Contains("ActorMarker")
                || renderer.gameObject.name.Equals("SelectionMarker") ||
                renderer.gameObject.name.ToLower().Contains("shadow") ||
                renderer.material.name.ToLower().Contains("shadow") ||
                renderer.gameObject.name.ToLower().Contains("gridmarker"))
            {
                continue;
            }

            // A renderer that appears twice in the list is saved only on its first occurrence; by
            // the second, its materials already carry the hover shader, and saving again would
            // record that shader as the original.
            if (!_savedShaders.ContainsKey(renderer))
            {
                var shaders = new List<Shader>();
                foreach (var material in renderer.materials)
                    shaders.Add(material.shader);
                _savedShaders.Add(renderer, shaders);
            }

            // Every material of the renderer gets the same shader and the three property values
            // that the outline shaders read by name.
            foreach (var material in renderer.materials)
            {
                material.shader = hoverOptions.shader;
                material.SetColor("_MainColor", hoverOptions.mainColor);
                material.SetColor("_OutlineColor", hoverOptions.outlineColor);
                material.SetFloat("_OutlineSize", hoverOptions.outlineSize);
            }
        }
    }

    protected static void HoverEndInternal(List<Renderer> renderers)
    {
        for (var i = 0; i < renderers.Count; i++)
        {
            var renderer = renderers[i];
            // Renderers matching this skip test are left as they are; the others are restored only
            // if the map holds an entry for them.
            if (renderer.gameObject.layer == NonHoverableLayer ||
                renderer.material.name.Contains("SelectionMaterial") || renderer.gameObject.name.Contains("ActorMarker")
                || renderer.gameObject.name.ToLower().Equals("selection") ||
                renderer.gameObject.name.ToLower().Contains("shadow") ||
                renderer.material.name.ToLower().Contains("shadow") ||
                renderer.gameObject.name.ToLower().Contains("gridmarker"))
            {
                continue;
            }

            if (_savedShaders.ContainsKey(renderer))
            {
                // Restoration goes by material index, so the renderer must still have as many
                // materials as when its shaders were saved.
                for (var j = 0; j < renderer.materials.Length; j++)
                {
                    renderer.materials[j].shader = _savedShaders[renderer][j];
                }
            }
        }

        // Pairs with the clear in HoverStartInternal, so a second HoverEndInternal finds nothing
        // to restore.
        _savedShaders.Clear();
    }

    /// <summary>
    /// Unlike HoverEndInternal, this needs no renderer list and applies no skip test; it restores
    /// every saved renderer and then empties the map.
    /// </summary>
    public static void RestoreShaders()
    {
        foreach (var el in _savedShaders)
        {
            var renderer = el.Key;
            for (var i = 0; i < renderer.materials.Length; i++)
            {
                renderer.materials[i].shader = _savedShaders[renderer][i];
            }
        }

        _savedShaders.Clear();
    }
}
