/*
 * Defines game-specific VValue subclasses, each wrapping one typed field named value that holds a
 * reference object, an enum or a long. Serialize on every subclass builds a JObject with three
 * keys: "type" (the EType given to the base constructor, as an int), "name", and "value".
 * Reference-like values are nested through Json.NET's FromObject, and enums are stored as their
 * integer. Deserialize reads only the "value" key and replaces the field, so type and name come
 * from whatever created the instance. The dialog and prefab wrappers also reload a Unity asset by
 * its stored path, and ActionSet groups three QuestAction lists that run through
 * QuestActionList.PerformActionList.
 */
using UnityEngine;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using System;

/// <summary>
/// Тип Ссылка на персонажа. В нём хранится PersonRef
/// </summary>
[Serializable]
public class VValuePersonRef : VValue
{
	/// <summary>
	/// The constructor gives this a fresh PersonRef, so it is never null before Deserialize runs;
	/// Deserialize replaces the instance rather than filling it in.
	/// </summary>
	public PersonRef value;

	public VValuePersonRef() : base( EType.PersonRef )
	{
		value = new PersonRef();
	}

	/// <summary>
	/// The nested object holds whatever Json.NET writes for PersonRef's public members, and
	/// Deserialize below reads that same shape back.
	/// </summary>
	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		jObj.Add( "value", JObject.FromObject( value ) );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		// If the record has no "value" key, GetValue returns null and the ToObject call on it
		// throws. ToObject with this type yields a PersonRef, so the as cast only gives null when
		// the token is JSON null.
		value = ( jObj.GetValue( "value" ).ToObject( typeof(PersonRef) ) as PersonRef );
	}
}

/// <summary>
/// Тип Ссылка на город. В нём хранится TownRef
/// </summary>
[Serializable]
public class VValueTownRef : VValue
{
	public TownRef value;

	public VValueTownRef() : base( EType.TownRef )
	{
		value = new TownRef();
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		jObj.Add( "value", JObject.FromObject( value ) );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		// Same read path as the person wrapper: the key must exist, and a JSON null leaves value
		// null.
		value = ( jObj.GetValue( "value" ).ToObject( typeof(TownRef) ) as TownRef );
	}
}

[Serializable]
public class VValueItemRef : VValue
{
	public QuestItemRef value;

	public VValueItemRef() : base( EType.ItemRef )
	{
		value = new QuestItemRef();
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		jObj.Add( "value", JObject.FromObject( value ) );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		// The whole QuestItemRef is rebuilt from JSON, replacing the default made in the
		// constructor.
		value = ( jObj.GetValue( "value" ).ToObject( typeof(QuestItemRef) ) as QuestItemRef );
	}
}

[Serializable]
public class VValueNpcAreaRef : VValue
{
	public WMNpcAreaAsset value;

	public VValueNpcAreaRef() : base( EType.NpcAreaRef )
	{
		value = new WMNpcAreaAsset();
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		jObj.Add( "value", JObject.FromObject( value ) );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		// A missing key throws here, as in the other reference wrappers.
		value = ( jObj.GetValue( "value" ).ToObject( typeof(WMNpcAreaAsset) ) as WMNpcAreaAsset );
	}
}

[Serializable]
public class VValueNpcRef : VValue
{
	public WMNpcAsset value;

	public VValueNpcRef() : base( EType.NpcRef )
	{
		value = new WMNpcAsset();
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		jObj.Add( "value", JObject.FromObject( value ) );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		value = ( jObj.GetValue( "value" ).ToObject( typeof(WMNpcAsset) ) as WMNpcAsset );
	}
}

[Serializable]
public class VValuePersonTownPlace : VValue
{
	public PersonTownPlace value;

	/// <summary>
	/// The constructor is internal, so only code in the same assembly can create this wrapper,
	/// unlike the public ones above.
	/// </summary>
	internal VValuePersonTownPlace() : base( EType.PersonTownPlace )
	{
		value = new PersonTownPlace();
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		jObj.Add( "value", JObject.FromObject( value ) );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		value = ( jObj.GetValue( "value" ).ToObject( typeof(PersonTownPlace) ) as PersonTownPlace );
	}
}

/// <summary>
/// Тип Ссылка на организацию. В нём хранится OrganizationRef
/// </summary>
[Serializable]
public class VValueOrganizationRef : VValue
{
	public OrganizationRef value;

	public VValueOrganizationRef() : base( EType.OrganizationRef )
	{
		value = new OrganizationRef();
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		jObj.Add( "value", JObject.FromObject( value ) );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		value = ( jObj.GetValue( "value" ).ToObject( typeof(OrganizationRef) ) as OrganizationRef );
	}
}

[Serializable]
public class VValueBuilding : VValue
{
	/// <summary>
	/// This is an enum field, so it is saved as a plain int rather than a nested object.
	/// </summary>
	public ETownBuilding value;

	internal VValueBuilding() : base( EType.Building )
	{
		// Nothing is the starting value until Deserialize overwrites it.
		value = ETownBuilding.Nothing;
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		// The enum's numeric value is what gets saved, so renumbering ETownBuilding members
		// changes the meaning of stored data.
		jObj.Add( "value", (int)value );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		// Value<int> converts the token to an int. Casting an int to an enum never throws, so a
		// number with no named member is kept as is.
		value = (ETownBuilding)jObj[ "value" ].Value<int>();
	}
}
[Serializable]
public class VValueCarriageLocation : VValue
{
	public ECarriageLocation value;

	internal VValueCarriageLocation() : base( EType.CarriageLocation )
	{
		// Train is the value a new instance starts with.
		value = ECarriageLocation.Train;
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		jObj.Add( "value", (int) value );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		// Reads back the int written by Serialize; for example, a stored 0 becomes whichever
		// ECarriageLocation member has the value 0.
		value = (ECarriageLocation) jObj[ "value" ].Value<int>();
	}

}
[Serializable]
public class VValueFeatureRef : VValue
{
	public FeatureRef value;

	internal VValueFeatureRef() : base( EType.FeatureRef )
	{
		value = new FeatureRef();
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		jObj.Add( "value", JObject.FromObject( value ) );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		// A missing "value" key throws; a JSON null sets value to null.
		value = ( jObj.GetValue( "value" ).ToObject( typeof(FeatureRef) ) as FeatureRef );
	}
}

[Serializable]
public class VValueMailRef : VValue
{
	public MailRef value;

	internal VValueMailRef() : base( EType.MailRef )
	{
		value = new MailRef();
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		jObj.Add( "value", JObject.FromObject( value ) );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		// The MailRef made in the constructor is discarded and replaced by the deserialized one.
		value = ( jObj.GetValue( "value" ).ToObject( typeof(MailRef) ) as MailRef );
	}
}

[Serializable]
public class VValueDialogRef : VValue
{
	public TextAssetRef value;

	internal VValueDialogRef() : base( EType.DialogRef )
	{
		value = new TextAssetRef();
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		jObj.Add( "value", JObject.FromObject( value ) );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		// The path has to be restored first, because the next line uses it to find the asset.
		value = ( jObj.GetValue( "value" ).ToObject( typeof(TextAssetRef) ) as TextAssetRef );
		// The asset object is reloaded from Resources by path after deserialization.
		// Resources.Load returns null when nothing is at that path, and the as cast also gives
		// null if the object found is not a TextAsset. A JSON null for value makes this line
		// throw.
		value.obj = Resources.Load( value.path, typeof(TextAsset) ) as TextAsset;
	}
}

[Serializable]
public class VValueSpanRef : VValue
{
	public SpanRef value;

	public VValueSpanRef() : base( EType.SpanRef )
	{
		value = new SpanRef();
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		jObj.Add( "value", JObject.FromObject( value ) );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		// Uses the same pattern as the other reference wrappers.
		value = ( jObj.GetValue( "value" ).ToObject( typeof(SpanRef) ) as SpanRef );
	}
}

[Serializable]
public class ActionSet
{
	/// <summary>
	/// Runs through DoSuccessActions; the three lists are separate, and each Do method runs only
	/// its own list.
	/// </summary>
	public List<QuestAction> successActions;
	public List<QuestAction> failActions;
	public List<QuestAction> actions;
	public bool simple;

	public ActionSet()
	{
		successActions = new List<QuestAction>();
		failActions = new List<QuestAction>();
		actions = new List<QuestAction>();
	}

	/// <summary>
	/// Builds new lists holding the same QuestAction objects, so adding to or removing from a copy
	/// does not touch other, but changing an action affects both. Passing a null other, or one
	/// whose lists are null, throws.
	/// </summary>
	public ActionSet( ActionSet other )
	{
		successActions = new List<QuestAction>( other.successActions );
		failActions = new List<QuestAction>( other.failActions );
		actions = new List<QuestAction>( other.actions );
	}

	/// <summary>
	/// True only when all three lists have no entries; for example, one fail action and nothing
	/// else gives false.
	/// </summary>
	public bool IsEmpty
	{
		get { return actions.Count == 0 && successActions.Count == 0 && failActions.Count == 0; }
	}

	public void DoSuccessActions( bool notify = true )
	{
		// Passes null as the second argument and forwards notify unchanged; the other two Do
		// methods differ only in which list they pass.
		QuestActionList.PerformActionList( successActions, null, notify );
	}

	public void DoFailActions( bool notify = true )
	{
		QuestActionList.PerformActionList( failActions, null, notify );
	}

	public void DoActions( bool notify = true )
	{
		QuestActionList.PerformActionList( actions, null, notify );
	}
}


[Serializable]
public class VValueActions : VValue
{
	public ActionSet value;

	public VValueActions() : base( EType.Actions )
	{
		value = new ActionSet();
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		// FromObject nests all of ActionSet's public fields, so the three lists appear as JSON
		// arrays inside the "value" object.
		jObj.Add( "value", JObject.FromObject( value ) );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		// Json.NET rebuilds the ActionSet from the nested object, using its parameterless
		// constructor, and fills the lists from the arrays.
		value = ( jObj.GetValue( "value" ).ToObject( typeof(ActionSet) ) as ActionSet );
	}
}

[Serializable]
public class VValuePrefabRef : VValue
{
	public PrefabRef value;

	internal VValuePrefabRef() : base( EType.PrefabRef )
	{
		value = new PrefabRef();
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		jObj.Add( "value", JObject.FromObject( value ) );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		value = ( jObj.GetValue( "value" ).ToObject( typeof(PrefabRef) ) as PrefabRef );
		// Same reload step as the dialog wrapper, but it looks for a GameObject. A missing or
		// mismatched asset leaves obj null, while path stays set.
		value.obj = Resources.Load( value.path, typeof(GameObject) ) as GameObject;
	}
}

[Serializable]
public class VValueCarriageModifier : VValue
{
	public CarriageModifiersContext value;

	internal VValueCarriageModifier() : base( EType.CarriageModifier )
	{
		value = new CarriageModifiersContext();
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		jObj.Add( "value", JObject.FromObject( value ) );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		// The modifier context is rebuilt from JSON, replacing the instance made in the
		// constructor.
		value = ( jObj.GetValue( "value" ).ToObject( typeof(CarriageModifiersContext) ) as CarriageModifiersContext );
	}
}

[Serializable]
public class VValueQuestCounterRef : VValue
{
	public QuestCounterRef value;

	public VValueQuestCounterRef() : base( EType.QuestCounterRef )
	{
		value = new QuestCounterRef();
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		jObj.Add( "value", JObject.FromObject( value ) );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		// Reads back the nested QuestCounterRef; a missing key throws.
		value = ( jObj.GetValue( "value" ).ToObject( typeof(QuestCounterRef) ) as QuestCounterRef );
	}
}

[Serializable]
public class VValueWariantFList : VValue
{
	public WariantFList value;
	public VValueWariantFList() : base( EType.WariantFList )
	{
		value = new WariantFList();
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		// JToken.FromObject accepts any JSON shape, whereas JObject.FromObject throws unless the
		// result is a JSON object.
		jObj.Add( "value", JToken.FromObject( value ) );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		value = ( jObj.GetValue( "value" ).ToObject( typeof(WariantFList) ) as WariantFList );
	}
}

[Serializable]
public class VValueCompanyType : VValue
{
	/// <summary>
	/// The constructor sets nothing, so a new instance holds the enum's zero value.
	/// </summary>
	public EStationCompanyType value;

	internal VValueCompanyType() : base( EType.CompanyType )
	{
		
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		// The value is stored as an int, like the other enum wrappers.
		jObj.Add( "value", (int)value );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		value = (EStationCompanyType)jObj[ "value" ].Value<int>();
	}
}

[Serializable]
public class VValueActionList : VValue
{
	public List<QuestAction> value;
	
	public VValueActionList() : base( EType.ActionList )
	{
		value = new List<QuestAction>();
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		// A list becomes a JSON array, so this must use JToken.FromObject; JObject.FromObject
		// would throw on it.
		jObj.Add( "value", JToken.FromObject( value ) );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		// Rebuilds a new list from the stored array; an empty array gives an empty list, not null.
		value = ( jObj.GetValue( "value" ).ToObject( typeof(List<QuestAction>) ) as List<QuestAction> );
	}


	
}

[Serializable]
public class VValueTutorialRef : VValue
{
	public TutorialRef value;

	public VValueTutorialRef() : base( EType.TutorialRef )
	{
		// This wrapper has a public constructor and starts with a fresh TutorialRef.
		value = new TutorialRef();
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		jObj.Add( "value", JObject.FromObject( value ) );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		value = ( jObj.GetValue( "value" ).ToObject( typeof(TutorialRef) ) as TutorialRef );
	}
}

[Serializable]
public class VValuePersonGroup : VValue
{
	public Person.EGroup value;

	internal VValuePersonGroup() : base( EType.PersonGroup )
	{ 
		// Enemy is the value a new instance starts with.
		value = Person.EGroup.Enemy;
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		jObj.Add( "value", (int) value );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		value = (Person.EGroup) jObj[ "value" ].Value<int>();
	}
}

[Serializable]
public class VValueDateTime : VValue
{
	/// <summary>
	/// The number is stored as written, with no conversion in either direction; a new instance
	/// holds 0.
	/// </summary>
	public long value;

	public VValueDateTime() : base( EType.DateTime )
	{
		
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		// The long goes straight into the JSON integer with no cast, unlike the enum wrappers.
		jObj.Add( "value", value );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		// Value<long> reads the integer back as a long, so large numbers keep their full width.
		value = jObj[ "value" ].Value<long>();
	}
}

[Serializable]
public class VValueTownDistrict : VValue
{
	public ETownDistrict value;

	internal VValueTownDistrict() : base( EType.TownDistrict )
	{
		// Station is the value a new instance starts with.
		value = ETownDistrict.Station;
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		jObj.Add( "value", (int) ( value ) );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		// Any stored int is accepted, whether or not ETownDistrict names it.
		value = (ETownDistrict) ( jObj[ "value" ].Value<int>() );
	}
}

[Serializable]
public class VValueGameScene : VValue
{
	public ESceneType value;

	/// <summary>
	/// The constructor is empty, so value starts as the enum's zero member.
	/// </summary>
	internal VValueGameScene() : base( EType.GameScene )
	{
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		jObj.Add( "value", (int)value );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		value = (ESceneType)jObj[ "value" ].Value<int>();
	}
}

[Serializable]
public class VValueGameOverType : VValue
{
	public NUGameOverDialog.EType value;

	/// <summary>
	/// The constructor is empty, so value starts at NUGameOverDialog.EType's zero value.
	/// </summary>
	internal VValueGameOverType() : base( EType.GameOverType )
	{
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		jObj.Add( "value", (int)value );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		// The enum is nested in NUGameOverDialog; its numbers must stay stable for saved data to
		// read back the same.
		value = (NUGameOverDialog.EType)jObj[ "value" ].Value<int>();
	}
}

[Serializable]
public class VValueGameProgress : VValue
{
	public EGameProgress value;

	/// <summary>
	/// The constructor is empty, so value starts at the enum's zero value.
	/// </summary>
	internal VValueGameProgress() : base( EType.GameProgress )
	{
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		jObj.Add( "value", (int) value );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		value = (EGameProgress) jObj[ "value" ].Value<int>();
	}
}

[Serializable]
public class VValueQuestTemplateRef : VValue
{
	public QuestTemplateRef value;

	/// <summary>
	/// Public constructor that starts with a fresh QuestTemplateRef, so value is non-null before
	/// any load.
	/// </summary>
	public VValueQuestTemplateRef() : base( EType.QuestTemplateRef )
	{
		value = new QuestTemplateRef();
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		jObj.Add( "value", JObject.FromObject( value ) );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		// A missing key throws, and a JSON null leaves value null.
		value = ( jObj.GetValue( "value" ).ToObject( typeof(QuestTemplateRef) ) as QuestTemplateRef );
	}
}

[Serializable]
public class VValueStat : VValue
{
	public EStat value;

	/// <summary>
	/// The constructor is empty, so value starts as the enum's zero value.
	/// </summary>
	internal VValueStat() : base( EType.Stat )
	{
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		jObj.Add( "value", (int) value );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		// The stored int is cast back without checking that EStat has a member with that number.
		value = (EStat) jObj[ "value" ].Value<int>();
	}
}

[Serializable]
public class VValueGameContentFlags : VValue
{
	public EGameContentFlags value;

	/// <summary>
	/// The constructor is empty, so value starts at zero, the same as no bits set.
	/// </summary>
	internal VValueGameContentFlags() : base( EType.GameContentFlags )
	{
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		// Because the whole int is stored, any combination of bits comes back unchanged; for
		// example, 1 and 4 together are saved as 5 and read back as 5.
		jObj.Add( "value", (int) value );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		value = (EGameContentFlags) jObj[ "value" ].Value<int>();
	}
}

[Serializable]
public class VValueAchievement : VValue
{
	public EAchievement value;

	/// <summary>
	/// The constructor is empty, so value starts as the enum's zero value.
	/// </summary>
	internal VValueAchievement() : base( EType.Achievement )
	{
	}

	public override JObject Serialize()
	{
		JObject jObj = new JObject();

		jObj.Add( "type", (int)type );
		jObj.Add( "name", name );
		jObj.Add( "value", (int) value );

		return jObj;
	}

	public override void Deserialize( JObject jObj )
	{
		// Reads back the int written by Serialize and casts it to EAchievement without checking
		// it.
		value = (EAchievement) jObj[ "value" ].Value<int>();
	}
}
