using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class UsagePhrase
{
	public ItemSelector item = new ItemSelector(EItemType.Potion);
	public List<string> phrases;
	public float timeToShow = 3f;
}

[System.Serializable]
public class CharacterContext : BaseContext
{
	public GameObjectKeeper preconditionsChainPrefab;

	/// <summary>
	/// Returns null when the keeper is null, its goURI is empty, or the loaded prefab has no
	/// PreconditionsChainContextHolder; otherwise it returns the holder's chain array.
	/// </summary>
	public static EPreconditionKind[] LoadPreconditionsChain(GameObjectKeeper context)
	{
		string uri = null;
		if (context != null)
		{
			uri = context.goURI;
			if (!string.IsNullOrEmpty(uri))
			{
				var go = Preloader.LoadPrefab(uri, string.Empty, true);
				PreconditionsChainContextHolder contextHolder = go.GetComponent<PreconditionsChainContextHolder>();
				if (contextHolder != null)
				{
					PreconditionsChainContext pc = contextHolder.context;
					return pc.preconditionChain;
				}
			}
		}
		return null;
	}
	
	[HideInInspector]
	public TextAssetRef dialogFile;

	public Person.ERace race;

	public Person.EGender gender;

	[NonLocalizable]
	public string name = string.Empty;

	public List<PossibleSkill> allowedSkills;

	public List<PossibleSprite> allowedPortraits;
	
	public List<UsagePhrase> usagePhrases = new List<UsagePhrase>();

	public float walkSpeed = 3f;
	
	public float hardWorkSpeed = 1f;
	
	public float soundVolume = 1f;

	public float defaultCargoCarryMass = 25;
    
	public float attackSectorAngle = 180f;

	public float responseRange = 2f;

	/// <summary>
	/// Range limits the inspector slider of each morale value to 0..1.
	/// </summary>
	[Range(0f, 1f)]
	[Header("Rider")]
	public float riderMoraleJumpInMin = 0.5f;

	[Range(0f, 1f)]
	public float riderMoraleJumpInMax = 1f;

	[Range(0f, 1f)]
	public float riderMoraleFright = 0.5f;

	[Range(0f, 1f)]
	public float initialMoraleRelative = 0.5f;

	/// <summary>
	/// Obsolete with error set to true, so any code that reads this field fails to compile.
	/// </summary>
	[System.ObsoleteAttribute("use heal skill", true)]
	[HideInInspector]
	public float MedkitBaseHp = 100.0f;
	public ECharacterBehavior defaultBehavior;

	public bool isAIControlled;
	public bool isProtagonist;
	public bool support;

	public float mass;

	public float actionAngle;

	public float afterDeathUpdateTime;

    [Header("Skills, abilities and experience")]
    
	public float evasionAmplifier;

	public ESkillKind mainSkill;
	public ESkillKind mainability;

	public ItemSelector rangeWeaponItem = new ItemSelector(EItemType.RangeWeapon);
	public ItemSelector meleeWeaponItem = new ItemSelector(EItemType.MeleeWeapon);


	/// <summary>
	/// Casting -1 sets every bit of the flags enum, so all army flags start enabled.
	/// </summary>
	[EnumFlagAttribute]
	public EArmyFlags armyFlags = (EArmyFlags)(-1);


    [Header("S W A I properties")]
    
	public int strength = 10;
	public int will = 10;
	public int agility = 10;
	public int intellect = 10;
    
	public int experienceCost = 20;
	public float experiencePerHPCost = 0.01f;
	public float mainSkillGrowCoefficient = 1.4f;
    
    public CharacterSkillContext skillContext = new CharacterSkillContext();

	[HideInInspector]
	public int parentId = -1;

	[HideInInspector]
	public string meleeWeaponUri = string.Empty;
    
	[HideInInspector]
	public string rangeWeaponUri = string.Empty;
}
