/*
 * Shows the equipped ranged weapon, melee weapon and belt of one character, and rebuilds each
 * section's item views when the matching holder raises OnUpdate. SetCharacter drops the handlers
 * on the previous character, subscribes to the new one, binds the two weapon slots to its holders
 * and rebuilds all three sections. The static fields let other code read the shown character and
 * its weapons. OnDisable clears those fields and unsubscribes, but keeps _character so that
 * OnEnable can run SetCharacter again for the same character.
 */
using UnityEngine;
using UnityEngine.UI;

public class NUPersonEquipped : NUBaseComponent
{
    [Header("Range weapon")]
    public Text rangedItemName;
    public Text rangedDamage;
    public Text rangedRange;
    public Text rangedClipSize;
    public Text rangedReload;
    public Text rangedDispersion;
    public Text rangedCrit;
    public Transform rangeSlotParent;

    [Header("Melee weapon")]
    public Text meleeItemName;
    public Text meleeDamage;
    public Text meleeSpeed;
    public Text meleeCrit;
    public Transform meleeSlotParent;

    [Header("Belt")]
    public Transform beltHolder;

    [Header("Labels")]
    public Text txtRanged;
    public Text txtMelee;
    public Text txtBelt;

    /// <summary>
    /// Last character passed to SetCharacter; it is kept through OnDisable so OnEnable can restore
    /// the view.
    /// </summary>
    private Character _character;
    private ItemUIController _rangeWeaponItem;
    private ItemUIController _meleeWeaponItem;
    private ItemSlot _rangeSlot;
    private ItemSlot _meleeSlot;

    /// <summary>
    /// Views created for the belt, one entry per belt position; an entry is null where the position
    /// is empty or has no slot.
    /// </summary>
    private ItemUIController[] _beltItems;
    /// <summary>
    /// Set by RebuildPrimary and RebuildSecondary to the shown weapons, or null when none is
    /// equipped, and cleared in OnDisable.
    /// </summary>
    public static Weapon comparablePrimaryWeapon;
    public static Weapon comparableSecondaryWeapon;
    public static Character currentCharacter;

    private bool _showPriceTag = false;

    void Awake()
    {
        ScanSlots();
    }

    /// <summary>
    /// Skipped before the first SetCharacter call; after that it re-subscribes and rebuilds,
    /// because OnDisable removed the handlers.
    /// </summary>
    private void OnEnable()
    {
        if (_character != null)
        {
            SetCharacter(_character, _showPriceTag);
        }
    }

    /// <summary>
    /// Takes the first ItemSlot under the children named "Primary" and "Secondary", inactive ones
    /// included; if none is found, the field keeps its earlier value.
    /// </summary>
    private void ScanSlots()
    {
        var rt = transform.GetTransformInChildren("Primary");
        var rs = rt.GetComponentsInChildren<ItemSlot>(true);
        if (rs.Length > 0)
        {
            _rangeSlot = rs[0];
        }

        var mt = transform.GetTransformInChildren("Secondary");
        var ms = mt.GetComponentsInChildren<ItemSlot>(true);
        if (ms.Length > 0)
        {
            _meleeSlot = ms[0];
        }
    }

    private void FillLabels()
    {
        txtRanged.text = "Ranged".Localize(ELCategory.UGUI) + " " + UIHelper.unicodeQuestion;
        txtMelee.text = "Melee".Localize(ELCategory.UGUI) + " " + UIHelper.unicodeQuestion;
        txtBelt.text = "Belt".Localize(ELCategory.UGUI) + " " + UIHelper.unicodeQuestion;
    }

    public void SetCharacter(Character character, bool showPriceTags = false)
    {
        // The handlers must come off the old character before _character is replaced, or its
        // holders would keep calling this component.
        if (_character != null)
        {
            _character.PrimaryWeaponItemHolder.OnUpdate -= RebuildPrimary;
            _character.SecondaryWeaponItemHolder.OnUpdate -= RebuildSecondary;
            _character.Belt.OnUpdate -= UpdateBelt;
        }
        _showPriceTag = showPriceTags;
        currentCharacter = _character = character;

        // A null character only clears the handlers and currentCharacter; labels, slots and views
        // are left as they were.
        if (_character == null)
        {
            return;
        }

        FillLabels();

        // Slots are scanned again here, not only in Awake, so they are found even if SetCharacter
        // runs first.
        ScanSlots();

        // Handlers are attached before the first rebuild, so every later change to a holder
        // refreshes its section.
        _character.PrimaryWeaponItemHolder.OnUpdate += RebuildPrimary;
        _character.SecondaryWeaponItemHolder.OnUpdate += RebuildSecondary;
        _character.Belt.OnUpdate += UpdateBelt;

        _rangeSlot.SetHolder(_character.PrimaryWeaponItemHolder);
        _meleeSlot.SetHolder(_character.SecondaryWeaponItemHolder);

        RebuildPrimary();
        RebuildSecondary();
        UpdateBelt();
    }

    void RebuildPrimary()
    {
        // Calls Retain on the previous view and drops the reference before a new view is built, so
        // at most one ranged view is tracked.
        if (_rangeWeaponItem != null)
        {
            _rangeWeaponItem.Retain();
            _rangeWeaponItem = null;
        }

        bool showAction = _character.RangedWeapon != null;

        if (showAction)
        {
            comparablePrimaryWeapon = _character.RangedWeapon;

            // Disable draggability in combat
            bool isDraggable = !Game.IsAction;
            // Dragging is allowed only while Game.IsAction is false.
            _rangeWeaponItem = ItemHelper.CreateItemView(_character.RangedWeapon, rangeSlotParent,
                _character.PrimaryWeaponItemHolder, _showPriceTag, isDraggable);
        }
        else
        {
            comparablePrimaryWeapon = null;
        }

        // The teammate dialog's skills are refreshed only when the ranged weapon changes, not the
        // melee one.
        if (UIManager.instance.TeamMateDialog.IsActive)
        {
            UIManager.instance.TeamMateDialog.UpdateSkillsForActivePerson();
        }
    }

    void RebuildSecondary()
    {
        if (_meleeWeaponItem != null)
        {
            _meleeWeaponItem.Retain();
            _meleeWeaponItem = null;
        }

        bool showAction = _character.MeleeWeapon != null;

        if (showAction)
        {
            comparableSecondaryWeapon = _character.MeleeWeapon;

            // Disable draggability in combat
            bool isDraggable = !Game.IsAction;
            _meleeWeaponItem = ItemHelper.CreateItemView(_character.MeleeWeapon, meleeSlotParent,
                _character.SecondaryWeaponItemHolder, _showPriceTag, isDraggable);
        }
        else
        {
            comparableSecondaryWeapon = null;
        }
    }

    private void UpdateBelt()
    {
        // Calls Retain on every old belt view before the array is replaced.
        if (_beltItems != null)
        {
            for (int i = 0; i < _beltItems.Length; i++)
            {
                var item = _beltItems[i];
                if (item != null)
                {
                    item.Retain();
                }
            }
        }

        // Sized from MaxItems rather than from the slot count; positions with no slot stay null,
        // e.g. MaxItems 4 with 3 slots binds positions 0 to 2 and leaves 3 empty.
        _beltItems = new ItemUIController[_character.Belt.MaxItems];

        ItemSlot[] slots = beltHolder.GetComponentsInChildren<ItemSlot>(true);
        if (slots.Length > 0)
        {
            for (int i = 0; i < _beltItems.Length; i++)
            {
                // Binds each slot to its holder even when empty, so items can be dropped into it.
                if (i < slots.Length)
                {
                    slots[i].SetHolder(_character.Belt.Holders[i]);
                    IItemable presentItem = _character.Belt.Holders[i].Current;
                    if (presentItem != null)
                    {
                        // Belt items can be dragged only while Game.IsStation is true.
                        _beltItems[i] = ItemHelper.CreateItemView(_character.Belt.Holders[i].Current, slots[i].transform,
                            _character.Belt.Holders[i], _showPriceTag, Game.IsStation);
                    }
                }
            }
        }
    }

    private void OnDisable()
    {
        if (_character != null)
        {
            _character.PrimaryWeaponItemHolder.OnUpdate -= RebuildPrimary;
            _character.SecondaryWeaponItemHolder.OnUpdate -= RebuildSecondary;
            _character.Belt.OnUpdate -= UpdateBelt;
        }
        // Clearing the statics stops other code from comparing against a character that is no
        // longer shown.
        currentCharacter = null;
        comparablePrimaryWeapon = null;
        comparableSecondaryWeapon = null;
    }
}
