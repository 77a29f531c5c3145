/*
 * Defines named, typed values that each turn themselves into a JSON object and back. Each JSON
 * object carries an integer "type", a "name" and, for most kinds, a "value". The EType tag picks
 * the concrete subclass. Create(JObject) reads the tag and name, builds an empty instance through
 * the switch in Create(EType, string), then lets that instance fill its payload through
 * Deserialize. ToString casts this back to the subclass that matches the tag to build display
 * text, and some cases consult the person pool or localization. A kind without a case in a switch
 * reaches its default, which logs an error and throws.
 */
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public abstract class VValue {
    /// <summary>
    /// Serialize writes members as their integer position, so inserting or reordering members
    /// shifts the meaning of stored data; for example Goods is written as 7 (None 0, Bool 1, Int 2,
    /// Float 3, RandomInt 4, RandomFloat 5, String 6).
    /// </summary>
    public enum EType {None, Bool, Int, Float, RandomInt, RandomFloat, String, Goods, QuestRef, PersonRef, TownRef, ItemRef, 
        NpcRef, NpcAreaRef,
        PersonTownPlace,
        OrganizationRef,
        Building,
        CarriageLocation,
        FeatureRef,
        MailRef,
        DialogRef,
        SpanRef,Actions,PrefabRef,CarriageModifier,QuestCounterRef, WariantFList, CompanyType, ActionList, TutorialRef,
        PersonGroup,
        DateTime,
        TownDistrict,
        
        GameScene,
        GameOverType,
        
        QuestTemplateRef,
        
        Stat,
        
        GameContentFlags,
        
        Achievement,
        
        GameProgress
    };

    /// <summary>
    /// Lookup key used by Wariant; every Serialize shown writes it, but Deserialize never reads it,
    /// because Create(JObject) assigns it before calling Deserialize.
    /// </summary>
    public string name;
    /// <summary>
    /// Set by the subclass constructor; ToString casts this according to it, so it must agree with
    /// the runtime class.
    /// </summary>
    public EType type;

    /// <summary>
    /// Each implementation shown builds a fresh JObject with "type" and "name", plus "value" for
    /// every kind except None.
    /// </summary>
    public abstract JObject Serialize();
    /// <summary>
    /// Restores only the payload; type comes from the constructor and name from Create.
    /// </summary>
    public abstract void Deserialize(JObject jObj);
    

    protected VValue(EType _type = EType.None) {
        type = _type;
    }

    /// <summary>
    /// Constructs an empty instance for the tag and stamps the name on it; an integer cast to EType
    /// that matches no member, such as (EType)99, reaches default, logs and throws
    /// NotImplementedException.
    /// </summary>
    public static VValue Create(EType type, string name) {
        VValue result;

        switch(type) {
            case EType.None:
                result = new VValueNone();
                break;
            case EType.Bool:
                result = new VValueBool();
                break;
            case EType.Int:
                result = new VValueInt();
                break;
            case EType.Float:
                result = new VValueFloat();
                break;
            case EType.RandomInt:
                result = new VValueRandomInt();
                break;
            case EType.RandomFloat:
                result = new VValueRandomFloat();
                break;
            case EType.String:
                result = new VValueString();
                break;
            case EType.Goods:
                result = new VValueGoods();
                break;
            case EType.QuestRef:
                result = new VValueQuestRef();
                break;
            case EType.PersonRef:
                result = new VValuePersonRef();
                break;
            case EType.TownRef:
                result = new VValueTownRef();
                break;
            case EType.ItemRef:
                result = new VValueItemRef();
                break;
            case EType.NpcRef:
                result = new VValueNpcRef();
                break;
            case EType.NpcAreaRef:
                result = new VValueNpcAreaRef();
                break;
            case EType.PersonTownPlace:
                result = new VValuePersonTownPlace();
                break;
            case EType.OrganizationRef:
                result = new VValueOrganizationRef();
                break;
            case EType.Building:
                result = new VValueBuilding();
                break;
            case EType.CarriageLocation:
                result = new VValueCarriageLocation();
                break;
            case EType.FeatureRef:
                result = new VValueFeatureRef();
                break;
            case EType.MailRef:
                result = new VValueMailRef();
                break;
            case EType.DialogRef:
                result = new VValueDialogRef();
                break;
            case EType.SpanRef:
                result = new VValueSpanRef();
                break;
            case EType.Actions:
                result = new VValueActions();
                break;
            case EType.PrefabRef:
                result = new VValuePrefabRef();
                break;
            case EType.CarriageModifier:
                result = new VValueCarriageModifier();
                break;
            case EType.QuestCounterRef:
                result = new VValueQuestCounterRef();
                break;
            case EType.WariantFList:
                result = new VValueWariantFList();
                break;
            case EType.CompanyType:
                result = new VValueCompanyType();
                break;
            case EType.ActionList:
                result = new VValueActionList();
                break;
            case EType.TutorialRef:
                result = new VValueTutorialRef();
                break;
            case EType.PersonGroup:
                result = new VValuePersonGroup();
                break;
            case EType.DateTime:
                result = new VValueDateTime();
                break;
            case EType.TownDistrict:
                result = new VValueTownDistrict();
                break;
            case EType.GameScene:
                result = new VValueGameScene();
                break;
            case EType.GameOverType:
                result = new VValueGameOverType();
                break;
            case EType.GameProgress:
                result = new VValueGameProgress();
                break;
            case EType.QuestTemplateRef:
                result = new VValueQuestTemplateRef();
                break;
            case EType.Stat:
                result = new VValueStat();
                break;
            case EType.GameContentFlags:
                result = new VValueGameContentFlags();
                break;
            case EType.Achievement:
                result = new VValueAchievement();
                break;
            default:
                Debug.LogError("Create() for vvalue '" + type + "' not implemented");
                throw new NotImplementedException();
        }
        
        // Assigned here because none of the constructors takes a name.
        result.name = name;
        return result;
    }

    /// <summary>
    /// Skips the switch; the tag comes from T's own constructor. The new() constraint needs a
    /// public parameterless constructor, which VValueNone does not have, so it can only be built
    /// through the EType overload.
    /// </summary>
    public static T Create<T>(string name) where T : VValue, new() {
        return new T { name = name };
    }

    /// <summary>
    /// Expects integer "type" and string "name" keys; for {"type":2,"name":"gold","value":5} it
    /// makes a VValueInt named "gold", then Deserialize sets its value to 5.
    /// </summary>
    public static VValue Create(JObject JObj) {
        EType type = (EType)JObj["type"].Value<int>();
        string name = JObj["name"].Value<string>();

        VValue result = Create(type, name);
        result.Deserialize(JObj);
        return result;
    }

    /// <summary>
    /// An overload rather than an override. The localize flag only changes the PersonRef, TownRef
    /// and SpanRef cases. The result is null for None and for a PersonRef whose person cannot be
    /// resolved. RandomInt and RandomFloat have no case here, so they reach default and throw.
    /// </summary>
    public string ToString(bool localize = false) {
        String res = null;
       
        switch(type) {
            case EType.None:
                break;
            case EType.Bool:
                // Fixed English words, not affected by localize.
                res = ((VValueBool)this).value ? "Yes" : "No";
                break;
            case EType.Int:
                res = ((VValueInt)this).value.ToString();
                break;
            case EType.Float:
                // Invariant culture keeps the dot separator, so 0.5 prints "0.5" under every
                // locale.
                res = ((VValueFloat)this).value.ToString(CultureInfo.InvariantCulture);
                break;
            case EType.String:
                res = ((VValueString)this).value;
                break;
            case EType.Goods:
                res = ((VValueGoods)this).value.ToString();
                break;
            case EType.QuestRef:
                res = ((VValueQuestRef)this).value.questId;
                break;
            case EType.PersonRef:
                {
                    // A stored personName takes precedence and is always passed through
                    // LocalizedPersonName, whatever localize is; only an empty name falls back to
                    // looking the person up in the pool.
                    PersonRef personRef = ((VValuePersonRef)this).value;
                    if (String.IsNullOrEmpty(personRef.personName)) {
                        Person person = Game.personPool.PersonByRef(((VValuePersonRef)this).value);
                        if (person != null) {
                            // Left null when the pool has no matching person.
                            res = localize ? person.LocalizedName : person.name;
                        }
                    } else {
                        res = UIHelper.LocalizedPersonName(personRef.personName);
                    }
                    break;
                }
            case EType.TownRef:
                // Localized in the Name category only when asked.
                res = ((VValueTownRef)this).value.TownName;
                if (localize) {
                    res = res.Localize(ELCategory.Name);
                }
                break;
            case EType.ItemRef:
                res = ((VValueItemRef)this).value.ToString();
                break;
            case EType.NpcRef:
                res = ((VValueNpcRef)this).value.name;
                break;
            case EType.NpcAreaRef:
                res = ((VValueNpcAreaRef)this).value.name;
                break;
            case EType.PersonTownPlace:
                res = ((VValuePersonTownPlace)this).value.ToString();
                break;
            case EType.OrganizationRef:
                res = ((VValueOrganizationRef)this).value.Name;
                break;
            case EType.Building:
                res = ((VValueBuilding)this).value.ToString();
                break;
            case EType.CarriageLocation:
                res = ((VValueCarriageLocation)this).value.ToString();
                break;
            case EType.FeatureRef:
                res = ((VValueFeatureRef)this).value.ToString();
                break;
            case EType.MailRef:
                res = ((VValueMailRef)this).value.Obj.data.name;
                break;
            case EType.DialogRef:
                res = ((VValueDialogRef)this).value.Name;
                break;
            case EType.SpanRef:
                res = ((VValueSpanRef)this).value.Name(localize);
                break;
            case EType.Actions:
                res = ((VValueActions)this).value.ToString();
                break;
            case EType.PrefabRef:
                res = ((VValuePrefabRef)this).value.Name;
                break;
            case EType.CarriageModifier:
                res = ((VValueCarriageModifier)this).value.ToString();
                break;
            case EType.QuestCounterRef:
                res = ((VValueQuestCounterRef)this).value.Obj.name;
                break;
            case EType.WariantFList:
                res = ((VValueWariantFList)this).value.ToString();
                break;
            case EType.CompanyType:
                res = ((VValueCompanyType)this).value.ToString();
                break;
            case EType.ActionList:
                res = ((VValueActionList) this).value.ToString();
                break;

            case EType.TutorialRef:
                res = ((VValueTutorialRef) this).value.ToString();
                break;
            
            case EType.PersonGroup:
                res = ((VValuePersonGroup) this).value.ToString();
                break;
            case EType.DateTime:
                // The value is decoded with DateTime.FromBinary, so it has to hold a
                // DateTime.ToBinary result to give a meaningful date.
                res = UIHelper.DateToString(DateTime.FromBinary(((VValueDateTime) this).value));
                break;
            
            case EType.TownDistrict:
                res = ((VValueTownDistrict) this).value.ToString();
                break;
            case EType.GameScene:
                res = ((VValueGameScene) this).value.ToString();
                break;
            
            case EType.GameOverType:
                res = ((VValueGameOverType) this).value.ToString();
                break;
            
            case EType.QuestTemplateRef:
                res = ((VValueQuestTemplateRef) this).value.id;
                break;
            case EType.Stat:
                res = ((VValueStat) this).value.ToString();
                break;
            case EType.GameContentFlags:
                res = ((VValueGameContentFlags) this).value.ToString();
                break;
            
            case EType.Achievement:
                res = ((VValueAchievement) this).value.ToString();
                break;
            case EType.GameProgress:
                res = ((VValueGameProgress) this).value.ToString();
                break;
            
            // Reached by any tag without a case above.
            default:
                Debug.LogError("ToString() for vvalue '" + type + "' not implemented");
                throw new NotImplementedException();
        }

        return res;
    }

}

[Serializable]
public class VValueNone : VValue
{
    /// <summary>
    /// Internal, so code outside this assembly can only obtain one through Create(EType.None,
    /// name).
    /// </summary>
    internal VValueNone()
        : base(EType.None)
    {
    }

    /// <summary>
    /// Carries no payload, so it writes only type and name, and Deserialize has nothing to restore.
    /// </summary>
    public override JObject Serialize()
    {
        JObject JObj = new JObject();
        JObj.Add("type", (int)type);
        JObj.Add("name", name);
        return JObj;
    }

    public override void Deserialize(JObject jObj)
    {
    }
}

[Serializable]
public class VValueBool : VValue {
    public bool value;

    public VValueBool() :base(EType.Bool) {
        
    }
    
    public override JObject Serialize() {
        JObject JObj = new JObject();
        JObj.Add("type", (int)type);
        JObj.Add("name", name);
        // Stored as a JSON boolean.
        JObj.Add("value", value);

        return JObj;
    }

    public override void Deserialize(JObject jObj) {
        // Expects a "value" key, which Serialize always writes.
        value = jObj["value"].Value<bool>();
    }
}

[Serializable]
public class VValueInt : VValue {
    public int value;

    public VValueInt()
        : base(EType.Int) {
        
    }
    
    public override JObject Serialize() {
        JObject JObj = new JObject();
        JObj.Add("type", (int)type);
        JObj.Add("name", name);
        JObj.Add("value", value);

        return JObj;
    }
    
    public override void Deserialize(JObject jObj) {
        value = jObj["value"].Value<int>();
    }
}

[Serializable]
public class VValueFloat : VValue {
    public float value;

    public VValueFloat()
        : base(EType.Float) {
        
    }
    
    public override JObject Serialize() {
        JObject JObj = new JObject();
        JObj.Add("type", (int)type);
        JObj.Add("name", name);
        // Stored as a JSON number and read back with Value<float>.
        JObj.Add("value", value);

        return JObj;
    }
    
    public override void Deserialize(JObject jObj) {
        value = jObj["value"].Value<float>();
    }
}

[Serializable]
public class VValueRandomInt : VValue {
    public OptIntParam value;

    public VValueRandomInt()
        : base(EType.RandomInt) {
        // Starts non-null so that Serialize always has an object to hand to JObject.FromObject.
        value = new OptIntParam();
    }
    
    public override JObject Serialize() {
        JObject JObj = new JObject();
        JObj.Add("type", (int)type);
        JObj.Add("name", name);
        // FromObject uses Json.NET's default contract, so OptIntParam's public fields and
        // properties define the nested JSON shape.
        JObj.Add("value", JObject.FromObject(value));

        return JObj;
    }
    
    public override void Deserialize(JObject jObj) {
        // Replaces the instance made in the constructor with a freshly converted one.
        value = jObj.GetValue("value").ToObject(typeof(OptIntParam)) as OptIntParam;
    }
}

[Serializable]
public class VValueRandomFloat : VValue {
    public OptFloatParam value;

    public VValueRandomFloat()
        : base(EType.RandomFloat) {
        // Starts non-null for the same reason as in VValueRandomInt.
        value = new OptFloatParam();
    }
    
    public override JObject Serialize() {
        JObject JObj = new JObject();
        JObj.Add("type", (int)type);
        JObj.Add("name", name);
        JObj.Add("value", JObject.FromObject(value));

        return JObj;
    }
    
    public override void Deserialize(JObject jObj) {
        value = jObj.GetValue("value").ToObject(typeof(OptFloatParam)) as OptFloatParam;
    }
}

[Serializable]
public class VValueString : VValue {
    public string value;

    public VValueString()
        : base(EType.String) {
        // Starts empty rather than null, so ToString and Wariant.ApplyToText receive text from a
        // new instance.
        value = string.Empty;
    }
    
    public override JObject Serialize() {
        JObject JObj = new JObject();
        JObj.Add("type", (int)type);
        JObj.Add("name", name);
        JObj.Add("value", value);

        return JObj;
    }
    
    public override void Deserialize(JObject JObj) {
        value = JObj["value"].Value<string>();
    }
}

[Serializable]
public class VValueGoods : VValue {
    public EEconomyGoodsType value;

    public VValueGoods()
        : base(EType.Goods) {
        // Coal is the default selection for a new value.
        value = EEconomyGoodsType.Coal;
    }
    
    public override JObject Serialize() {
        JObject JObj = new JObject();
        JObj.Add("type", (int)type);
        JObj.Add("name", name);
        // Written as the enum's integer, the same way type is.
        JObj.Add("value", (int)value);

        return JObj;
    }
    
    public override void Deserialize(JObject JObj) {
        // The cast does not validate, so a number that matches no goods member is kept as an
        // undefined enum value.
        value = (EEconomyGoodsType) JObj["value"].Value<int>();
    }
}


[Serializable]
public class VValueQuestRef : VValue {
    public QuestRef value;

    public VValueQuestRef()
        : base(EType.QuestRef) {
        // A non-null QuestRef, so ToString can read questId straight after construction.
        value = new QuestRef();
    }
    
    public override JObject Serialize() {
        JObject JObj = new JObject();
        JObj.Add("type", (int)type);
        JObj.Add("name", name);
        // QuestRef round-trips through Json.NET's default object conversion in both directions.
        JObj.Add("value", JObject.FromObject(value));

        return JObj;
    }
    
    public override void Deserialize(JObject jObj) {
        value = jObj.GetValue("value").ToObject(typeof(QuestRef)) as QuestRef;
    }
}
