/*
 * Shows a chest in the scene. Besides the position and facing kept by the base item view, it keeps
 * a health bar and a mesh tint in step with the chest's health and rebuilds a tooltip that lists
 * the chest's contents. InitView subscribes to the chest's update and health events, and
 * OnDestroyView removes the same handlers and the bar, so the two must stay paired.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public class ChestView : ItemView<Chest, ChestContext>
{
    private ItemHpBar _hpBar;

    private MeshRenderer[] _renderers;

    public ChestView()
    {
        
    }    
    
    public override void InitView(Chest chest, ChestContext context)
    {
        base.InitView(chest, context);

        // The handlers read Model rather than their event arguments, so base.InitView must set
        // Model before these subscriptions.
        chest.OnUpdate += UpdateContainer;
        chest.OnHpChanged += OnHpChanged;

        _renderers = transform.GetComponentsInChildren<MeshRenderer>(true);

        // The bar is hidden while health is full; for example, Hp 40 of BaseHp 50 shows the bar at
        // 0.8.
        _hpBar = ItemHpBar.Create(transform);
        _hpBar.SetHP(chest.Hp / chest.BaseHp);
        _hpBar.Visible = Model.Hp < Model.BaseHp;
    }

    public void UpdateContainer()
    {
        // Returns quietly until InitView has run, since the transforms are cached there.
        if (Model == null || cachedTransform == null || parentTransform == null)
        {
            return;
        }

        // The tooltip text is rebuilt from scratch on each call: a name line, then either one line
        // per item type or an Empty line.
        NUToolTip tooltip = gameObject.GetComponent<NUToolTip>();
        tooltip.isLocalized = true;
        tooltip.text = Model.Name.Localize(ELCategory.Items).SetColor("#FFEE88");
        if (Model.Items.Count > 0)
        {
            // Counts contained items by base type. Three ids whose items share base type 5, plus
            // one item of type 7, give a "type 5 name x 3" line and a plain "type 7 name" line.
            // Ids that resolve to no item are skipped.
            Dictionary<int, int> itemsCounter = new Dictionary<int, int>();
            tooltip.text += "\n" + "Contains".Localize() + ":";
            foreach (int itemId in Model.Items)
            {
                IItemable item = Game.itemManager.ItemById(itemId);
                if (item != null)
                {
                    if (itemsCounter.ContainsKey(item.BaseTypeID))
                    {
                        itemsCounter[item.BaseTypeID]++;
                    }
                    else
                    {
                        itemsCounter.Add(item.BaseTypeID, 1);
                    }
                }
            }

            foreach (int key in itemsCounter.Keys)
            {
                ItemStorageData itemData = ItemDataBase.GetItem(key);
                tooltip.text += "\n" + "    " + itemData.name.Localize(ELCategory.Items).SetColor("#88FFCC");
                // The count suffix appears only for two or more of a type.
                if (itemsCounter[key] > 1)
                {
                    tooltip.text += " x " + itemsCounter[key];
                }
            }
        }
        else
        {
            tooltip.text += "\n[" + "Empty".Localize() + "]";
        }
    }

    private void OnHpChanged(float newHp, bool isCritical)
    {
        // The health ratio is read from the model, not from newHp, and both the tint band and the
        // bar use it.
        UpdateColors(Model.Hp / Model.BaseHp, _renderers);

        if (_hpBar != null)
        {
            _hpBar.SetHP(Model.Hp / Model.BaseHp);
            _hpBar.Visible = Model.Hp < Model.BaseHp;
        }
    }

    protected override void OnDestroyView()
    {
        if (_hpBar != null)
        {
            // The bar is a separate object, so it is destroyed explicitly.
            Destroy(_hpBar.gameObject);
        }

        if (Model != null)
        {
            // Both model events are unsubscribed here.
            Model.OnUpdate -= UpdateContainer;
            Model.OnHpChanged -= OnHpChanged;
        }

        base.OnDestroyView();
    }
}
