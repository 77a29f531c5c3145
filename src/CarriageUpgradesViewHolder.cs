/*
 * Swaps carriage parts to match upgrade levels. Each serialized entry pairs an upgrade type with a
 * default part and a list of level-to-object pairs. UpdateCarriageUpgrades feeds every upgrade's
 * current level into OnCarriageUpgrade.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CarriageUpgradeItemView
{
        public ECarriageUpgrade upgradeType;
        public GameObject defaultPart;
        public List<CarriageUpgradeItemPair> upgrades;
}

[Serializable]
public class CarriageUpgradeItemPair
{
        public GameObject upgradeGo;
        public int level;
}

public class CarriageUpgradesViewHolder : MonoBehaviour
{
        public List<CarriageUpgradeItemView> upgradeViews;

        public void UpdateCarriageUpgrades(Carriage carriage)
        {
                for(int i = 0, n = carriage.enumeratedUpgrades.Count; i < n; ++i)
                {
                    var upgrade = carriage.enumeratedUpgrades[i];
                    OnCarriageUpgrade(upgrade.UpgradeType, upgrade.CurrentLevel);
                }
        }
    
        /// <summary>
        /// Only the first entry whose type matches is considered; the break ends the search even
        /// when the level is rejected.
        /// </summary>
        public void OnCarriageUpgrade(ECarriageUpgrade upgradeType, int level)
        {
            for (int i = 0, upLen = upgradeViews.Count; i < upLen; ++i)
            {
                var view= upgradeViews[i];
                if (view.upgradeType != upgradeType)
                        continue;
                
                // Levels at or above the pair count change nothing. Example: with three pairs,
                // level 2 is applied and level 3 is ignored.
                if (view.upgrades.Count > level)
                {
                        if (view.defaultPart != null)
                                view.defaultPart.SetActive(false);
    
                        // Hides every upgrade object of this type first, so only the matching
                        // level remains visible afterwards.
                        for (int j = 0, iLen = view.upgrades.Count; j < iLen; ++j)
                        {
                                var pair = view.upgrades[j];
                                if (pair.upgradeGo != null)
                                        pair.upgradeGo.SetActive(false);
                        }
    
                        for (int j = 0, iLen = view.upgrades.Count; j < iLen; ++j)
                        {
                                var pair = view.upgrades[j];
                                // Shows each pair whose level matches. A matching pair without an
                                // object brings back the default part. If no pair matches, the
                                // default part and every upgrade object stay hidden.
                                if (pair.level == level)
                                {
                                        if (pair.upgradeGo != null)
                                                pair.upgradeGo.SetActive(true);
                                        else if (view.defaultPart != null)
                                                view.defaultPart.SetActive(true);
                                }
                        }
                }
                break;
            }
    }
}
