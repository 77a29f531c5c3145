/*
 * A Unity component holding one instance of each listed value kind. Each instance is made by
 * VValue.Create from its kind and a name equal to its field name. Nothing else in the class reads
 * or changes these fields, so they only hold the values set when the instance is constructed.
 */
using UnityEngine;

public class VValueHolder : MonoBehaviour
{
    /// <summary>
    /// Fields run in the same order as the creation calls in the constructor, one field per value
    /// kind.
    /// </summary>
    public VValueNone none;
    public VValueBool boolean;
    public VValueInt integer;
    public VValueFloat floating;
    public VValueRandomInt randomInteger;
    public VValueRandomFloat randomFloating;
    public VValueString str;
    public VValueGoods goods;
    public VValueQuestRef quest;
    public VValuePersonRef person;
    public VValueTownRef town;
    public VValueItemRef item;
    public VValueNpcRef npc;
    public VValueNpcAreaRef npcArea;
    public VValuePersonTownPlace place;
    public VValueOrganizationRef org;
    public VValueBuilding building;
    public VValueCarriageLocation carriageLocation;
    public VValueFeatureRef feature;
    public VValueMailRef mail;
    public VValueDialogRef dialog;
    public VValueSpanRef span;
    public VValueActions actions;
    public VValuePrefabRef prefab;
    public VValueCarriageModifier carriageModifier;
    public VValueQuestCounterRef questCounter;
    public VValueWariantFList wariantFList;
    public VValueCompanyType companyType;
    public VValueActionList actionList;
    public VValueTutorialRef tutorial;
    public VValuePersonGroup personGroup;
    public VValueDateTime dateTime;
    public VValueTownDistrict townDistrict;
    public VValueGameScene gameScene;
    public VValueGameOverType gameOverType;
    public VValueGameProgress gameProgress;
    public VValueQuestTemplateRef questTemplateRef;
    public VValueStat stat;
    public VValueGameContentFlags gameContentFlags;
    public VValueAchievement achievement;

    /// <summary>
    /// Each line pairs a VValue kind with a name string and casts the result with as, so if Create
    /// returns a different class for a kind, the field becomes null instead of throwing. Adding a
    /// kind means a field above and a matching line here, with the name kept equal to the field
    /// name.
    /// </summary>
    public VValueHolder()
    {
        none = VValue.Create(VValue.EType.None, "none") as VValueNone;
        // VValueBool is the class of the onDoneOnly flag that Reward adds for FakeText.
        boolean = VValue.Create(VValue.EType.Bool, "boolean") as VValueBool;
        // VValueInt is the class Reward uses for quantities and the attitude radius.
        integer = VValue.Create(VValue.EType.Int, "integer") as VValueInt;
        // VValueFloat is the slot class Reward uses for money, experience and attitude amounts.
        floating = VValue.Create(VValue.EType.Float, "floating") as VValueFloat;
        // Random kinds get their own classes, separate from plain Int and Float.
        randomInteger = VValue.Create(VValue.EType.RandomInt, "randomInteger") as VValueRandomInt;
        randomFloating = VValue.Create(VValue.EType.RandomFloat, "randomFloating") as VValueRandomFloat;
        // The String kind follows the same rule, with its field and name both str.
        str = VValue.Create(VValue.EType.String, "str") as VValueString;
        // VValueGoods holds the goods kind that Reward stores in its Goods slot.
        goods = VValue.Create(VValue.EType.Goods, "goods") as VValueGoods;
        quest = VValue.Create(VValue.EType.QuestRef, "quest") as VValueQuestRef;
        // VValuePersonRef holds the PersonRef that Reward defaults to the hero.
        person = VValue.Create(VValue.EType.PersonRef, "person") as VValuePersonRef;
        // VValueTownRef is the class whose value Reward stores as a TownRef.
        town = VValue.Create(VValue.EType.TownRef, "town") as VValueTownRef;
        // VValueItemRef holds a QuestItemRef, as Reward's item slot shows.
        item = VValue.Create(VValue.EType.ItemRef, "item") as VValueItemRef;
        npc = VValue.Create(VValue.EType.NpcRef, "npc") as VValueNpcRef;
        npcArea = VValue.Create(VValue.EType.NpcAreaRef, "npcArea") as VValueNpcAreaRef;
        place = VValue.Create(VValue.EType.PersonTownPlace, "place") as VValuePersonTownPlace;
        // VValueOrganizationRef holds an OrganizationRef, as used in Reward's attitude slots.
        org = VValue.Create(VValue.EType.OrganizationRef, "org") as VValueOrganizationRef;
        building = VValue.Create(VValue.EType.Building, "building") as VValueBuilding;
        carriageLocation = VValue.Create(VValue.EType.CarriageLocation, "carriageLocation") as VValueCarriageLocation;
        feature = VValue.Create(VValue.EType.FeatureRef, "feature") as VValueFeatureRef;
        mail = VValue.Create(VValue.EType.MailRef, "mail") as VValueMailRef;
        dialog = VValue.Create(VValue.EType.DialogRef, "dialog") as VValueDialogRef;
        span = VValue.Create(VValue.EType.SpanRef, "span") as VValueSpanRef;
        actions = VValue.Create(VValue.EType.Actions, "actions") as VValueActions;
        prefab = VValue.Create(VValue.EType.PrefabRef, "prefab") as VValuePrefabRef;
        carriageModifier = VValue.Create(VValue.EType.CarriageModifier, "carriageModifier") as VValueCarriageModifier;
        questCounter = VValue.Create(VValue.EType.QuestCounterRef, "questCounter") as VValueQuestCounterRef;
        wariantFList = VValue.Create(VValue.EType.WariantFList, "wariantFList") as VValueWariantFList;
        companyType = VValue.Create(VValue.EType.CompanyType, "companyType") as VValueCompanyType;
        actionList = VValue.Create(VValue.EType.ActionList, "actionList") as VValueActionList;
        tutorial = VValue.Create(VValue.EType.TutorialRef, "tutorial") as VValueTutorialRef;
        personGroup = VValue.Create(VValue.EType.PersonGroup, "personGroup") as VValuePersonGroup;
        dateTime = VValue.Create(VValue.EType.DateTime, "dateTime") as VValueDateTime;
        townDistrict = VValue.Create(VValue.EType.TownDistrict, "townDistrict") as VValueTownDistrict;
        gameScene = VValue.Create(VValue.EType.GameScene, "gameScene") as VValueGameScene;
        gameOverType = VValue.Create(VValue.EType.GameOverType, "gameOverType") as VValueGameOverType;
        gameProgress = VValue.Create(VValue.EType.GameProgress, "gameProgress") as VValueGameProgress;
        questTemplateRef = VValue.Create(VValue.EType.QuestTemplateRef, "questTemplateRef") as VValueQuestTemplateRef;
        stat = VValue.Create(VValue.EType.Stat, "stat") as VValueStat;
        gameContentFlags = VValue.Create(VValue.EType.GameContentFlags, "gameContentFlags") as VValueGameContentFlags;
        achievement = VValue.Create(VValue.EType.Achievement, "achievement") as VValueAchievement;
    }
}
