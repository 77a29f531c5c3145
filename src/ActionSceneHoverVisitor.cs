/*
 * Turns mouse hover over action-scene objects into cursor changes, outline highlights and a
 * hit-chance panel, all driven by the actor held in
 * SelectionVisitorHolder.CurrentSelectionVisitor. Each HoverStart overload picks a cursor from
 * what the selected actor can do to the target. Most of them also outline the target through the
 * base class's OnHoverStart, which saves the original shaders first. The matching HoverEnd undoes
 * what its start did: it resets the cursor, hides the hit panel and restores shaders through
 * OnHoverEnd. DrawHitPanel is static and shared by the person, transport and tactical-point
 * handlers, whose end handlers hide the panel by passing nulls.
 */
using UnityEngine;

public class ActionSceneHoverVisitor : BaseHoverVisitor
{
    public ActionSceneHoverVisitor()
    {
    }

    /// <summary>
    /// Virtual so a subclass can show a different cursor for attack targets; every attack branch in
    /// this class goes through this method rather than setting ECursorType.Enemy directly.
    /// </summary>
    protected virtual void SetAttackCursor()
    {
        Singleton<CursorManager>.instance.SetCursor(ECursorType.Enemy);
    }

    /// <summary>
    /// With a selected actor, an enemy shows the attack cursor if the actor has a ranged weapon, or
    /// a melee weapon while that enemy is connected to a carriage. An ally other than the actor
    /// shows Heal when HealSkill.CanHeal allows it. Other cases get Default, except an enemy the
    /// actor cannot attack, which leaves the cursor as it was.
    /// </summary>
    public override void HoverStart(PersonController hoveredActor)
    {
        hoveredActor.View.OnHoverStart();

        if (SelectionVisitorHolder.CurrentSelectionVisitor != null)
        {
            var selectedController = SelectionVisitorHolder.CurrentSelectionVisitor.Actor;
            if (selectedController != null)
            {
                if (hoveredActor.Model.IsEnemy)
                {
                    // The panel depends only on the ranged weapon, so a melee-only actor gets the
                    // attack cursor below but no hit panel.
                    if (selectedController.Model.RangedWeapon != null)
                    {
                        DrawHitPanel(selectedController.Model, hoveredActor);
                    }

                    if (selectedController.Model.RangedWeapon != null ||
                        (hoveredActor.Model.IsConnectedToCarriage && selectedController.Model.MeleeWeapon != null))
                    {
                        SetAttackCursor();
                    }
                }
                else if (selectedController.Model != hoveredActor.Model &&
                         selectedController.Model.HealSkill.CanHeal(hoveredActor.Model))
                {
                    Singleton<CursorManager>.instance.SetCursor(ECursorType.Heal);
                }
                else
                {
                    Singleton<CursorManager>.instance.SetCursor(ECursorType.Default);
                }
            }
            else
            {
                Singleton<CursorManager>.instance.SetCursor(ECursorType.Default);
            }
        }
        else
        {
            Singleton<CursorManager>.instance.SetCursor(ECursorType.Default);
        }

        // Multiplying a Color scales alpha too, so red * 0.8 becomes (0.8, 0, 0, 0.8) and green *
        // 0.8 becomes (0, 0.8, 0, 0.8).
        var hoverColor = hoveredActor.Model.IsEnemy ? Color.red : Color.green;
        hoverColor *= 0.8f;
        // People use the inverted-fill shader with the thinner OutlineFillSize, 0.002 against
        // 0.0025 for OutlineSize.
        var options = new HoverOptions
        {
            mainColor = Color.white,
            outlineColor = hoverColor,
            shader = _outlineInvFillShader,
            outlineSize = OutlineFillSize
        };
        OnHoverStart(hoveredActor.View.gameObject, options);
    }

    public override void HoverEnd(PersonController person)
    {
        person.View.OnHoverEnd();
        // Passing nulls makes DrawHitPanel hide the panel, whether or not one was shown for this
        // person.
        DrawHitPanel(null, null);
        Singleton<CursorManager>.instance.SetCursor(ECursorType.Default);
        OnHoverEnd(person.View.gameObject);
    }

    public override void HoverStart(TransportController transportController)
    {
        // Only actors with a ranged weapon react to transports, with the attack cursor and a hit
        // panel; no outline is applied, so HoverEnd has no shaders to restore.
        var selectedController = SelectionVisitorHolder.CurrentSelectionVisitor.Actor;
        if (selectedController != null && selectedController.Model.RangedWeapon != null)
        {
            SetAttackCursor();
            DrawHitPanel(selectedController.Model, transportController);
        }
    }

    public override void HoverEnd(TransportController transportController)
    {
        Singleton<CursorManager>.instance.SetCursor(ECursorType.Default);
        DrawHitPanel(null, null);
    }


    public override void HoverStart(FixPointController fixPointController)
    {
        var controller = SelectionVisitorHolder.CurrentSelectionVisitor.Actor;
        // The fix cursor needs both FixSkill.CanFix for this point and repair kit HP above zero; a
        // RepairKitHp of 0 falls back to Default.
        if (controller != null && controller.Model.FixSkill.CanFix(fixPointController.Model) &&
            controller.Model.RepairKitHp > 0)
        {
            Singleton<CursorManager>.instance.SetCursor(ECursorType.FixPoint);
        }
        else
        {
            Singleton<CursorManager>.instance.SetCursor(ECursorType.Default);
        }
    }

    public override void HoverEnd(FixPointController fixPointController)
    {
        Singleton<CursorManager>.instance.SetCursor(ECursorType.Default);
    }

    public override void HoverStart(FireController fireController)
    {
        var controller = SelectionVisitorHolder.CurrentSelectionVisitor.Actor;
        // Any selected actor gets the Water cursor; no skill or item is checked here.
        if (controller != null)
        {
            Singleton<CursorManager>.instance.SetCursor(ECursorType.Water);
        }
        else
        {
            Singleton<CursorManager>.instance.SetCursor(ECursorType.Default);
        }
    }

    public override void HoverEnd(FireController fireController)
    {
        Singleton<CursorManager>.instance.SetCursor(ECursorType.Default);
    }

    public override void HoverStart(TenderController tenderController)
    {
        var controller = SelectionVisitorHolder.CurrentSelectionVisitor.Actor;
        // Without a selected actor the cursor is left unchanged, but the tender is still outlined
        // with the default options.
        if (controller != null)
        {
            Singleton<CursorManager>.instance.SetCursor(ECursorType.Coal);
        }

        OnHoverStart(tenderController.View.gameObject, defaultHoverOptions);
    }

    public override void HoverEnd(TenderController tenderController)
    {
        Singleton<CursorManager>.instance.SetCursor(ECursorType.Default);
        OnHoverEnd(tenderController.View.gameObject);
    }

    public override void HoverStart(TurretController turretController)
    {
        // Green (0, 1, 0) lerped halfway to gray (0.5, 0.5, 0.5) gives (0.25, 0.75, 0.25). Yellow
        // gives about (0.75, 0.71, 0.26). The result is a muted outline that still tells a turret
        // that can shoot from one that cannot.
        var color = turretController.Model.IsAbleToShoot() ? Color.green : Color.yellow;
        color = Color.Lerp(color, Color.gray, 0.5f);

        var options = new HoverOptions
        {
            mainColor = Color.white,
            outlineColor = color,
            shader = _outlineShader,
            outlineSize = OutlineSize
        };
        OnHoverStart(turretController.View.gameObject, options);

        var controller = SelectionVisitorHolder.CurrentSelectionVisitor.Actor;
        if (controller != null)
        {
            // An actor already among this turret's operators keeps the Default cursor, and any
            // other selected actor sees Disabled; with no selection the cursor is not touched.
            var cursor = turretController.Operators.Contains(controller) ? ECursorType.Default : ECursorType.Disabled;
            Singleton<CursorManager>.instance.SetCursor(cursor);
        }
    }

    public override void HoverEnd(TurretController turretController)
    {
        OnHoverEnd(turretController.View.gameObject);
        Singleton<CursorManager>.instance.SetCursor(ECursorType.Default);
    }

    public override void HoverStart(TacticalPointController tacticalPoint)
    {
        var selectedController = SelectionVisitorHolder.CurrentSelectionVisitor.Actor;
        if (selectedController != null)
        {
            if (selectedController.Model.RangedWeapon != null)
            {
                DrawHitPanel(selectedController.Model, tacticalPoint);
                SetAttackCursor();
            }
        }


        // The tactical point is outlined in red whether or not the actor can shoot it; white * 0.9
        // also lowers the main colour's alpha to 0.9.
        var options = new HoverOptions
        {
            mainColor = Color.white * 0.9f,
            outlineColor = Color.red * 0.8f,
            shader = _outlineShader,
            outlineSize = OutlineSize
        };
        OnHoverStart(tacticalPoint.View.gameObject, options);
    }

    public override void HoverEnd(TacticalPointController tacticalPoint)
    {
        Singleton<CursorManager>.instance.SetCursor(ECursorType.Default);
        DrawHitPanel(null, null);
        OnHoverEnd(tacticalPoint.View.gameObject);
    }

    public override void HoverStart(HealZoneController healZoneController)
    {
        var controller = SelectionVisitorHolder.CurrentSelectionVisitor.Actor;
        // Heal cursor only for a wounded actor (Hp below BaseHp) that is not an enemy, while the
        // zone's RelativeRepairKitHp is above zero; otherwise the cursor stays as it was.
        if (controller != null && controller.Model.Hp < controller.Model.BaseHp && !controller.Model.IsEnemy &&
            healZoneController.Model.RelativeRepairKitHp > 0)
        {
            Singleton<CursorManager>.instance.SetCursor(ECursorType.Heal);
        }

        // Uses the renderer list and options stored on the view's hoverable component instead of
        // collecting child renderers; HoverEnd restores that same list.
        HoverStartInternal(healZoneController.View.hoverable.rendererList,
            healZoneController.View.hoverable.onHoverOptions);
    }

    public override void HoverEnd(HealZoneController healZoneController)
    {
        Singleton<CursorManager>.instance.SetCursor(ECursorType.Default);
        HoverEndInternal(healZoneController.View.hoverable.rendererList);
    }


    /// <summary>
    /// Economy items, big items and chests only get the default outline, and neither start nor end
    /// touches the cursor.
    /// </summary>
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

    /// <summary>
    /// Shows the hit chance only when the actor has a ranged weapon and the target is within
    /// AttackRange; a distance equal to the range still counts. Null arguments, a missing ranged
    /// weapon or a target out of range all hide the panel instead.
    /// </summary>
    public static void DrawHitPanel(Character actor, ICollideProvider target)
    {
        if (actor != null && target != null && actor.RangedWeapon != null)
        {
            var dist = actor.DistanceTo(target);
            if (dist <= actor.AttackRange)
            {
                var shootAcc = actor.RangedWeapon.WeaponSkill.ShootingAccuracyAmplifier;
                // Combines the weapon's dispersion sector, the skill's accuracy amplifier, the
                // measured distance and the target's radius in MathHelper.GetHitChance.
                var hitChance = MathHelper.GetHitChance(actor.RangedWeapon.DispersionSector, shootAcc, dist,
                    target.Radius);
                UIManager.instance.ActionHitPanel.Set(hitChance);
            }
            else
            {
                UIManager.instance.ActionHitPanel.Show(false);
            }
        }
        else
        {
            UIManager.instance.ActionHitPanel.Show(false);
        }
    }
}
