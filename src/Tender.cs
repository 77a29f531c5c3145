/*
 * Models a tender attached to a carriage: it turns the carriage's tender-point cells into driving
 * slots, keeps those slots in place as the tender moves or rotates, and tracks coal mass against a
 * capacity raised by a bonus. Creation must go through the factory's two-argument CreateModel,
 * which builds the slots from the carriage, registers the tender with SlotManager and then runs
 * the context setup. Crew and free-cell queries look the carriage up again by ParentId on every
 * call and map each slot position to a carriage cell.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Представляет модель тендера
/// </summary>
public class Tender : TypedModel<TenderContext, Tender>, ISlotsProvider
{
    /// <summary>
    /// Mass of one coal unit from the economy settings; FreeCoalSpace uses it to convert free mass
    /// into units.
    /// </summary>
    private float        _coalDensity;
    private float        _coalMass;
    private float        _baseMaxCoal;
    /// <summary>
    /// Capacity added on top of _baseMaxCoal; SetTenderBonus replaces it rather than adding to it.
    /// </summary>
    private float        _coalBonus;

    public class Factory : BaseFactory<Tender, TenderView, TenderController, TenderContext, TenderHolder, Factory>
    {
        protected override Tender InternalCreateModel(TenderContext context)
        {
            // The one-argument path throws because the slots can only be built from a carriage's
            // grid.
            throw new NotImplementedException("Not allowed constructor! Use CreateModel(TenderContext, Carriage)");
        }

        public Tender CreateModel(TenderContext context, Carriage carriage)
        {
            return new Tender().InitWithContext(context, carriage);
        }
    }

    /// <summary>
    /// Массив ячеек.
    /// </summary>
    public BaseSlot[] Slots
    {
        get;
        private set;
    }

    /// <summary>
    /// Current mass of coal left.
    /// </summary>
    public float CoalMass 
    { 
        get
        {
            // While Game.IsAction is set, an empty tender reports 10 instead of 0; the stored
            // value is not changed.
            if (Game.IsAction)
            {
                return _coalMass > 0f ? _coalMass : 10f;
            }

            return _coalMass;
        }
        set
        {
            // Clamps to 0..CoalMaxMass; e.g. base 5000 with bonus 500 turns a set of 6000 into
            // 5500. The cap is read at this moment, so a later change of bonus does not re-clamp
            // the stored mass.
            _coalMass = Mathf.Clamp(value, 0f, CoalMaxMass);
        }
    }

    /// <summary>
    /// Max coal mass (with all bonuses count)
    /// </summary>
    public float CoalMaxMass
    {
        get { return _baseMaxCoal + _coalBonus; }
    }

    /// <summary>
    /// Max coal mass without bonuses
    /// </summary>
    public float CoalMaxMassBase
    {
        get { return _baseMaxCoal; }
    }

    public void AdjustPosition(Vector3 offset)
    {
        Position += offset;
        UpdateSlots();
    }

    public void AdjustRotation(Vector3 parentPos, Quaternion rotation)
    {
        // Rotates both directions and the position about parentPos; e.g. a +90° turn about Y moves
        // a tender at parentPos + (0, 0, 5) to parentPos + (5, 0, 0).
        InitialDirection = rotation * InitialDirection;
        Direction = rotation * Direction;
        var offset = Position - parentPos;
        Position = rotation * offset + parentPos;

        UpdateSlots();
    }

    private void UpdateSlots()
    {
        for (int i = 0; i < Slots.Length; i++)
        {
            // Each slot's initial offset is turned to face InitialDirection and added to the
            // tender position, so the slots follow both moves and rotations.
            Slots[i].Position = Position + Quaternion.LookRotation(InitialDirection) * Slots[i].InitialOffset;
        }
    }

    

    /// <summary>
    /// Максимальная вместимость.
    /// </summary>
    public int MaxCrewSize
    {
        get; private set;
    }

    /// <summary>
    /// Нормализованный вектор направления, который задает направление юнита при инициализации
    /// </summary>
    public Vector3 InitialDirection
    {
        get; set;
    }

    /// <summary>
    /// Текущая вместимость.
    /// </summary>
    public int CrewSize
    {
        get
        {
            int counter = 0;
            // Counts slots whose carriage cell holds a character; nothing is cached, so each read
            // walks every slot.
            var carriage = CarriageManager.instance.GetById(ParentId);
            for (int i = 0; i < Slots.Length; i++)
            {
                var cell = carriage.GetCellForPos(Slots[i].Position);
                if (cell.IsOccupiedByCharacter())
                {
                    counter++;
                }
            }

            return counter;
        }
    }

    /// <summary>
    /// Получает пустую ячейку для персонажа.
    /// </summary>
    /// <param name="character">Персонаж.</param>
    /// <returns>Найденная ячейка, если такая имеется. Иначе null.</returns>
    public Cell GetFreeCellForCharacter(Character character)
    {
        // Candidates are cells that are free of characters or already hold this character, so a
        // character keeps its own cell as an option.
        List<Cell> tempList = new List<Cell>();
        var carriage = CarriageManager.instance.GetById(ParentId);
        for (int i = 0; i < Slots.Length; i++)
        {
            Cell cell = carriage.GetCellForPos(Slots[i].Position);
            if (!cell.IsOccupiedByCharacter() || cell.IsOccupiedByCharacter() && cell.CharacterId == character.Id)
            {
                tempList.Add(cell);
            }
        }

        if (tempList.Count > 0)
        {
            Cell result = tempList[0];
            // Picks the candidate nearest the character by squared distance, which orders the same
            // as distance; the first candidate wins ties, and null is returned when there are
            // none.
            float minDist = Vector3.SqrMagnitude(character.Position - result.Position);

            for (int i = 0; i < tempList.Count; i++)
            {
                float dist = Vector3.SqrMagnitude(character.Position - tempList[i].Position);
                if (dist < minDist)
                {
                    result = tempList[i];
                    minDist = dist;
                }
            }

            return result;
        }
        return null;
    }

    public Cell GetAnySlotCellForCharacter(Character character)
    {
        List<Cell> tempList = new List<Cell>();
        var carriage = CarriageManager.instance.GetById(ParentId);
        for (int i = 0; i < Slots.Length; i++)
        {
            Cell cell = carriage.GetCellForPos(Slots[i].Position);
            // Stricter than GetFreeCellForCharacter: a cell must hold no fix point, nothing at
            // all, and must not be disabled, so the character's own cell is not offered.
            if (!cell.IsOccupiedByFixPoint() && !cell.IsOccupiedByAny && !cell.IsDisabled)
            {
                tempList.Add(cell);
            }
        }

        if (tempList.Count > 0)
        {
            Cell result = tempList[0];
            float minDist = Vector3.SqrMagnitude(character.Position - result.Position);

            for (int i = 0; i < tempList.Count; i++)
            {
                float dist = Vector3.SqrMagnitude(character.Position - tempList[i].Position);
                if (dist < minDist)
                {
                    result = tempList[i];
                    minDist = dist;
                }
            }

            return result;
        }
        return null;
    }

    /// <summary>
    /// Создание модели тендера.
    /// </summary>
    /// <param name="context">Контекст тендера с данными модели.</param>
    /// <param name="carriage">Вагон, к которому будет прикреплен тендер.</param>
    /// <returns>Созданная модель тендера.</returns>
    public Tender InitWithContext(TenderContext context, Carriage carriage)
    {
        var tenderCells = carriage.Grid.GetCells(ECellType.TenderPoint);
        // With no tender points the tender is not built and null is returned, which the factory
        // passes on to its caller.
        if (tenderCells == null)
        {
            Debug.LogWarning("WARNING: Carriage with name " + carriage.Name + " have tender, but not have tender points!. Fix this issue. Tender not created");
            return null;
        }

        ParentId = carriage.Id;
        // Slot i takes the row, column and position of tender cell i, starts with an offset equal
        // to that position, and is tied to the driving skill.
        Slots = new Slot[tenderCells.Count];

        for (int i = 0; i < tenderCells.Count; i++)
        {
            var cell = tenderCells[i];
            Slots[i] = new Slot
                       {
                           InitialOffset = cell.Position,
                           Position      = cell.Position,
                           SkillKind     = ESkillKind.Driving,
                           Row           = cell.row,
                           Column        = cell.column,
                           ParentId      = ParentId
                       };
        }

        Position = carriage.Position;
        // The tender starts at the carriage's position facing forward, which is the direction
        // UpdateSlots later rotates from.
        InitialDirection =
        Direction = Vector3.forward;

        MaxCrewSize = Slots.Length;

        // Registration happens before name, coal and Id are set by the context setup below.
        SlotManager.instance.AddSlotsProvider(this);

        return InitWithContextMain(context);
    }

    /// <summary>
    /// Sets the tender bonus (from hauberk)
    /// </summary>
    /// <param name="tenderCoalBonus"></param>
    public void SetTenderBonus(float tenderCoalBonus)
    {
        _coalBonus = tenderCoalBonus;
    }

    /// <summary>
    /// Количество угля, которое нужно добавить до полного заполнения угольного отделения
    /// </summary>
    public int FreeCoalSpace
    {
        get
        {
            // A non-positive density is replaced with 1000 so the division below always has a
            // positive divisor.
            if (_coalDensity <= 0)
            {
                _coalDensity = 1000f;
            }
            // Free mass divided by unit mass, rounded up; e.g. cap 5000, mass 3500 and density
            // 1000 give 1.5, reported as 2 units.
            var result = (this.CoalMaxMass - CoalMass) / _coalDensity;

            return Mathf.CeilToInt(Mathf.Clamp(result, 0, result));
        }
    }

    /// <summary>
    /// Создает модель тендера по контексту.
    /// </summary>
    /// <param name="context">Контекст по которому создается модель тендера.</param>
    /// <returns>Модель тендера.</returns>
    protected override Tender InitWithContext(TenderContext context)
    {
        Name = context.name;
        // The base cap is set before CoalMass because the setter clamps against CoalMaxMass; in
        // the other order the initial mass would be clamped against the previous cap.
        _baseMaxCoal = context.maxCoalMass;
        CoalMass = context.initCoalMass;
        _coalDensity = BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context.GetEconomyItemContext(EEconomyGoodsType.Coal).mass;

        Id = NextId;

        return this;
    }
    
    /// <summary>
    /// Применение значений модификаторов
    /// </summary>
    /// <param name="modifiersContext"></param>
    public void ApplyModifiers(TenderModifiersContext modifiersContext)
    {
        // Goes through the clamping setter, so amounts above the cap are cut down to it.
        CoalMass = modifiersContext.coalAmount;
    }

    int ISlotsProvider.ParentId
    {
        get { return ParentId; }
    }

    #region Nested type: Slot

    /// <summary>
    /// Ячейка для тендера.
    /// </summary>
    public class Slot : BaseSlot
    {
        /// <summary>
        /// Tender slots report the TenderSupport behaviour.
        /// </summary>
        public override ECharacterBehavior Behavior
        {
            get { return ECharacterBehavior.TenderSupport; }
        }
    }

    #endregion
}
