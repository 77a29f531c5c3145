/*
 * Holds one serializable SkillCreationContext per character skill and walks them in a fixed order.
 * An instance can be built empty, copied from another instance, or filled from a Character's
 * skills through GetContext. Next works as an iterator: pass in the previous result to get the
 * following context and its ESkillKind. The walk ends when Next returns null with None.
 */
using System;
using UnityEngine;

[Serializable]
public class CharacterSkillContext
{
    /// <summary>
    /// Each field starts with a new context, so a default-built instance holds no null entries.
    /// </summary>
    public SkillCreationContext extinguishSkillContext = new SkillCreationContext();
    public SkillCreationContext fixSkillContext = new SkillCreationContext();
    public SkillCreationContext revolverSkillContext = new SkillCreationContext();
    public SkillCreationContext rifleSkillContext = new SkillCreationContext();
    public SkillCreationContext turretSkillContext = new SkillCreationContext();
    public SkillCreationContext tntSkillContext = new SkillCreationContext();
    public SkillCreationContext meleeSkillContext = new SkillCreationContext();
    public SkillCreationContext drivingSkillContext = new SkillCreationContext();
    public SkillCreationContext healSkillContext = new SkillCreationContext();
    public SkillCreationContext bowSkillContext = new SkillCreationContext();
    public SkillCreationContext surviveSkillContext = new SkillCreationContext();
    public SkillCreationContext leadSkillContext = new SkillCreationContext();
    public SkillCreationContext tradeSkillContext = new SkillCreationContext();

    public CharacterSkillContext() { }

    /// <summary>
    /// Copies references only, so both instances share the same SkillCreationContext objects and a
    /// change made through one shows in the other.
    /// </summary>
    public CharacterSkillContext(CharacterSkillContext reference)
    {
        this.extinguishSkillContext = reference.extinguishSkillContext;
        this.fixSkillContext = reference.fixSkillContext;
        this.revolverSkillContext = reference.revolverSkillContext;
        this.rifleSkillContext = reference.rifleSkillContext;
        this.turretSkillContext = reference.turretSkillContext;
        this.tntSkillContext = reference.tntSkillContext;
        this.meleeSkillContext = reference.meleeSkillContext;
        this.drivingSkillContext = reference.drivingSkillContext;
        this.healSkillContext = reference.healSkillContext;
        this.bowSkillContext = reference.bowSkillContext;
        this.surviveSkillContext = reference.surviveSkillContext;
        this.leadSkillContext = reference.leadSkillContext;
        this.tradeSkillContext = reference.tradeSkillContext;
    }

    /// <summary>
    /// Fills each field from the GetContext result of the matching skill.
    /// </summary>
    public CharacterSkillContext(Character character)
    {
        this.extinguishSkillContext = character.ExtinguishSkill.GetContext();
        this.fixSkillContext = character.FixSkill.GetContext();
        this.revolverSkillContext = character.RevolverSkill.GetContext();
        this.rifleSkillContext = character.RifleSkill.GetContext();
        this.turretSkillContext = character.TurretSkill.GetContext();
        this.tntSkillContext = character.TntSkill.GetContext();
        this.meleeSkillContext = character.MeleeSkill.GetContext();
        this.drivingSkillContext = character.DrivingSkill.GetContext();
        this.healSkillContext = character.HealSkill.GetContext();
        this.bowSkillContext = character.BowSkill.GetContext();
        this.surviveSkillContext = character.SurviveSkill.GetContext();
        this.leadSkillContext = character.LeadSkill.GetContext();
        this.tradeSkillContext = character.TradeSkill.GetContext();
    }

    /// <summary>
    /// The order is Extinguish, Fix, Revolver, Rifle, Turret, Tnt, Melee, Driving, Heal, Bow,
    /// Survive, Lead, Trade. Current is compared with the fields using ==, from top to bottom, and
    /// the first match wins. A null or unmatched current restarts at Extinguish, and passing the
    /// trade context ends the walk. Example: Next(out k, rifleSkillContext) sets k to Turret and
    /// returns turretSkillContext.
    /// </summary>
    public SkillCreationContext Next(out ESkillKind skillKind, SkillCreationContext current = null)
    {
        if (current == this.extinguishSkillContext)
        {
            skillKind = ESkillKind.Fix;
            return this.fixSkillContext;
        }

        if (current == this.fixSkillContext)
        {
            skillKind = ESkillKind.Revolver;
            return this.revolverSkillContext;
        }

        if (current == this.revolverSkillContext)
        {
            skillKind = ESkillKind.Rifle;
            return this.rifleSkillContext;
        }

        if (current == this.rifleSkillContext)
        {
            skillKind = ESkillKind.Turret;
            return this.turretSkillContext;
        }

        if (current == this.turretSkillContext)
        {
            skillKind = ESkillKind.Tnt;
            return this.tntSkillContext;
        }

        if (current == this.tntSkillContext)
        {
            skillKind = ESkillKind.Melee;
            return this.meleeSkillContext;
        }

        if (current == this.meleeSkillContext)
        {
            skillKind = ESkillKind.Driving;
            return this.drivingSkillContext;
        }

        if (current == this.drivingSkillContext)
        {
            skillKind = ESkillKind.Heal;
            return this.healSkillContext;
        }

        if (current == this.healSkillContext)
        {
            skillKind = ESkillKind.Bow;
            return this.bowSkillContext;
        }

        if (current == this.bowSkillContext)
        {
            skillKind = ESkillKind.Survive;
            return this.surviveSkillContext;
        }

        if (current == this.surviveSkillContext)
        {
            skillKind = ESkillKind.Lead;
            return this.leadSkillContext;
        }

        if (current == this.leadSkillContext)
        {
            skillKind = ESkillKind.Trade;
            return this.tradeSkillContext;
        }

        // A loop that feeds each result back into Next stops at this null result.
        if (current == this.tradeSkillContext)
        {
            skillKind = ESkillKind.None;
            return null;
        }

        // The default null current reaches this line, so the first call starts the walk. If
        // extinguishSkillContext were itself null, a null current would match the first check and
        // return Fix instead.
        skillKind = ESkillKind.Extinguish;
        return this.extinguishSkillContext;
    }
}
