/*
 * Keeps the saved record of one game person (identity, group bit flags, hire price, dialog and a
 * CharacterModifiersContext snapshot of stats) and pairs it on demand with a live Character model
 * and a view controller. Where the person is does not live on this object: it sits in
 * Game.personPool.data, which holds the team and controlled UID collections, the town and npc
 * place lists, and the train places, and most properties read or write those collections by UID.
 * Stats such as HP and Level come from the live character when one exists and from the snapshot
 * otherwise; ApplyCharacter refreshes that snapshot before the character is destroyed. Hire, Fire,
 * Entrain, Untrain and PutToPlatform move the person between pool records and, at a station,
 * between grid cells and carriages. SpawnCharacter comes before SpawnView, and RemoveCharacter
 * tears down the view before the model. The tooltip text is cached until InvalidateTooltip or the
 * character's own invalidate flag forces a rebuild.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;


/// <summary>
/// Serializable person record that is also a price provider and a tradeable. BasePrice,
/// DiscountMask, Name and Icon let it be bought as a hire, and BuyPrice and SellPrice price other
/// tradeables through this person's store data.
/// </summary>
[Serializable]
public class Person : ICloneable, IPriceProvider, ITradeable
{
    //==============================================================
    [Flags]
    public enum EGroup
    {
        /// <summary>
        /// Each value is its own bit, so one person can carry several groups at once. The Color
        /// getter treats bit i as index i into the name color array, so inserting or reordering
        /// members shifts which color each group gets.
        /// </summary>
        None        = 0,
        Hero        = 1 << 0,
        Teammate    = 1 << 1,
        Mercenary   = 1 << 2,
        QuestGiver  = 1 << 3,
        Trader      = 1 << 4,
        Wanted      = 1 << 5,
        Misc        = 1 << 6,
        Family      = 1 << 7,
        Passenger   = 1 << 8,
        Refugee     = 1 << 9,
        FakePatient = 1 << 10,
        TalkedTo    = 1 << 11,
        Target      = 1 << 12,
        Shareholder = 1 << 13,
        Oligarch    = 1 << 14,
        Enemy       = 1 << 15,
    }

    /// <summary>
    /// Dead makes HP read 0 while no character is spawned, and it makes SpawnView refuse. A placed
    /// SpawnView sets Active.
    /// </summary>
    public enum EStatus
    {
        Inactive = 0,
        Active,
        Dead
    }

    public enum EGender
    {
        Male = 0,
        Female,
    }

    [Flags]
    public enum ERace
    {
        White = 0,
        Indian,
        Mexican,
        Afro
    }

    //==============================================================
    const string simpleHireDialog = "Database/System/DialogSystem/Characters/SimpleHire";
    /// <summary>
    /// These are written to Character.ParentId when a character is put on the station grid or the
    /// player grid. PutToPlatform later compares ParentId against the station value to decide which
    /// grid's cell to release.
    /// </summary>
    const int stationGridParentId = -12;
    const int playerGridParentId = -11;

    public static int QuestGivingPersonId = -1000000;

    /// <summary>
    /// Key used for every personPool lookup (team, controlled, town, npc and train places, homeless
    /// state). The parameterless constructor leaves it at -1, and IsGenerated compares it with
    /// PersonPool.firstGeneratedId.
    /// </summary>
    public int             UID;
    [HideInInspector]
    public int             version = 0;
    public string          name;
    [EnumFlag]
    public EGroup          group;
    public EGender         gender;
    public ERace           race;
    public SpriteRef       portrait;
    [HideInInspector]
    public EStatus         status;
    public OrganizationRef org;
    public float           priceForHire;
    public TextAssetRef    dialog;
    public WariantFList    dialogWArgs;
    public PrefabRef       characterContext;
    public float           rotationDay = 55f;
    /// <summary>
    /// Stat snapshot used whenever character is null (level, HP fraction, inventory, skills,
    /// store). ApplyCharacter replaces it with a fresh context built from the live character.
    /// </summary>
    public CharacterModifiersContext modifier;
    [NonSerialized, HideInInspector, JsonIgnore]
    public Character       character;
    [NonSerialized, HideInInspector, JsonIgnore]
    public PersonController characterController;

    /// <summary>
    /// Cached result of LocalizedToolTipText. It is valid only while _tooltipIsValid is true.
    /// </summary>
    private string _tooltipText;
    private bool _tooltipIsValid;
    /// <summary>
    /// Both flags add sections to the tooltip, and IsOnMedicalTreatment also makes IsBeside return
    /// false. Setting either flag does not clear the cached tooltip by itself, so call
    /// InvalidateTooltip after changing them.
    /// </summary>
    public bool IsImprisoned;
    public bool IsOnMedicalTreatment;

    public string Name { get { return name; } }
    public Sprite Icon { get { return portrait.obj; } }

    /// <summary>
    /// BasePriceModifier is a constant 1, so this equals priceForHire. For example, 300 gives 300.
    /// </summary>
    public float BasePrice
    {
        get
        {
            return priceForHire * BasePriceModifier;
        }
    }

    public float BasePriceModifier
    {
        get { return 1.0f; }
    }

    /// <summary>
    /// Only the Attitude bit is set. When a person is the tradeable passed to SellPrice, the
    /// TraderSkill and Amortization adjustments do not apply.
    /// </summary>
    public EDiscountMask DiscountMask
    {
        get { return EDiscountMask.Attitude; }
    }

    [JsonIgnore]
    public bool IsTeammate
    {
        // Membership is decided only by the pool's team collection. The Teammate group bit is kept
        // in step by the setter but is not consulted here.
        get { return Game.personPool.data.team.Contains(UID); }
        // Joining adds the UID and the Teammate bit, then moves any live inventory into the hero
        // chest; that move does nothing when no character is spawned. Leaving clears the bit and
        // removes the UID. Either way the cached tooltip is invalidated, because it lists
        // Teammate.
        set
        {
            if (value)
            {
                Game.personPool.data.team.Add(UID);
                group |= EGroup.Teammate;
                _moveInventoryItemsToHeroChest();
            }
            else
            {
                group &= ~EGroup.Teammate;
                Game.personPool.data.team.Remove(UID);
            }
            InvalidateTooltip();
        }
    }

    [JsonIgnore]
    public bool IsPlayerControlled
    {
        get { return Game.personPool.data.controlled.Contains(UID); }
        // Returns early when the value is unchanged, so modifier.isAIControlled and the tooltip
        // are touched only on a real change. Only the snapshot's AI flag is updated here, which is
        // why Hire also sets character.IsAIControlled on the live model.
        set
        {
            bool contains = Game.personPool.data.controlled.Contains(UID);
            if (value == contains)
            {
                return;
            }
            if (value)
            {
                Game.personPool.data.controlled.Add(UID);
            }
            else
            {
                Game.personPool.data.controlled.Remove(UID);
            }
            modifier.isAIControlled = !value;
            InvalidateTooltip();
        }
    }

    public bool IsInTown(string townName)
    {
        return Game.personPool.PersonIsInTown(UID, townName);
    }

    [JsonIgnore]
    public int TownId
    {
        get { return Game.personPool.PersonTownId(UID); }
    }

    [JsonIgnore]
    public bool IsInTrain
    {
        // True exactly when the pool holds a train place for this UID.
        get { return TrainPlace() != null; }
    }

    [JsonIgnore]
    public bool CanBeHealed
    {
        // Needs both missing HP and team membership. A full-HP teammate or a wounded non-teammate
        // gives false.
        get { return HP < BaseHP && IsTeammate; }
    }

    [JsonIgnore]
    public bool IsHomeless
    {
        get { return Game.personPool.IsHomeless(UID); }
    }

    [JsonIgnore]
    public bool IsGenerated { get { return UID >= PersonPool.firstGeneratedId; } }

    [JsonIgnore]
    public bool IsDead
    {
        get { return status == EStatus.Dead; }
    }

    [JsonIgnore]
    public bool CanSpeak
    {
        // A non-teammate who has any of the Mercenary, QuestGiver, Passenger or Trader bits.
        // HasAll with a single flag is just a test for that bit.
        get { return !IsTeammate && (group.HasAll(EGroup.Mercenary) || group.HasAll(EGroup.QuestGiver) || group.HasAll(EGroup.QuestGiver) || group.HasAll(EGroup.Passenger) || group.HasAll(EGroup.Trader)); }
    }

    public bool HasItem(QuestItemRef itemRef)
    {
        return HasItemCount(itemRef) > 0;
    }

    /// <summary>
    /// With a live character, it sums Count over inventory items whose base type matches, skipping
    /// ids the item manager cannot resolve. Without one, it sums the saved item data in the
    /// snapshot instead. For example, two matching stacks of 3 and 2 give 5, and an empty inventory
    /// gives 0.
    /// </summary>
    public int HasItemCount(QuestItemRef itemRef)
    {
        int count = 0;
        if(character != null)
        {
            foreach(var itemId in character.Inventory.Items)
            {
                var item = Game.itemManager.ItemById(itemId);
                if(item != null && item.BaseTypeID == itemRef.itemTypeUID)
                {
                    count += item.Count;
                }
            }
        }
        else
        {
            foreach(ItemSaveData itemSaveData in modifier.inventorySaveData.itemsData)
            {
                if (itemSaveData.itemTypeUID == itemRef.itemTypeUID)
                {
                    count += itemSaveData.count;
                }
            }
        }
        return count;
    }

	[JsonIgnore]
    public RepairEntityData MedicalTreatment
    {
        // Follows town place, then town id, then WorldMapTown, then heal service, then this UID's
        // repair entry. Any missing link returns null, so a person who has only a train place
        // never has treatment data.
        get
        {
            var tuple = TownLocation();
            if(tuple == null)
                return null;
            int townId = WorldMap.TownIdByName(tuple.First.id);
            if(townId == -1)
                return null;
            WorldMapTown town = Game.wmNodeManager.GetTown(townId);
            if(town == null)
                return null;
            var service = town.CharacterHealService;
            if(service == null)
                return null;
            return service.GetRepairDataByUID(this.UID);
        }
    }

    [JsonIgnore]
    public Color Color
    {
        // Requires at least as many colors as EGroup has values (None included), otherwise it logs
        // an error and returns black.
        get
        {
            int group = (int)this.group;

            if (SpecialModifiersCharacter.Context.nameColors == null || SpecialModifiersCharacter.Context.nameColors.Length < Enum.GetValues(typeof(EGroup)).Length)
            {
                Debug.LogError("Invalid name color array");
                return Color.black;
            }

            var clr = Color.gray;
            bool first = true;

            // For each set group bit, the color at that bit index is used unless it is near black.
            // The first such color is taken as is and each later one is averaged with the running
            // result, so later bits weigh more. Example: colors A, B and C for three set bits give
            // ((A+B)/2+C)/2, which is A/4+B/4+C/2. With no usable bit the result stays gray.
            for (int i = 0; i < SpecialModifiersCharacter.Context.nameColors.Length; ++i)
            {
                if ((group & (1 << i)) > 0)
                {
                    var c = SpecialModifiersCharacter.Context.nameColors[i];
                    if (c.r < 0.0001f && c.g < 0.0001f && c.b < 0.0001f)
                    {
                        continue;
                    }
                    if (first)
                    {
                        clr = c;
                        first = false;
                    }
                    else
                    {
                        clr = (clr + c) / 2f;
                    }
                }
            }
            return clr;
        }
    }

    [JsonIgnore]
    public int Level
    {
        get
        {
            if (character != null)
            {
                return character.Level;
            }
            return modifier.level;
        }
    }

    [JsonIgnore]
    public float HP
    {
        // The snapshot stores HP as a fraction of base HP. For example, an hpModifier of 0.5 with
        // a base of 200 reads as 100.
        get
        {
            if (character != null)
            {
                return character.Hp;
            }
            if (status == EStatus.Dead)
            {
                return 0f;
            }
            float baseHp = modifier.GetBaseHP();
            return modifier.hpModifier * baseHp;
        }
    }

    [JsonIgnore]
    public float BaseHP
    {
        get
        {
            if (character != null)
            {
                return character.BaseHp;
            }
            return modifier.GetBaseHP();
        }
    }

    [JsonIgnore]
    public float RelativeHP
    {
        // Returns 0 when base HP is zero, so the division below cannot divide by zero. A live
        // character supplies its own ratio.
        get
        {
            if (MathHelper.IsZero(BaseHP))
            {
                return 0f;
            }
            if (character != null)
            {
                return character.RelativeHp;
            }

            return HP / BaseHP;
        }
    }

    [JsonIgnore]
    public string LocalizedName
    {
        get { return UIHelper.LocalizedPersonName(name); }
    }

    [JsonIgnore]
    public string LocalizedFirstName
    {
        get { return FirstName.Localize(ELCategory.Name); }
    }

    [JsonIgnore]
    public string LocalizedLastName
    {
        get { return LastName.Localize(ELCategory.Name); }
    }

    [JsonIgnore]
    public string FirstName
    {
        get
        {
            // Text before the first space, or the whole name when there is none. An empty name
            // gives an empty string.
            string[] parts = name.Split(' ');
            return parts[0];
        }
    }

    [JsonIgnore]
    public string LastName
    {
        // Rejoins every part after the first with single spaces. "Ann Lee Moss" gives "Lee Moss",
        // and a one-word name gives an empty string.
        get
        {
            string[] parts = name.Split(' ');
            string lastName = string.Empty;
            for (int i = 1; i < parts.Length; ++i)
            {
                if (i > 1)
                {
                    lastName += " ";
                }
                lastName += parts[i];
            }
            return lastName;
        }
    }

    [JsonIgnore]
    public string LocalizedToolTipText
    {
        // The character's InvalidateTooltip flag is consumed here (reset to false) and forces a
        // rebuild even if the cache looked valid.
        get
        {
            if (character != null && character.InvalidateTooltip)
            {
                character.InvalidateTooltip = false;
                _tooltipIsValid = false;
            }
            if (_tooltipIsValid)
            {
                return _tooltipText;
            }
            StringBuilder text = new StringBuilder(LocalizedName.SetColor(UIHelper.ClrHighlight));

            // Labels are joined with ", " only between entries. A teammate who is also a passenger
            // shows the localized form of "Teammate, Passenger".
            string groups = string.Empty;
            if (IsTeammate)
            {
                groups += (string.IsNullOrEmpty(groups) ? string.Empty : ", ") + "Teammate".Localize(ELCategory.Person);
            }
            if (group.HasAll(EGroup.Passenger))
            {
                groups += (string.IsNullOrEmpty(groups) ? string.Empty : ", ") + "Passenger".Localize(ELCategory.Person);
            }
            if (group.HasAll(EGroup.Refugee))
            {
                groups += (string.IsNullOrEmpty(groups) ? string.Empty : ", ") + "Refugee".Localize(ELCategory.Person);
            }
            if (group.HasAll(EGroup.Target))
            {
                groups += (string.IsNullOrEmpty(groups) ? string.Empty : ", ") + "Target".Localize(ELCategory.Person);
            }
            if (!string.IsNullOrEmpty(groups))
            {
                text.Append(Environment.NewLine);
                text.Append(groups);
            }

            // Current HP is rounded up while the base is shown with no decimals. For example, 45.2
            // of 100 shows as 46/100 followed by the percentage from RelativeHP.
            if (IsPlayerControlled)
            {
                text.Append(Environment.NewLine);
                text.Append("HP".Localize(ELCategory.UGUI) + ": " + Mathf.CeilToInt(HP) + "/" + BaseHP.ToString("0"));
                text.Append(" (" + UIHelper.PercentToStringFormat(RelativeHP, "F1", true).SetColor(UIHelper.ClrHighlight) + ")");

                // Kit lines need a spawned character and the matching skill above 0. The kit
                // percentages divide by the kit base values directly.
                if (character != null)
                {
                    if (character.HealSkill.SkillLevel > 0)
                    {
                        text.Append(Environment.NewLine);
                        text.Append("Medical kit".Localize(ELCategory.UGUI) + ": " + Mathf.CeilToInt(character.MedkitHp) + "/" + character.MedkitBaseHp.ToString("0"));
                        text.Append(" (" + UIHelper.PercentToStringFormat(character.MedkitHp / character.MedkitBaseHp, "F1", true).SetColor(UIHelper.ClrHighlight) + ")");
                    }
                    if (character.FixSkill.SkillLevel > 0)
                    {
                        text.Append(Environment.NewLine);
                        text.Append("Repair kit".Localize(ELCategory.UGUI) + ": " + Mathf.CeilToInt(character.RepairKitHp) + "/" + character.RepairKitBaseHp.ToString("0"));
                        text.Append(" (" + UIHelper.PercentToStringFormat(character.RepairKitHp / character.RepairKitBaseHp, "F1", true).SetColor(UIHelper.ClrHighlight) + ")");
                    }
                }
            }

            if (IsOnMedicalTreatment)
            {
                var data = MedicalTreatment;
                if(data != null)
                {
                    text.Append(Environment.NewLine);
                    // The placeholder is replaced across the whole builder after the localized
                    // line is appended, so the localized text must keep the literal {time} token.
                    text.Append("Healing will last: {time}".Localize(ELCategory.GameLogic));
                    text.Replace("{time}", UIHelper.HoursToString(data.serviceTimeLeft, true).SetColor(UIHelper.ClrHighlight));
                }
            }

            if (IsImprisoned)
            {
                Prisoner prisoner = Game.jailManager.FindPrisonerById(UID);
                if (prisoner != null)
                {
                    text.Append(Environment.NewLine);

                    // AppendLine puts the redemption line on its own row. Both {term} and {money}
                    // are then replaced builder-wide once both lines are in.
                    text.AppendLine("Imprisoned for {term} day(s)".Localize(ELCategory.GameLogic));
                    text.Append("Redemption is {money}".Localize(ELCategory.GameLogic));

                    text.Replace("{term}", prisoner.RemainingTermToString().SetColor(UIHelper.ClrHighlight));
                    text.Replace("{money}", UIHelper.MoneyToString(prisoner.Deposit, true, false, false).SetColor(UIHelper.ClrHighlight));
                }
            }

            // The rebuilt text is stored and marked valid, so later reads return it unchanged
            // until the next invalidation.
            _tooltipText = text.ToString();
            _tooltipIsValid = true;

            return _tooltipText;
        }
    }

    public void InvalidateTooltip()
    {
        _tooltipIsValid = false;
    }

    /// <summary>
    /// Compares town ids, and any person who has a train place counts as being at the player's
    /// current node. A person with neither a town place nor a train place gets -1, so two such
    /// persons count as beside each other, while treatment on either side always gives false.
    /// </summary>
    public bool IsBeside(Person other)
    {
        if (this == other)
        {
            return true;
        }

        if(IsOnMedicalTreatment || other.IsOnMedicalTreatment)
        {
            return false;
        }

        PersonTrainPlace place = this.TrainPlace();
        PersonTrainPlace otherPlace = other.TrainPlace();
        Tuple<PersonTownLocation, PersonTownPlace> townPlace = TownLocation();
        Tuple<PersonTownLocation, PersonTownPlace> otherTownPlace = other.TownLocation();

        int currentTownNodeId = Game.player.CurrentNodeId;

        int townId = townPlace != null ? WorldMap.TownIdByName(townPlace.First.id) : -1;
        int otherTownId = otherTownPlace != null ? WorldMap.TownIdByName(otherTownPlace.First.id) : -1;

        if (place != null)
        {
            townId = currentTownNodeId;
        }

        if (otherPlace != null)
        {
            otherTownId = currentTownNodeId;
        }

        if (townId != otherTownId)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Copies the id list first because RemoveItem changes the inventory while the items are moved.
    /// It is called both from the IsTeammate setter and from SpawnCharacter, so items reach the
    /// hero chest whichever comes first.
    /// </summary>
    void _moveInventoryItemsToHeroChest()
    {
        if (character == null)
        {
            return;
        }
        List<int> itemsList = new List<int>(character.Inventory.Items);

        foreach (int itemId in itemsList)
        {
            IItemable item = Game.itemManager.ItemById(itemId);
            character.Inventory.RemoveItem(item);
            Game.player.HeroChest.AddItem(item);
        }

    }

    /// Spawns concrete Character model
    public Character SpawnCharacter(bool isEnemy = false)
    {
        // Returns an existing model unchanged; in that case isEnemy is ignored.
        if (character != null)
        {
            return character;
        }

        // With no context path there is nothing to build from, so it logs and returns null without
        // changing any state.
        if (string.IsNullOrEmpty(characterContext.path))
        {
            Debug.LogError("Undefined context for person " + name);
            return null;
        }

        character = Character.Factory.Instance.CreateModelFromUri(characterContext.path);
        if (character == null)
        {
            Debug.LogError("Could not create Character for person " + name);
            return null;
        }

        // The new model starts idle, is registered with the CharacterManager when one exists, and
        // then takes its data from this person through ApplyPerson.
        character.PrimaryState = BaseState.Factory.Idle;
        character.IsEnemy = isEnemy;

        if (CharacterManager.instance != null)
        {
            CharacterManager.instance.Add(character);
        }

        character.ApplyPerson(this);

        if (IsTeammate)
        {
            _moveInventoryItemsToHeroChest();
        }

        return character;
    }

    public Character SpawnView(bool withPlacement = false)
    {
        // A feature switch keyed on the person's groups can suppress the view. It defaults to
        // allowed.
        if (!Game.featureManager.FeatureValue(new PersonGroupWhatKey(group), true))
        {
            return null;
        }

        if (status == EStatus.Dead)
        {
            Debug.LogError("Can't spawn view for dead person " + name);
            return null;
        }
        // AI-run bandits appear only at night. The window wraps midnight, hence the OR. With a
        // begin hour of 22 and an end of 5, hours 23 and 3 count as night and hour 12 does not, so
        // 12 returns null.
        bool banditAIControlled = org.IsPartOf(Factions.Bandits) && !IsPlayerControlled;
        float time = Game.timeLine.DayHour;
        bool nightTime = time >= PersonPool.options.nightlifeBeginHour || time < PersonPool.options.nightlifeEndHour;
        if (!nightTime && banditAIControlled)
        {
            return null;
        }
        if (character == null)
        {
            SpawnCharacter();
        }
        if (character == null)
        {
            return null;
        }

        // An existing controller means the view is already built. The character is returned
        // without placing it again.
        if(characterController != null)
        {
            return character;
        }

        CharacterView view;
        // A null view is only logged. The method carries on and still returns the character.
        Character.Factory.Instance.CreateViewController(character, out view, out characterController);
        if (view == null)
        {
            UnityEngine.Debug.LogError("<color=brown>PP: Could not create view for person " + name + " [" + UID + "], context '" + character.ContextUri + "'</color>");
        }

        character.PrimaryState = BaseState.Factory.Idle;

        if (withPlacement && CharacterManager.instance != null)
        {
            Tuple<PersonTownLocation, PersonTownPlace> location = TownLocation();
            if (location != null)
            {
                // Platform places go on the market grid and every other place type goes on the
                // warehouse grid.
                Grid grid = location.Second.type == PersonTownPlace.EType.TownPlatform ? ItemManager.MarketGrid : ItemManager.WarehouseGrid;
                CellPositionContext positionContext = location.Second.cellPosition;

                Cell cell = null;
                // A stored cell whose column or row is outside the grid gets a random in-range
                // replacement for that coordinate. A stored cell that is not valid at all falls
                // back to a random free cell, or to any grid cell when no free list is returned.
                if (positionContext.IsValid)
                {
                    if (positionContext.col >= grid.ColumnCount)
                    {
                        positionContext.col = Game.random.Range(0, grid.ColumnCount);
                    }
                    if (positionContext.row >= grid.RowCount)
                    {
                        positionContext.row = Game.random.Range(0, grid.RowCount);
                    }

                    cell = grid[positionContext.col, positionContext.row];
                }
                else
                {
                    List<Cell> freeCells;
                    OwnershipHelper.GridHaveEmptySpace(grid, out freeCells);
                    if(freeCells == null)
                    {
                        freeCells = new List<Cell>(grid.Cells);
                    }
                    cell = positionContext.IsValid && positionContext.col < grid.ColumnCount && positionContext.row < grid.RowCount ? grid[positionContext.col, positionContext.row] : freeCells[Game.random.Range(0, freeCells.Count)];
                }

                cell.Occupy(character);

                character.ParentId = grid.Id;
                character.SetPosition(cell.Position);
                character.Direction = MathHelper.YawToDirection(positionContext.angle);
            }
            else if (Train.userTrain != null)
            {
                PersonTrainPlace place = TrainPlace();
                if (place != null)
                {
                    character.Direction = MathHelper.YawToDirection(place.cellPosition.angle);
                    character.AssignedCarriageUID = place.assignedCarriageUID;
                    Train.userTrain.SpawnCharacter(character, place.cellPosition.col, place.cellPosition.row, Train.userTrain.GetCarriageByUID(place.spawnCarriageUID));
                }
            }

            // The status becomes Active only on this placement path, not on a plain SpawnView
            // call.
            status = EStatus.Active;
        }

        InvalidateTooltip();

        return character;
    }

    /// <summary>
    /// Frees the occupied station cell when the person has a town place and the game is at a
    /// station, checking that the stored cell is valid and inside the grid. Otherwise it detaches
    /// the character from the train. The model itself is kept, and clearing the controller lets
    /// SpawnView build a new view later.
    /// </summary>
    public void RemoveView()
    {
        if (character == null)
        {
            return;
        }

        if (characterController != null)
        {
            Tuple<PersonTownLocation, PersonTownPlace> location = TownLocation();
            if (location != null && Game.IsStation)
            {
                Grid grid = location.Second.type == PersonTownPlace.EType.TownPlatform ? ItemManager.MarketGrid : ItemManager.WarehouseGrid;
                CellPositionContext positionContext = location.Second.cellPosition;
                if (positionContext != null && positionContext.IsValid && grid != null && positionContext.col < grid.ColumnCount && positionContext.row < grid.RowCount)
                {
                    Cell cell = grid[positionContext.col, positionContext.row];
                    cell.Release(character);
                }
            }
            else if (Train.userTrain != null && character.IsConnectedToCarriage)
            {
                Train.userTrain.DisembarkingCharacter(character);
            }
            character.DestroyViewController();
            characterController = null;
        }
    }

    /// <summary>
    /// The order matters. The view goes first while the character still exists to release its cell.
    /// ApplyCharacter then saves stats into the snapshot before the model is unregistered,
    /// destroyed and dropped.
    /// </summary>
    public void RemoveCharacter()
    {
        if (character == null)
        {
            return;
        }

        RemoveView();

        ApplyCharacter();

        if (CharacterManager.instance != null)
        {
            CharacterManager.instance.Remove(character);
        }
        character.Destroy();
        character = null;
    }

    /// <summary>
    /// The store is brought up to the current date before the snapshot is taken, so the saved store
    /// data is current. With no character nothing changes.
    /// </summary>
    public void ApplyCharacter()
    {
        if(character != null)
        {
            if(character.IsStoreEnabled)
            {
                character.Store.UpdateStore(Game.timeLine.Date);
            }
            modifier = new CharacterModifiersContext(character);
        }
    }

    public PersonTrainPlace TrainPlace()
    {
        return Game.personPool.data.train.TrainPlace(UID);
    }
    /// <summary>
    /// Scans town locations and then npc locations, returning the first place with this UID
    /// together with the location that holds it. Callers can then edit the place or remove it from
    /// location.places. It returns null when none is found.
    /// </summary>
    public Tuple<PersonTownLocation, PersonTownPlace> TownLocation()
    {
        foreach(var loc in Game.personPool.data.towns)
        {
            foreach(var pl in loc.places)
            {
                if (pl.personUID == UID)
                {
                    return new Tuple<PersonTownLocation, PersonTownPlace>(loc, pl);
                }
            }
        }

        foreach (var loc in Game.personPool.data.npcs)
        {
            foreach (var pl in loc.places)
            {
                if (pl.personUID == UID)
                {
                    return new Tuple<PersonTownLocation, PersonTownPlace>(loc, pl);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// A train place is removed through the train data. Otherwise the town place is removed, and
    /// when the game is at a station in that same town, the station grid cell is released first. In
    /// both cases the person is marked homeless.
    /// </summary>
    public void RemovePlace()
    {
        PersonTrainPlace trainPlace = this.TrainPlace();
        if (trainPlace != null)
        {
            Game.personPool.data.train.RemovePerson(UID);
        }
        else
        {
            var townLocationPlace = this.TownLocation();
            if (townLocationPlace != null)
            {
                PersonTownPlace place = townLocationPlace.Second;
                if (Game.IsStation && townLocationPlace.First.IsCurrentTown)
                {
                    Grid grid = place.type == PersonTownPlace.EType.TownPlatform ? Station.Instance.StationGrid : Station.Instance.PlayerGrid;
                    Cell cell = grid != null && place.cellPosition.IsValid ? grid.GetCell(place.cellPosition) : null;
                    if (cell != null && character != null)
                    {
                        cell.Release(character);
                    }
                }
                townLocationPlace.First.places.Remove(place);
            }
        }

        Game.personPool.SetHomeless(UID, true);

        InvalidateTooltip();
    }

    /// <summary>
    /// Returns the location id of the town or npc place, or null when the person has no such place.
    /// </summary>
    public string TownNameIfNotInTrain()
    {
        Tuple<PersonTownLocation, PersonTownPlace> loc = this.TownLocation();
        if (loc != null)
        {
            return loc.First.id;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Resolves the same location id to a world map town id, or gives -1 when there is no place.
    /// </summary>
    public int TownIdIfNotInTrain()
    {
        Tuple<PersonTownLocation, PersonTownPlace> loc = this.TownLocation();
        return loc != null ? WorldMap.TownIdByName(loc.First.id) : -1;
    }

    /// <summary>
    /// A person who already carries the Teammate bit passes without money, matching Hire's skipped
    /// payment. For example, with money 250 and a price of 300, the result is false unless that bit
    /// is set.
    /// </summary>
    public bool CanBeHired
    {
        get
        {
            return !IsTeammate && (Game.player.Money >= priceForHire || group.HasAll(EGroup.Teammate));
        }
    }

    public bool CanEnterTrain
    {
        get
        {
            Carriage emptySpaceCarriage;
            Cell emptyCell;
            return CheckEnterTrain(out emptySpaceCarriage, out emptyCell);
        }
    }

    /// <summary>
    /// Uses the character's position, or the origin when no character is spawned. It retries
    /// NearestCarriages with the other flag when the first query finds none, then picks a random
    /// free cell in the first carriage that has space. Train.userTrain must exist.
    /// </summary>
    public bool CheckEnterTrain(out Carriage carriage, out Cell cell)
    {
        carriage = null;
        cell = null;
        Vector3 position = character != null ? character.Position : Vector3.zero; 
        List<Carriage> nearestCarriages = Train.userTrain.NearestCarriages(position, false);

        if (nearestCarriages.Count == 0)
        {
            nearestCarriages = Train.userTrain.NearestCarriages(position, true);
        }
        if(nearestCarriages.Count == 0)
        {
            return false;
        }
        foreach (Carriage trainPart in nearestCarriages)
        {
            List<Cell> freeCells;
            bool haveSpace = OwnershipHelper.CarriageHaveEmptySpace(trainPart, out freeCells, true);
            if (!haveSpace)
            {
                continue;
            }
            carriage = trainPart;
            cell = freeCells[Game.random.Range(0, freeCells.Count)];
            return true;
        }

        return false;
    }

    /// <summary>
    /// Spawns the model if needed and charges the hire price unless the Teammate bit is already
    /// set. A failed spawn or payment returns false before any state changes.
    /// </summary>
    public bool Hire()
    {
        if (character == null)
        {
            SpawnCharacter();
        }
        if (character == null)
        {
            return false;
        }
        if (!group.HasAll(EGroup.Teammate) && !Game.player.Buy(this, this, EPayment.CharacterHire))
        {
            return false;
        }


        // IsTeammate comes first so the inventory moves to the hero chest. IsPlayerControlled must
        // be set before Entrain, which rejects persons that are not player-controlled.
        IsTeammate = true;
        IsPlayerControlled = true;
        character.IsEnemy = false;
        character.IsOwnedByPlayer = true;
        character.IsAIControlled = false;
        Game.personPool.HireFireAnalytics(UID, true);

        UIManager.instance.InfoPanel.AddText("{person} joined the team".Localize(ELCategory.Person).Replace("{person}", UIHelper.LocalizedPersonName(name).SetColor(UIHelper.ClrHighlight)));
        
        // Entrain runs without a notice. If it fails, the existing town place is retyped as a
        // player platform so the hire still stays with the player's side.
        if (!Entrain(false))
        {
            Tuple<PersonTownLocation, PersonTownPlace> loc = TownLocation();
            if (loc != null)
            {
                loc.Second.type = PersonTownPlace.EType.PlayerPlatform;
            }
        }

        if (characterController == null && Game.IsStation)
        {
            SpawnView(true);
        }

        // The snapshot is refreshed after all flags are set. Prices are recalculated only when the
        // new member has a trade skill.
        ApplyCharacter();

        if (!Game.IsWorldMap)
        {
            UIManager.instance.CharacterPanel.Rebuild(false);
        }

        if (!Game.IsAction)
        {
            UIManager.instance.UpdateEventPanel(false);
            UIManager.instance.PanelTop.UpdateInfo();
        }

        int skill = character != null ? character.TradeSkill.SkillLevel : modifier.skillContext.tradeSkillContext.level;
        if (skill > 0)
        {
            Game.economyManager.UpdatePrices();
        }
        return true;
    }

    public bool Fire()
    {
        // The hero and non-teammates cannot be fired. This returns false with no state change.
        if (this == Game.personPool.Hero() || !IsTeammate)
        {
            return false;
        }

        IsTeammate = false;
        IsPlayerControlled = false;
        // A person in the train is put off it silently. Otherwise, at a station in the person's
        // own town, the place is removed and the character is moved to the nearest free station
        // grid cell. Elsewhere the town place becomes a town platform with a reset cell.
        if (IsInTrain)
        {
            Untrain(false);
        }
        else
        {
            Tuple<PersonTownLocation, PersonTownPlace> loc = TownLocation();
            if (loc != null)
            {
                PersonTownLocation location = loc.First;
                PersonTownPlace personTownPlace = loc.Second;
                if (Game.IsStation && location.IsCurrentTown && Station.Instance != null)
                {
                    RemovePlace();
                    List<Cell> freeCells;
                    if (OwnershipHelper.GridHaveEmptySpace(Station.Instance.StationGrid, out freeCells))
                    {
                        character.ParentId = stationGridParentId;

                        Cell cell = OwnershipHelper.FindNearestCell(character.Position, freeCells);
                        if (cell != null)
                        {
                            character.Position = cell.Position;
                            cell.Occupy(character);
                        }

                        character.UpdateAssignation(null);
                    }
                    Station.Instance.UpdatePlayerCharacters();
                }
                else
                {
                    personTownPlace.type = PersonTownPlace.EType.TownPlatform;
                    personTownPlace.cellPosition = new CellPositionContext();
                }
            }
        }

        // The fired person's dialog is replaced by the simple hire dialog loaded from Resources.
        dialog = new TextAssetRef();
        dialog.path = simpleHireDialog;
        dialog.obj = string.IsNullOrEmpty(simpleHireDialog) ? null : Resources.Load(simpleHireDialog, typeof(TextAsset)) as TextAsset;

        Game.personPool.HireFireAnalytics(UID, false);
        if (UIManager.IsAlive)
        {
            UIManager.instance.InfoPanel.AddText("{person} left the team".Localize(ELCategory.Person).Replace("{person}", UIHelper.LocalizedPersonName(name).SetColor(UIHelper.ClrHighlight)));
            if (Game.IsStation)
            {
                UIManager.instance.CharacterPanel.Rebuild(false);
            }
        }
        int skill = character != null ? character.TradeSkill.SkillLevel : modifier.skillContext.tradeSkillContext.level;
        if (skill > 0)
        {
            Game.economyManager.UpdatePrices();
        }
        return true;
    }

    /// <summary>
    /// A null destination means the current town. At a station in that town the character is moved
    /// physically: it leaves its carriage or previous cell (the grid is chosen by ParentId) and
    /// occupies a cell on the player or station grid. The pool place is then replaced with one that
    /// records that cell.
    /// </summary>
    public bool PutToPlatform(string destinationTownName, bool forceFindEmptyCell = false)
    {
        if(destinationTownName == null)
        {
            destinationTownName = Game.player.CurrentTownName;
        }

        if (Game.IsStation && Station.Instance != null && destinationTownName == Game.player.CurrentTownName)
        {
            if (character == null)
            {
                SpawnCharacter();
            }

            Grid grid = IsPlayerControlled ? Station.Instance.PlayerGrid : Station.Instance.StationGrid;
            Cell cell = forceFindEmptyCell ? grid.GetNearestSpawnCell(character.Position) : grid.GetCellForPos(character.Position, false);
            if (cell == null)
            {
                Debug.LogError("Could not find free cell on platform to put Character");
                return false;
            }

            if (character.IsConnectedToCarriage)
            {
                Train.userTrain.DisembarkingCharacter(character);
            }
            else
            {
                Grid prevGrid = character.ParentId == stationGridParentId ? Station.Instance.StationGrid : Station.Instance.PlayerGrid;
                Cell prevCell = prevGrid.GetCellForPos(character.Position, false);
                prevCell.Release(character);
            }

            character.ParentId = grid.Id;
            character.Position = cell.Position;
            cell.Occupy(character);

            PersonTownLocation loc = Game.personPool.GetTownLocation(destinationTownName);
            if (loc != null)
            {
                RemovePlace();
                PersonTownPlace place = new PersonTownPlace(character);
                place.cellPosition = new CellPositionContext(cell);
                loc.AddPlace(place);
            }
        }
        else
        {
            // Off station, a place in the same town only changes its type, resetting the cell when
            // the type differs. A different town gets a new place with an unset cell; if that town
            // is not found, the person is left homeless and true is still returned.
            PersonTownPlace.EType type = (IsPlayerControlled ? PersonTownPlace.EType.PlayerPlatform : PersonTownPlace.EType.TownPlatform);
            Tuple<PersonTownLocation, PersonTownPlace> loc = TownLocation();
            if (loc != null && loc.First.id == destinationTownName)
            {
                if (loc.Second.type != type)
                {
                    loc.Second.type = type;
                    loc.Second.cellPosition = new CellPositionContext();
                }
            }
            else
            {
                RemovePlace();
                PersonTownLocation dloc = Game.personPool.GetTownLocation(destinationTownName);
                if (dloc != null)
                {
                    PersonTownPlace place = new PersonTownPlace(this, -1, -1, type);
                    dloc.AddPlace(place);
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Requires player control and no existing train place, and checks capacity separately for crew
    /// (teammates) and passengers.
    /// </summary>
    public bool Entrain(bool notify = true)
    {
        if (!IsPlayerControlled)
        {
            UnityEngine.Debug.LogError("Can't entrain AI-controlled person " + name + " [" + UID + "]");
            return false;
        }

        if (IsInTrain)
        {
            return false;
        }

        bool noSpace = IsTeammate && !Train.userTrain.TrainHaveSpaceForCrew || !IsTeammate && !Train.userTrain.TrainHaveSpaceForPassenger;

        if (noSpace)
        {
            UnityEngine.Debug.LogError("Can't entrain person " + name + " [" + UID + "]: no free space in train");
            return false;
        }

        if (character == null)
        {
            SpawnCharacter();
        }
        if (character == null)
        {
            return false;
        }

        if (Game.IsStation && character != null)
        {
            Carriage carriage;
            Cell cell;
            if (CheckEnterTrain(out carriage, out cell))
            {
                // The pre-entry position, direction and parent are saved so that, with the
                // walk-on-station debug flag, the character can be put back and walked to its
                // carriage cell by the crew manager.
                Vector3 characterPos = character.Position;
                Vector3 characterDir = character.Direction;
                int characterParentId = character.ParentId;
                carriage.EnterCharacter(character, cell);
                if (IsTeammate)
                {
                    character.UpdateAssignation(carriage);
                }

                Game.personPool.UpdateLocation(character, Station.Instance);

                if (characterController == null)
                {
                    SpawnView(true);
                }

                if (SpecialModifiersDebugFlags.Context.characterWalkOnStation && StationCrewManager.instance != null)
                {
                    character.Position = characterPos;
                    character.Direction = characterDir;
                    character.ParentId = characterParentId;
                    StationCrewManager.instance.MoveCharacterFromStationToTrain(character, cell, carriage, true);
                }
            }
            else
            {
                return false;
            }

            if (UIManager.IsAlive)
            {
                UIManager.instance.UpdateEventPanel(false);
                UIManager.instance.PanelTrainInfo.UpdateInfo();
                UIManager.instance.CharacterPanel.Rebuild(false);
            }
        }
        else
        {
            // Away from a station there is no grid, so the place is removed and the person enters
            // a random carriage with no cell and gets a train place record.
            RemovePlace();

            Carriage carriage = Train.userTrain.Carriages[Game.random.Range(0, Train.userTrain.Carriages.Count)];

            if (carriage != null)
            {
                carriage.EnterCharacter(character, null);

                PersonTrainPlace place = new PersonTrainPlace(character, carriage);
                Game.personPool.data.train.AddPlace(place);
            }
        }
        if (notify && UIManager.IsAlive)
        {
            string notification = "{person} entrained".Localize(ELCategory.Person).Replace("{person}", UIHelper.LocalizedPersonName(name).SetColor(UIHelper.ClrHighlight));
            UIManager.instance.InfoPanel.AddText(notification);
        }
        return true;
    }

    /// <summary>
    /// At a station it acts only on a character attached to a carriage and needs a pool location
    /// for the current town. The character is detached, given the nearest free cell on the player
    /// or station grid, and recorded as a new town place with that cell.
    /// </summary>
    public void Untrain(bool notify = true)
    {
        if (Station.Instance != null)
        {
            if (character == null || !character.IsConnectedToCarriage)
            {
                return;
            }

            var station = Station.Instance;
            if(station.CurrentTown == null)
            {
                Debug.LogError("Could not untrain person on invalid station");
                return;
            }

            PersonTownLocation loc = Game.personPool.data.GetTownLocation(station.CurrentTown.Name);
            if(loc == null)
            {
                Debug.LogError("Could not find location for town " + station.CurrentTown.Name);
                return;
            }

            if (CarriageManager.instance != null)
            {
                Train.userTrain.DisembarkingCharacter(character);
            }

            Game.personPool.RemovePlace(UID);

            List<Cell> freeCells;
            if (OwnershipHelper.GridHaveEmptySpace(IsPlayerControlled ? station.PlayerGrid : station.StationGrid, out freeCells))
            {
                Cell cell = OwnershipHelper.FindNearestCell(character.Position, freeCells);
                character.Position = cell.Position;
                // The parent id and the grid come from the live character's AI flag, not from
                // IsPlayerControlled, so both should agree before calling this.
                character.ParentId = (character.IsAIControlled ? stationGridParentId : playerGridParentId);
                cell.Occupy(character);

                character.UpdateAssignation(null);
            }

            PersonTownPlace place = new PersonTownPlace(character);
            Grid grid = character.IsAIControlled ? station.StationGrid : station.PlayerGrid;
            place.cellPosition = new CellPositionContext(character, grid);
            loc.AddPlace(place);

            if (UIManager.IsAlive)
            {
                UIManager.instance.UpdateEventPanel(false);
                UIManager.instance.PanelTrainInfo.UpdateInfo();
                UIManager.instance.CharacterPanel.Rebuild(false);
            }
        }
        else
        {
            // Away from a station, only a person with a train place is moved. The new town place
            // is typed by control and has an unset cell position.
            PersonTrainPlace place = TrainPlace();
            if (place == null)
            {
                return;
            }
            Game.personPool.RemovePlace(UID);

            PersonTownLocation loc = Game.personPool.GetTownLocation(Game.player.CurrentTownName);
            if (loc != null)
            {
                PersonTownPlace personPlace = new PersonTownPlace()
                {
                    type = (IsPlayerControlled ? PersonTownPlace.EType.PlayerPlatform : PersonTownPlace.EType.TownPlatform),
                    cellPosition = new CellPositionContext(),
                    personUID = UID,
                };
                loc.AddPlace(personPlace);
            }

            if (UIManager.IsAlive && !Game.IsAction)
            {
                UIManager.instance.UpdateEventPanel(false);
                UIManager.instance.PanelTop.UpdateInfo();
            }
        }

        if (notify && UIManager.IsAlive)
        {
            string notification = "{person} left the train".Localize(ELCategory.Person).Replace("{person}", UIHelper.LocalizedPersonName(name).SetColor(UIHelper.ClrHighlight));
            UIManager.instance.InfoPanel.AddText(notification);
        }
    }

    //--------------------------------------------------------------------------
    //  Constructors:
    //--------------------------------------------------------------------------
    public Person()
    {
        // UID -1 and non-null reference fields let the default object be serialized and
        // dereferenced before real data is loaded.
        UID = -1;
        dialog = new TextAssetRef();
        dialogWArgs = new WariantFList();
        characterContext = new PrefabRef();
        org = new OrganizationRef();
        modifier = new CharacterModifiersContext();
    }

    public Person(int _uid, ERace _race = ERace.White, EGender _gender = EGender.Male, string _name = "")
    {
        UID = _uid;
        race = _race;
        gender = _gender;
        name = _name;
        dialog = new TextAssetRef();
        dialogWArgs = new WariantFList();
        characterContext = new PrefabRef();
        org = new OrganizationRef();
        modifier = new CharacterModifiersContext();
    }

    /// <summary>
    /// Reference fields are rebuilt through their copy constructors. The live character, the
    /// controller and the tooltip cache are not carried over, so the copy starts detached and
    /// rebuilds its tooltip on first read.
    /// </summary>
    public Person(Person other)
    {
        UID = other.UID;
        version = other.version;
        name = other.name;
        group = other.group;
        gender = other.gender;
        race = other.race;
        portrait = new SpriteRef(other.portrait);
        status = other.status;
        org = new OrganizationRef(other.org);
        priceForHire = other.priceForHire;
        rotationDay = other.rotationDay;
        dialog = new TextAssetRef(other.dialog);
        dialogWArgs = new WariantFList(other.dialogWArgs);
        characterContext = new PrefabRef(other.characterContext);
        modifier = new CharacterModifiersContext(other.modifier);
        character = null;
        characterController = null;
        _tooltipText = null;
        _tooltipIsValid = false;
        IsImprisoned = other.IsImprisoned;
        IsOnMedicalTreatment = other.IsOnMedicalTreatment;
    }

    public object Clone()
    {
        return new Person(this);
    }

    /// <summary>
    /// Nothing happens without the survival skill, or once relative HP is at or above the skill's
    /// regeneration limit.
    /// </summary>
    public void Regenerate(int hours)
    {
        int level = character != null ? character.SurviveSkill.SkillLevel : modifier.skillContext.surviveSkillContext.level;

        if (level == 0)
        {
            return;
        }

        float limit = character != null ? character.SurviveSkill.RegenerationLimit : SurviveSkill.GetRegenerationLimit(level);

        bool needsRegen = character != null ? character.RelativeHp < limit : modifier.hpModifier < limit;
        if (!needsRegen)
        {
            return;
        }

        if (character != null)
        {
            float regenerateHp = character.SurviveSkill.RegenerationSpeed * hours;
            if (regenerateHp > 0)
            {
                character.AcceptFix(regenerateHp);
            }
        }
        else
        {
            // The snapshot path adds speed × hours, clamped between current and base HP, and
            // stores the result back as a fraction. Example: base 200 at 0.4 is 80 HP; a speed of
            // 5 for 4 hours adds 20, giving 100 and a stored fraction of 0.5. Zero or negative
            // hours change nothing.
            float regenerateHp = SurviveSkill.GetRegenerationSpeed(level) * hours;
            if (regenerateHp > 0)
            {
                float baseHp = modifier.GetBaseHP();
                float hp = modifier.hpModifier * baseHp;
                hp = Mathf.Clamp(hp + regenerateHp, hp, baseHp);
                modifier.hpModifier = hp / baseHp;
            }
        }
    }

    /// <summary>
    /// Base price times the store's trade bonus when this person's store is active, otherwise times
    /// 1.
    /// </summary>
    public float BuyPrice(ITradeable tradeable, int count = 1)
    {
        float price = tradeable.BasePrice;
        float tradeBonus = modifier.storeData != null && modifier.storeData.IsActive ? modifier.storeData.tradeBonus : 1f;
        return price * tradeBonus;
    }

    /// <summary>
    /// Starts from the store bonus, adds the player's trade skill modifier minus 1 and subtracts
    /// the amortization penalty when the tradeable's mask asks for them, clamps the bonus to 0.2–1
    /// and rounds up. Example: base 100, bonus 0.8, skill 1.1 and penalty 0.3 give 0.6, so 60. A
    /// bonus above 1 is clamped to 1.
    /// </summary>
    public float SellPrice(ITradeable tradeable, int count = 1)
    {
        float price = tradeable.BasePrice;
        float tradeBonus = modifier.storeData != null && modifier.storeData.IsActive ? modifier.storeData.tradeBonus : 1f;

        if ((tradeable.DiscountMask & EDiscountMask.TraderSkill) != 0)
        {
            tradeBonus += Game.player.SkillTradeModifier - 1f;
        }
        if ((tradeable.DiscountMask & EDiscountMask.Amortization) != 0)
        {
            tradeBonus -= Game.player.AmortizationPenalty;
        }
        return Mathf.Ceil(price * Mathf.Clamp(tradeBonus, 0.2f, 1f));
    }
}
