/*
 * Serializable settings from which TacticalPoint.InitWithContext builds a point. They cover hp,
 * wall values that become armor and durability, side, flags, angle and slot layouts.
 * ExtensionContext resolves an optional extension from a holder reference or a load path.
 */
using UnityEngine;

[System.Serializable]
public class TacticalPointContext : BaseContext, ISlotableContext
{
    [NonLocalizable]
    public string   name           = string.Empty;
    public float    angle;
    public ESide    side;
    public int      difficulty;
    [Header("Skills and experience")]
    public int      experienceCost        = 200;
    public float    experiencePerHPCost   = 0.05f;
    public float    hp;
    public float    wallThickness;
    public float    wallDensity;
    public float    wallEvasion;
    public float    wallDurability;
    public float    structureDamageCoeff;
    public bool     enabled;
    public bool     deathStateEnabled;
    [HideInInspector]
    public bool     destructible;
    public bool     fixable;
    /// <summary>
    /// Each entry becomes a slot. The point's centre is the mean of their positions, so an empty
    /// array gives NaN.
    /// </summary>
    public SlotContext[] slots;

    private TacticalPointBaseExtensionContext _extensionContext;

    [HideInInspector]
    public string extensionHolderUri;
    public TacticalPointBaseExtensionContextHolder extensionHolder;

    public TacticalPointBaseExtensionContext ExtensionContext
    {
        // Each read prefers the assigned holder and otherwise loads the object at
        // extensionHolderUri, calling the loader again on every read. When either source yields a
        // holder, its context replaces the stored one. A value given to the setter is therefore
        // returned only while neither source is set.
        get
        {
            var holder = extensionHolder ??
                        (!string.IsNullOrEmpty(extensionHolderUri) 
                            ? Preloader.LoadGameObject(extensionHolderUri)
                                       .GetComponent<TacticalPointBaseExtensionContextHolder>()
                            : null);

            if (holder != null)
                _extensionContext = holder.GetContext();

            return _extensionContext;
        }
        set { _extensionContext = value; }
    }

    public SlotContext[] Slots
    {
        get { return slots; }
        set { slots = value; }
    }

}
