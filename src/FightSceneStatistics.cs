/*
 * Collects per-fight statistics for the player's train: at construction it snapshots how many
 * train items exist per item type and a row for each entrained person, then keeps running totals
 * as characters and carriages die. The constructor subscribes OnCharacterKilled to the
 * CharacterManager kill event and Clear unsubscribes it. Enemy deaths add money, trader cuts, army
 * flags, weapon-type counts and, when the body can be reached, its inventory items to the loot
 * list. Non-enemy deaths mark the matching PersonStat as dead, and the small classes at the end
 * hold these rows.
 */
using System.Collections.Generic;
using UnityEngine;

public class FightSceneStatistics
{
    public float money = 0.0f;
    /// <summary>
    /// Sum of the active traders' cuts of enemy money; money itself is not reduced by these cuts.
    /// </summary>
    public float marauderMoney = 0.0f;
    /// <summary>
    /// Item type id mapped to how many train items of that type existed when this object was built.
    /// </summary>
    public Dictionary<int, int> GridItemsBeforeFightMap = null;
#region General
    /// <summary>
    /// Enemies killed while connected to a carriage, whose inventories were taken.
    /// </summary>
    public int trainLootCharCount = 0;
    /// <summary>
    /// Enemies killed off the train while it moved slower than 0.2, whose inventories were taken.
    /// </summary>
    public int outsideLootCharCount = 0;
    /// <summary>
    /// Bitwise OR of the ArmyFlags of every killed enemy.
    /// </summary>
    public EArmyFlags lootArmyFlags = EArmyFlags.None;
#endregion
    public List<EnemyStat> enemyList = new List<EnemyStat>();
    public List<PersonStat> personStatList = new List<PersonStat>();
    public HashSet<int> goodsSet = new HashSet<int>();
    public List<CarriageStat> lostCarriageList = new List<CarriageStat>();
    /// <summary>
    /// Items taken from killed enemies' inventories; each is removed from its character before
    /// being added here.
    /// </summary>
    public List<IItemable> inventoryLoot = new List<IItemable>();
    public Dictionary<EWeaponType, int> lootWeaponTypes = new Dictionary<EWeaponType, int>();

    /// <summary>
    /// #1676 Для подсчета потеряных предметов
    /// </summary>
    public FightSceneStatistics()
    {
        // Paired with the unsubscribe in Clear; until Clear runs, every kill reported by the
        // manager keeps updating this instance.
        Singleton<CharacterManager>.instance.OnCharacterKilled += OnCharacterKilled;
        money = 0.0f;
        GridItemsBeforeFightMap = GetGridItemTemplateIdMap();

        // Only ids that resolve to a person get a row, so later OnPersonRemoved calls for the
        // others change nothing.
        var personIds = Game.personPool.data.entrained;
        foreach(int personId in personIds) 
        {            
            Person person = Game.personPool.PersonById(personId);
            if (person != null)
            {
                personStatList.Add(new PersonStat {
                    personUID = personId,
                    name = person.name,
                    color = person.Color,
                    sprite = person.Icon,
                    teammate = person.IsTeammate,
                    modifierBefore = new CharacterModifiersContext(person.character)
                });
            }
        }

        // Seeds these seven weapon types at zero so their keys exist even when none is looted; any
        // other type is added on its first count.
        lootWeaponTypes.Add(EWeaponType.Revolver, 0);
        lootWeaponTypes.Add(EWeaponType.Rifle, 0);
        lootWeaponTypes.Add(EWeaponType.Bow, 0);
        lootWeaponTypes.Add(EWeaponType.Axe, 0);
        lootWeaponTypes.Add(EWeaponType.Cudgel, 0);
        lootWeaponTypes.Add(EWeaponType.Hammer, 0);
        lootWeaponTypes.Add(EWeaponType.Knife, 0);
    }

    /// <summary>
    /// Counts train items by the itemTypeID of their base type, e.g. three items whose base types
    /// share itemTypeID 5 give {5: 3}.
    /// </summary>
    public static Dictionary<int, int> GetGridItemTemplateIdMap() {
        Dictionary<int, int> result = new Dictionary<int, int>();
        List<int> items = Game.itemManager.ItemsInTrain();        
        foreach (int uid in items) 
        {
            IItemable it = Game.itemManager.ItemById(uid);
            ItemStorageData idata = ItemDataBase.GetItem(it.BaseTypeID);
            if (result.ContainsKey(idata.itemTypeID)) {
                result[idata.itemTypeID]++;
            }
            else {
                result.Add(idata.itemTypeID, 1);
            }
        }
        return result;
    }

    /// <summary>
    /// Resets only the enemy, person and goods collections; money, counters, loot, weapon counts
    /// and lost carriages keep their values.
    /// </summary>
    public void Clear()
    {
        enemyList.Clear();
        personStatList.Clear();
        goodsSet.Clear();
        Singleton<CharacterManager>.instance.OnCharacterKilled -= OnCharacterKilled;
    }

    /// <summary>
    /// Hand weapons with id 0 or more are removed from their holders before being added, while belt
    /// items are added but left on the belt; belt ids of -1 and unknown ids are skipped.
    /// </summary>
    private void _addCharacterEquipment(List<IItemable> loot, Character character)
    {
        // Снаряжение в руках
        IItemable primary = character.PrimaryWeaponItemHolder.Current;
        if (primary != null && primary.Id >= 0)
        {
            character.PrimaryWeaponItemHolder.RemoveItem(primary);
            loot.Add(primary);
        }
        IItemable secondary = character.SecondaryWeaponItemHolder.Current;
        if (secondary != null && secondary.Id >= 0)
        {
            character.SecondaryWeaponItemHolder.RemoveItem(secondary);
            loot.Add(secondary);
        }
        
        // Снаряжение на поясе
        foreach (int itemId in character.Belt.Items)
        {
            if (itemId == -1) continue;

            var item = Game.itemManager.ItemById(itemId);
            if (item == null) continue;

            loot.Add(item);
        }
    } 

    private void _addCharacterInventory(List<IItemable> loot, Character character)
    {
        // Iterates over a copy so that RemoveItem inside the loop does not alter the sequence
        // being enumerated.
        List<int> _items = new List<int>(character.Inventory.Items);

        foreach (var itemId in _items)
        {
            var item = Game.itemManager.ItemById(itemId);
            if (item == null) continue;

            character.Inventory.RemoveItem(item);
            loot.Add(item);
        }
    }

    public void OnCharacterKilled(Character character)
    {     
        if (character.IsEnemy)
        {
            enemyList.Add(new EnemyStat(character));
                
            // Деньги с кого получены
            var characterMoney = BaseSpecialModifiers<
                SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext
            >.Context.perCharLevelMoney.Value * character.Level;
            // Money per enemy is perCharLevelMoney times level, e.g. 2.5 per level on a level 4
            // enemy adds 10.
            money += characterMoney;
            if (Singleton<CharacterManager>.instance != null)
            {
                var traders = Singleton<CharacterManager>.instance.GetTraders();
                if (traders.Count > 0)
                {
                    for (int i = 0, iend = traders.Count; i < iend; ++i)
                    {
                        var trader = traders[i];
                        if (trader.AbilitySkillKind == ESkillKind.Trade && trader.TradeSkill.Ability.IsAbilityActive)
                        {
                            // Each trader with the Trade skill kind and an active ability gets
                            // characterMoney times its MarauderMoneyModifier, e.g. 10 with
                            // modifier 0.2 gives 2, and two such traders add 4 in total.
                            var marauderMoneyDelta = characterMoney * trader.TradeSkill.SkillAbility.MarauderMoneyModifier;
                            marauderMoney += marauderMoneyDelta;
                            trader.OnStealMoney?.Invoke(marauderMoneyDelta);
                        }
                    }
                }
            }
            
            lootArmyFlags |= character.ArmyFlags;
            
            // Кол-во лута (оружия)
            var primaryWeapon = character.PrimaryWeaponItemHolder.Current as RangeWeapon;
            // The primary slot counts only if it holds a RangeWeapon and the secondary only a
            // MeleeWeapon; the weapons are counted here but not removed or added to the loot.
            if (primaryWeapon != null && primaryWeapon.Id != -1)
            {
                var wc = ItemDataBase.GetItemContext(primaryWeapon.BaseTypeID) as WeaponContext;

                if (wc != null)
                {
                    if (lootWeaponTypes.ContainsKey(wc.weaponType))
                    {
                        lootWeaponTypes[wc.weaponType]++;
                    }
                    else
                    {
                        lootWeaponTypes.Add(wc.weaponType, 1);
                    }
                }
            }
            var secondaryWeapon = character.SecondaryWeaponItemHolder.Current as MeleeWeapon;
            if (secondaryWeapon != null && secondaryWeapon.Id != -1)
            {
                var wc = ItemDataBase.GetItemContext(secondaryWeapon.BaseTypeID) as WeaponContext;

                if (wc != null)
                {
                    if (lootWeaponTypes.ContainsKey(wc.weaponType))
                    {
                        lootWeaponTypes[wc.weaponType]++;
                    }
                    else
                    {
                        lootWeaponTypes.Add(wc.weaponType, 1);
                    }
                }
            }

            // собираем лут: взятый в поезде или снаружи при стоящем поезде
            if (character.IsConnectedToCarriage)
            {
                // Bodies on a carriage are looted at any speed; a body off the train while the
                // train moves at 0.2 or faster yields no items, though its money and weapons are
                // still counted.
                trainLootCharCount += 1;
                _addCharacterInventory(inventoryLoot, character);
            }
            else if (Train.userTrain.Speed < 0.2f)
            {
                outsideLootCharCount += 1;
                _addCharacterInventory(inventoryLoot, character);
            }
                   
        }
        else
        {
            // A UID missing from the pool gives null, which OnPersonRemoved ignores.
            Person p = Game.personPool.PersonById(character.UID);
            OnPersonRemoved(p, EPersonStatState.Dead);
        }
    }

    /// <summary>
    /// Sets the state on the first row with the same UID; persons without a row from construction
    /// are ignored.
    /// </summary>
    public void OnPersonRemoved(Person person, EPersonStatState newState)
    {
        if (person != null)
        {    
            var personStat = personStatList.Find(stat => stat.personUID == person.UID);
            if (personStat != null)
            {
                personStat.personState = newState;
            }
        }        
    }

    public void OnCarriageKilled(Carriage carriage) 
    {        
        // Adds one row per call, so a carriage reported twice appears twice.
        lostCarriageList.Add(new CarriageStat {
            sprite = carriage.Icon,
            name = carriage.Name
        });
    }

}

public class EnemyStat
{
    public ESkillKind type;
    public float money;
    public int exp;
    public int quantity = 1;

    /// <summary>
    /// Sets only the skill kind; money is 0, exp keeps its default 0 and quantity is 1.
    /// </summary>
    public EnemyStat(Character model)
    {
        type = model.GetHighestSkillKind();
        money = 0f;
    }

    public EnemyStat(ESkillKind type, float money, int exp)
    {
        this.type = type;
        this.money = money;
        this.exp = exp;
    }
}

public class ArtifactStat
{
    public EEconomyGoodsType type;
    public int quantity = 1;

    public ArtifactStat(EEconomyGoodsType type, int quantity)
    {
        this.type = type;
        this.quantity = quantity;
    }
}

public class PersonStat
{
    public int personUID;
    public string name;
    public Color color;
    public Sprite sprite;
    /// <summary>
    /// Built from the person's character when the statistics object is constructed.
    /// </summary>
    public CharacterModifiersContext modifierBefore;
    public bool teammate;
    /// <summary>
    /// Keeps its default value until OnPersonRemoved sets it.
    /// </summary>
    public EPersonStatState personState;
}

public class CarriageStat 
{    
    public string name;
    public Sprite sprite;
}
