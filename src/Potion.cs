/*
 * Models a consumable potion whose effects are a set of flags copied from its PotionContext.
 * InitWithContext fills in the boost values and the remaining time TTL. Update counts TTL down
 * until IsCompleted is true, and instant potions start at zero. The nested Factory builds potions
 * from a context plus save data, and looks up the context by item type id. GetItemInfoInternal
 * turns the set flags into localized tooltip rows.
 */
using System.Collections.Generic;
using UnityEngine;

public class Potion : Item<PotionContext, Potion>, IConsumable
{
    /// <summary>
    /// These English keys are passed to Localize with the Tooltip category to caption each info
    /// row. The duration key serves every duration row and every ability row.
    /// </summary>
    private const string StrengthCaptionTooltipString = "Strength boost";
    private const string WillpowerCaptionTooltipString = "Willpower boost";
    private const string AgilityCaptionTooltipString = "Agility boost";
    private const string IntellectCaptionTooltipString = "Intellect boost";
    private const string EvasionCaptionTooltipString = "Evasion boost";
    private const string ResistanceCaptionTooltipString = "Damage resistance boost";
    
    private const string HitPointsCaptionTooltipString = "HP restore boost";
    private const string MoraleCaptionTooltipString = "Morale restore boost";
    private const string DurationCaptionTooltipString = "Booster duration";

    public Potion()
    {
    }
    
    /// <summary>
    /// Bit flags: GetItemInfoInternal and InitWithContext test single bits with &amp;.
    /// </summary>
    public EConsumableType PotionType
    {
        get; private set;
    }

    public int StrengthBoost { get; private set; }

    public int WillpowerBoost { get; private set; }

    public int AgilityBoost { get; private set; }

    public int IntellectBoost { get; private set; }

    public float EvasionBoost { get; private set; }

    public float ResistanceBoost { get; private set; }

    public float AbilityReloadBoost { get; private set; }
    
    public float HPRestoreBoost { get; private set; }
    
    public float MoraleRestoreBoost { get; private set; }
    /// <summary>
    /// True when TTL is zero or below, so an instant potion, or one with no positive active time,
    /// is complete right after init.
    /// </summary>
    public bool IsCompleted
    {
        get { return TTL <= 0.0f; }
    }

    public float TTL { get; private set; }
    
    /// <summary>
    /// TTL stops changing once it reaches zero, and the last dt may leave it slightly negative.
    /// Example: activeTime 30 with dt 0.5 completes after 60 updates.
    /// </summary>
    public override void Update(float dt)
    {
        if (TTL > 0.0f)
        {
            TTL -= dt;
        }
    }
    /// <summary>
    /// Creates Potion models for the shared BaseFactory, and CreatePotionItem builds a potion from
    /// save data.
    /// </summary>
    public class Factory : BaseFactory<Potion, PotionView, PotionController,
            PotionContext, PotionHolder, Potion.Factory>
    {
        public Factory()
        {
        }

        /// <summary>
        /// Initialization from the context runs first, and then the save data's modifiers are
        /// applied to the item.
        /// </summary>
        protected override Potion InternalCreateModel(PotionContext context, ItemSaveData saveData)
        {
            Potion item = new Potion();
            item.InitWithContextMain(context);
            item.ApplyModifiers(saveData);

            return item;
        }
        
        /// <summary>
        /// Without save data, this delegates with a new default ItemSaveData.
        /// </summary>
        protected override Potion InternalCreateModel(PotionContext context)
        {
            ItemSaveData saveData = new ItemSaveData();

            return this.InternalCreateModel(context, saveData);
        }

        public Potion CreatePotionItem(ItemSaveData saveData)
        {
            Potion item = null;
            // An unknown type id makes the lookup return null, which logs an error and returns a
            // null item.
            var potionHolder = ItemDataBase.GetItem<PotionHolder, PotionContext>(saveData.itemTypeUID);
            if (potionHolder != null)
            {
                // Creation goes through the singleton factory instance rather than through this
                // object.
                item = BaseFactory<Potion, PotionView,
                    PotionController, PotionContext, PotionHolder, Potion.Factory>
                    .Instance.CreateModel(potionHolder.Context, saveData);
                item.SetParentId(saveData.parentId);
                
                // When no item manager exists, registration is skipped, but the item is still
                // returned.
                if (Game.itemManager != null)
                {
                    Game.itemManager.RegisterItem(item);
                }
            }
            else
            {
                Debug.LogError("Could not create potion with item ID : " + saveData.itemTypeUID);
            }

            return item;
        }
    }

    /// <summary>
    /// Marks both the trader-skill and the amortization discount kinds for potions.
    /// </summary>
    public override EDiscountMask DiscountMask { get { return EDiscountMask.TraderSkill | EDiscountMask.Amortization; } }
    
    public override EItemType Type { get { return EItemType.Potion; } }

    protected override Potion InitWithContext(PotionContext context)
    {
        InitItem(context);

        PotionType = context.potionType;
        // Quality is set to Common whatever the context says.
        Quality = EItemQualityType.Common;
        // Instant potions get zero TTL and are complete at once, while others start with the
        // context's active time. Example: activeTime 45 without InstantEffect gives TTL 45.
        TTL = (this.PotionType & EConsumableType.InstantEffect) != 0 ? 0.0f : context.activeTime;
        StrengthBoost = context.strength;
        WillpowerBoost = context.willpower;
        AgilityBoost = context.agility;
        IntellectBoost = context.intellect;
        EvasionBoost = context.evasion;
        ResistanceBoost = context.resistance;
        AbilityReloadBoost = context.abilityReloadModifier;
        HPRestoreBoost = context.hitPoints;
        MoraleRestoreBoost = context.moralePoints;

        return this;
    }

    /// <summary>
    /// Adds one row for each set boost or restore flag in a fixed order, then the duration rows for
    /// the permanent, instant or timed case. Example: BoostStrength | RestoreHP with strength 5,
    /// hitPoints 20 and activeTime 60 gives STRENGTH +5, HP +20, then DURATION from TTL.
    /// </summary>
    protected override List<ItemInfo> GetItemInfoInternal()
    {
        List<ItemInfo> list = new List<ItemInfo>();

        //BoostStrength
        if ((PotionType & EConsumableType.BoostStrength) != 0)
        {
            list.Add(new ItemInfo("STRENGTH".Localize(ELCategory.UGUI), new AdvancedWeaponData()
            {
                totalValue = "+" + StrengthBoost, captionTooltip = StrengthCaptionTooltipString.Localize(ELCategory.Tooltip)
            }));
        }

        //BoostWillpower
        if ((PotionType & EConsumableType.BoostWillpower) != 0)
        {
            list.Add(new ItemInfo("WILLPOWER".Localize(ELCategory.UGUI), new AdvancedWeaponData()
            {
                totalValue = "+" + WillpowerBoost, captionTooltip = WillpowerCaptionTooltipString.Localize(ELCategory.Tooltip)
            }));
        }
        
        //BoostAgility
        if ((PotionType & EConsumableType.BoostAgility) != 0)
        {
            list.Add(new ItemInfo("AGILITY".Localize(ELCategory.UGUI), new AdvancedWeaponData()
            {
                totalValue = "+" + AgilityBoost, captionTooltip = AgilityCaptionTooltipString.Localize(ELCategory.Tooltip)
            }));
        }

        //BoostIntellect
        if ((PotionType & EConsumableType.BoostIntellect) != 0)
        {
            list.Add(new ItemInfo("INTELLECT".Localize(ELCategory.UGUI), new AdvancedWeaponData()
            {
                totalValue = "+" + IntellectBoost, captionTooltip = IntellectCaptionTooltipString.Localize(ELCategory.Tooltip)
            }));
        }

        //BoostEvasion
        if ((PotionType & EConsumableType.BoostEvasion) != 0)
        {
            // Evasion, resistance and reload values are shown through PercentToString, while the
            // integer stats are shown as plain numbers.
            list.Add(new ItemInfo("EVASION".Localize(ELCategory.UGUI), new AdvancedWeaponData()
            {
                totalValue = "+" + EvasionBoost.PercentToString(true), captionTooltip = EvasionCaptionTooltipString.Localize(ELCategory.Tooltip)
            }));
        }
        
        //BoostResistance
        if ((PotionType & EConsumableType.BoostResistance) != 0)
        {
            list.Add(new ItemInfo("DAMAGE RESISTANCE".Localize(ELCategory.UGUI), new AdvancedWeaponData()
            {
                totalValue = "+" + ResistanceBoost.PercentToString(true), captionTooltip = ResistanceCaptionTooltipString.Localize(ELCategory.Tooltip)
            }));
        }

        //RestoreHP
        if ((PotionType & EConsumableType.RestoreHP) != 0)
        {
            list.Add(new ItemInfo("HP".Localize(ELCategory.UGUI), new AdvancedWeaponData()
            {
                totalValue = "+" + HPRestoreBoost, captionTooltip = HitPointsCaptionTooltipString.Localize(ELCategory.Tooltip)
            }));
        }
        
        //RestoreMorale
        if ((PotionType & EConsumableType.RestoreMorale) != 0)
        {
            list.Add(new ItemInfo("MORALE".Localize(ELCategory.UGUI), new AdvancedWeaponData()
            {
                totalValue = "+" + MoraleRestoreBoost, captionTooltip = MoraleCaptionTooltipString.Localize(ELCategory.Tooltip)
            }));
        }

        //Permanent
        if ((PotionType & EConsumableType.PermanentEffect) != 0)
        {
            // PermanentEffect is checked before InstantEffect, so a potion with both bits set
            // shows PERMANENT.
            if ((PotionType & EConsumableType.PermanentEffect) != 0)
            {
                list.Add(new ItemInfo("DURATION".Localize(ELCategory.UGUI), new AdvancedWeaponData()
                {
                    totalValue = "PERMANENT".Localize(ELCategory.UGUI), captionTooltip = DurationCaptionTooltipString.Localize(ELCategory.Tooltip)
                }));
            }
        }
        //Instant
        else if ((PotionType & EConsumableType.InstantEffect) != 0)
        {
            // On an instant potion, RestoreAbility replaces the duration row with an instant
            // reload row.
            if ((PotionType & EConsumableType.RestoreAbility) != 0)
            {
                list.Add(new ItemInfo("RELOAD ABILITY".Localize(ELCategory.UGUI), new AdvancedWeaponData()
                {
                    totalValue = "INSTANTLY".Localize(ELCategory.UGUI), captionTooltip = DurationCaptionTooltipString.Localize(ELCategory.Tooltip)
                }));
            }
            else
            {
                list.Add(new ItemInfo("DURATION".Localize(ELCategory.UGUI), new AdvancedWeaponData()
                {
                    totalValue = "INSTANTLY".Localize(ELCategory.UGUI), captionTooltip = DurationCaptionTooltipString.Localize(ELCategory.Tooltip)
                }));
            }
        }
        else
        {
            // Timed potions may add a reload-speed percentage row before their duration row.
            if ((PotionType & EConsumableType.RestoreAbility) != 0)
            {
                list.Add(new ItemInfo("ABILITY RELOAD SPEED".Localize(ELCategory.UGUI), new AdvancedWeaponData()
                {
                    totalValue = "+" + AbilityReloadBoost.PercentToString(true), captionTooltip = DurationCaptionTooltipString.Localize(ELCategory.Tooltip)
                }));
            }

            // Shows the current TTL, so after Update has run, this row gives the remaining time
            // rather than the full active time.
            list.Add(new ItemInfo("DURATION".Localize(ELCategory.UGUI), new AdvancedWeaponData()
            {
                totalValue = TTL.TimeToString(), captionTooltip = DurationCaptionTooltipString.Localize(ELCategory.Tooltip)
            }));
        }

        return list;
    }
}
