/*
 * Shows an economy item. It tints its meshes and shows a health bar by health ratio, and when
 * health falls to zero on an explodable item it scatters explosion effects around the item's last
 * recorded pose. The health handler subscribed in InitView is removed in OnDestroyView.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

public class EconomyItemView : ItemView<EconomyItem, EconomyItemContext>
{
    private ItemHpBar _hpBar;

    private MeshRenderer[] _renderers;
    
    public EconomyItemView()
    {
        
    }

    public override void InitView(EconomyItem economyItem, EconomyItemContext context)
    {
        base.InitView(economyItem, context);

        economyItem.OnHpChanged += OnHpChanged;

        _renderers = transform.GetComponentsInChildren<MeshRenderer>(true);

        _hpBar = ItemHpBar.Create(transform);
        _hpBar.SetHP(economyItem.Hp / economyItem.BaseHp);
        // The bar is hidden while health is full.
        _hpBar.Visible = Model.Hp < Model.BaseHp;
    }

    private void OnHpChanged(float newHp, bool isCritical)
    {
        UpdateColors(Model.Hp / Model.BaseHp, _renderers);

        if (_hpBar != null)
        {
            _hpBar.SetHP(Model.Hp / Model.BaseHp);
            _hpBar.Visible = Model.Hp < Model.BaseHp;
        }

        // The effect burst is checked on every health change at or below zero.
        if (Model.Hp <= 0)
        {
            EconomyItem econItem = Model;
            if (econItem != null)
            {
                if (Model.IsExplodable && !string.IsNullOrEmpty(Model.ExplosionEffectURI))
                {
                    // Random.Range with ints excludes the upper bound, so 4 to 8 effects play.
                    int count = UnityEngine.Random.Range(4, 9);
                    for (int i = 0; i < count; i++)
                    {
                        // Offsets lie in an 8 by 4 box in the item's local frame. lastRotation
                        // turns them and lastPosition, stored by the base Update, places them;
                        // with no rotation, an offset of (3,0,-1) lands 3 units along x and 1 back
                        // along z.
                        Vector3 particlePos = new Vector3(UnityEngine.Random.Range(-4f, 4f), 0, UnityEngine.Random.Range(-2f, 2f));
                        Singleton<ParticlePool>.instance.Play(Model.ExplosionEffectURI, lastPosition + lastRotation * particlePos, UnityEngine.Random.rotation);
                    }
                }
            }
        }
    }

    protected override void OnDestroyView()
    {
        if (_hpBar != null)
        {
            Destroy(_hpBar.gameObject);
        }

        if (Model != null)
        {
            EconomyItem econItem = Model;
            econItem.OnHpChanged -= OnHpChanged;
        }
        base.OnDestroyView();
    }
}
