/*
 * Stores one key of any WhatKey kind in a form the serializer can keep. whatType says which typed
 * field is in use, and the others stay unset. Each subclass below renders a prefixed key string
 * that WhatKey.Create parses back, so a prefix and its value format must stay in step with that
 * parser. Copy constructors create a new key object for the kind in use.
 */
using System;

[Serializable]
public class InitialWhat
{
    /// <summary>
    /// Selects which typed field below is meaningful.
    /// </summary>
    public WhatKey.EWhatKey whatType;
    public CustomWhatKey whatCustom;
    public BuildingWhatKey whatBuilding;
    public QuestWhatKey whatQuest;
    public QuestTemplateWhatKey whatQuestTemplate;
    public TownWhatKey whatTown;
    public AreaWhatKey whatArea;
    public AccidentWhatKey whatAccident;
    public PersonGroupWhatKey whatPersonGroup;

    public InitialWhat()
    {
    }

    /// <summary>
    /// Only the field matching whatType is copied; the rest stay null in the copy.
    /// </summary>
    public InitialWhat(InitialWhat other)
    {
        whatType = other.whatType;
        switch (whatType)
        {
            case WhatKey.EWhatKey.Building:
                whatBuilding = new BuildingWhatKey(other.whatBuilding);
                break;

            case WhatKey.EWhatKey.Quest:
                whatQuest = new QuestWhatKey(other.whatQuest);
                break;

            case WhatKey.EWhatKey.QuestTemplate:
                whatQuestTemplate = new QuestTemplateWhatKey(other.whatQuestTemplate);
                break;

            case WhatKey.EWhatKey.Town:
                whatTown = new TownWhatKey(other.whatTown);
                break;

            case WhatKey.EWhatKey.Area:
                whatArea = new AreaWhatKey(other.whatArea);
                break;

            case WhatKey.EWhatKey.Accident:
                whatAccident = new AccidentWhatKey(other.whatAccident);
                break;

            case WhatKey.EWhatKey.PersonGroup:
                whatPersonGroup = new PersonGroupWhatKey(other.whatPersonGroup);
                break;

            case WhatKey.EWhatKey.Custom:
                whatCustom = new CustomWhatKey(other.whatCustom);
                break;
        }
    }

    /// <summary>
    /// The key's own type field picks the branch, and the key is then cast to that subclass.
    /// </summary>
    public InitialWhat(WhatKey key)
    {
        whatType = key.type;
        switch (whatType)
        {
            case WhatKey.EWhatKey.Building:
                whatBuilding = new BuildingWhatKey(key as BuildingWhatKey);
                break;

            case WhatKey.EWhatKey.Quest:
                whatQuest = new QuestWhatKey(key as QuestWhatKey);
                break;

            case WhatKey.EWhatKey.QuestTemplate:
                whatQuestTemplate = new QuestTemplateWhatKey(key as QuestTemplateWhatKey);
                break;

            case WhatKey.EWhatKey.Town:
                whatTown = new TownWhatKey(key as TownWhatKey);
                break;

            case WhatKey.EWhatKey.Area:
                whatArea = new AreaWhatKey(key as AreaWhatKey);
                break;

            case WhatKey.EWhatKey.Accident:
                whatAccident = new AccidentWhatKey(key as AccidentWhatKey);
                break;

            case WhatKey.EWhatKey.PersonGroup:
                whatPersonGroup = new PersonGroupWhatKey(key as PersonGroupWhatKey);
                break;

            case WhatKey.EWhatKey.Custom:
                whatCustom = new CustomWhatKey(key as CustomWhatKey);
                break;
        }
    }

    /// <summary>
    /// Custom, and any type without its own case, falls back to whatCustom.
    /// </summary>
    public WhatKey what()
    {
        switch (whatType)
        {
            case WhatKey.EWhatKey.Building:
                return whatBuilding;

            case WhatKey.EWhatKey.Quest:
                return whatQuest;

            case WhatKey.EWhatKey.QuestTemplate:
                return whatQuestTemplate;

            case WhatKey.EWhatKey.Town:
                return whatTown;

            case WhatKey.EWhatKey.Area:
                return whatArea;

            case WhatKey.EWhatKey.Accident:
                return whatAccident;

            case WhatKey.EWhatKey.PersonGroup:
                return whatPersonGroup;

            default:
                return whatCustom;
        }
    }

    /// <summary>
    /// Returns the name of the field that what() reads for each type. These strings must match the
    /// field declarations above, and the same fallback to whatCustom applies.
    /// </summary>
    public static string whatProp(WhatKey.EWhatKey k)
    {
        switch (k)
        {
            case WhatKey.EWhatKey.Building:
                return "whatBuilding";

            case WhatKey.EWhatKey.Quest:
                return "whatQuest";

            case WhatKey.EWhatKey.QuestTemplate:
                return "whatQuestTemplate";

            case WhatKey.EWhatKey.Town:
                return "whatTown";

            case WhatKey.EWhatKey.Area:
                return "whatArea";

            case WhatKey.EWhatKey.Accident:
                return "whatAccident";

            case WhatKey.EWhatKey.PersonGroup:
                return "whatPersonGroup";

            default:
                return "whatCustom";
        }
    }
}

/// <summary>
/// Keys an accident type. Key() writes the enum member name after ACC=, and Create reads it back
/// with Enum.Parse.
/// </summary>
[Serializable]
public class AccidentWhatKey : WhatKey
{
    public EAccidentType accident;

    public AccidentWhatKey()
    {
        type = EWhatKey.Accident;
    }

    public AccidentWhatKey(EAccidentType _accident)
    {
        type = EWhatKey.Accident;
        accident = _accident;
    }

    /// <summary>
    /// Takes type from the source instead of setting it, so the copy carries whatever type the
    /// source holds.
    /// </summary>
    public AccidentWhatKey(AccidentWhatKey other)
    {
        type = other.type;
        accident = other.accident;
    }

    public override string Key()
    {
        return "ACC=" + accident;
    }
}

/// <summary>
/// Keys an area by name. Key() writes A= and area.name, and Create rebuilds it through the string
/// constructor.
/// </summary>
[Serializable]
public class AreaWhatKey : WhatKey
{
    public WMNpcAreaAsset area;

    public AreaWhatKey()
    {
        type = EWhatKey.Area;
    }

    /// <summary>
    /// Wraps a new WMNpcAreaAsset built from the given one.
    /// </summary>
    public AreaWhatKey(WMNpcAreaAsset _area)
    {
        type = EWhatKey.Area;
        area = new WMNpcAreaAsset(_area);
    }

    public AreaWhatKey(string areaName)
    {
        type = EWhatKey.Area;
        area = new WMNpcAreaAsset(areaName);
    }

    public AreaWhatKey(AreaWhatKey other)
    {
        type = other.type;
        area = new WMNpcAreaAsset(other.area);
    }

    public override string Key()
    {
        // area must be set; the parameterless constructor leaves it null.
        return "A=" + area.name;
    }
}

/// <summary>
/// Keys a town building by its enum member name after BLD=.
/// </summary>
[Serializable]
public class BuildingWhatKey : WhatKey
{
    public ETownBuilding building;

    public BuildingWhatKey()
    {
        type = EWhatKey.Building;
    }

    public BuildingWhatKey(ETownBuilding townBuilding)
    {
        type = EWhatKey.Building;
        building = townBuilding;
    }

    public BuildingWhatKey(BuildingWhatKey other)
    {
        type = other.type;
        building = other.building;
    }

    public override string Key()
    {
        return "BLD=" + building;
    }
}

/// <summary>
/// Keys a free-form name after C=. The two event keys in FeatureManager are built this way.
/// </summary>
[Serializable]
public class CustomWhatKey : WhatKey
{
    public string name;

    public CustomWhatKey()
    {
        type = EWhatKey.Custom;
        name = string.Empty;
    }

    public CustomWhatKey(string _name)
    {
        type = EWhatKey.Custom;
        name = _name;
    }

    public CustomWhatKey(CustomWhatKey other)
    {
        type = other.type;
        name = other.name;
    }

    public override string Key()
    {
        // For example, CustomWhatKey("PlannedHistoryEvents") gives C=PlannedHistoryEvents.
        return "C=" + name;
    }
}

/// <summary>
/// Keys a person group by its enum member name after PG=.
/// </summary>
[Serializable]
public class PersonGroupWhatKey : WhatKey
{
    public Person.EGroup personGroup;

    public PersonGroupWhatKey()
    {
        type = EWhatKey.PersonGroup;
    }

    public PersonGroupWhatKey(Person.EGroup _personGroup)
    {
        type = EWhatKey.PersonGroup;
        personGroup = _personGroup;
    }

    public PersonGroupWhatKey(PersonGroupWhatKey other)
    {
        type = other.type;
        personGroup = other.personGroup;
    }

    public override string Key()
    {
        return "PG=" + personGroup;
    }
}

/// <summary>
/// Keys a quest template by its id after QT=. Create rebuilds it with only the id filled in.
/// </summary>
[Serializable]
public class QuestTemplateWhatKey : WhatKey
{
    public QuestTemplateRef questTemplate = null;

    public QuestTemplateWhatKey()
    {
        type = EWhatKey.QuestTemplate;
    }

    public QuestTemplateWhatKey(string questTemplateId)
    {
        type = EWhatKey.QuestTemplate;
        questTemplate = new QuestTemplateRef() {id = questTemplateId};
    }

    public QuestTemplateWhatKey(QuestTemplateRef templateRef)
    {
        type = EWhatKey.QuestTemplate;
        questTemplate = new QuestTemplateRef(templateRef);
    }

    public QuestTemplateWhatKey(QuestTemplateWhatKey other)
    {
        type = other.type;
        questTemplate = new QuestTemplateRef(other.questTemplate);
    }

    public override string Key()
    {
        // questTemplate must be set; the parameterless constructor leaves it null.
        return "QT=" + questTemplate.id;
    }
}

/// <summary>
/// Keys a quest by questId after Q=. Create rebuilds a QuestRef with only questId set.
/// </summary>
[Serializable]
public class QuestWhatKey : WhatKey
{
    public QuestRef quest = null;

    public QuestWhatKey()
    {
        type = EWhatKey.Quest;
    }

    public QuestWhatKey(QuestRef questRef)
    {
        type = EWhatKey.Quest;
        quest = new QuestRef(questRef);
    }

    public QuestWhatKey(QuestWhatKey other)
    {
        type = other.type;
        quest = new QuestRef(other.quest);
    }

    public override string Key()
    {
        // quest must be set; the parameterless constructor leaves it null.
        return "Q=" + quest.questId;
    }
}

/// <summary>
/// Keys a town by townName after T=. Create rebuilds it through the string constructor.
/// </summary>
[Serializable]
public class TownWhatKey : WhatKey
{
    public TownRef town;

    public TownWhatKey()
    {
        type = EWhatKey.Town;
    }

    public TownWhatKey(TownRef townRef)
    {
        type = EWhatKey.Town;
        town = new TownRef(townRef);
    }

    public TownWhatKey(string townName)
    {
        type = EWhatKey.Town;
        town = new TownRef(townName);
    }

    public TownWhatKey(TownWhatKey other)
    {
        type = other.type;
        town = new TownRef(other.town);
    }

    public override string Key()
    {
        // town must be set; the parameterless constructor leaves it null.
        return "T=" + town.townName;
    }
}
