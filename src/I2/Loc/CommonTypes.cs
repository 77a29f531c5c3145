/*
 * Shared types without a common owner. It holds slider points, selection marker kinds, input
 * options, turret mount kinds and many callback signatures for characters, items, states and game
 * events. It also holds a pair of railroad trigger colliders and an offset enum, plus localization
 * and JSON tag enums inside I2.Loc.
 */
using UnityEngine;
using System;

/// <summary>
/// Serializable lets Unity save and edit SliderPoint values in serialized fields.
/// </summary>
[Serializable]
public struct SliderPoint
{
	public Vector3 pointPosition;
	public ESliderPointType pointType;
}

public enum SelectionMarkerType
{
	AllySelectionMarker,
	EnemySelectionMarker,
	EnemyHorseSelectionMarker,
	DrumBoost,
	/// <summary>
	/// NumOf follows the four markers, so its value is 4, the number of real markers.
	/// </summary>
	NumOf
}

public struct InputOptions
{
	public Vector3 hitPosition;
}

public enum MountPointType
{
	BigTurret,
	SmallTurret
}

public delegate void OnCharacterAdd(Character character);
public delegate void OnCharacterRemove(Character character);
public delegate void OnAchievementAchieved(BaseAchievement achievement);
public delegate void OnGainExperience(float value, ESkillKind skillKind);
public delegate void OnSkillLevelLevelChanged(int skillLevel, ESkillKind skillKind);
public delegate void OnSetInteractionDelegate(bool enable, bool carryMode);
public delegate void OnEntityManagerDestroy();
public delegate void OnMiniGameInit(MiniGame miniGame);
public delegate void OnUpdate();
public delegate void OnGameCreate(Game game);
public delegate void OnNewFixPointDelegate(FixPoint fixpoint);
public delegate void OnZoomCameraPinch(PinchGesture gesture);
public delegate void OnBuyFromTownToPlayer(float paidAmount);
public delegate void OnWayCellChangeState(bool state);

#region Item delegates
public delegate void OnItemAdd(IItemable item);
public delegate void OnItemRemove(IItemable item);
/// <summary>
/// Parents are passed as int ids, old first, then new.
/// </summary>
public delegate void OnItemChangeParent(IItemable item, int oldParent, int newParent);
public delegate void OnAdd(IItemable item);
public delegate void OnRemove(IItemable item);
public delegate void OnAfterRemove();
public delegate void OnItemInfoButtonClick();
#endregion


#region State change delegates
/// <summary>
/// Handlers receive the new state first and the previous one second.
/// </summary>
public delegate void OnStateChanged(BaseState newState, BaseState previousState);
#endregion

public struct RailroadTriggerCollidersPair
{
	public Collider First;
	public Collider Second;
}

/// <summary>
/// Values are signed steps from the current position: Previous is -1, Next 1 and FarNext 2.
/// </summary>
public enum intOffset
{
	Current = 0,
	Previous = -1,
	Next = 1,
	FarNext = 2
}

namespace I2.Loc
{
	/// <summary>
	/// Modes for applying a spreadsheet update to localization terms.
	/// </summary>
	public enum eSpreadsheetUpdateMode
	{
		None,
		Replace,
		Merge,
		AddNewTerms
	}

	public enum eTermType
	{
		Text,
		Font,
		Texture,
		AudioClip,
		GameObject,
		Sprite,
		Object
	}

	namespace SimpleJSON
	{
		public enum JSONBinaryTag
		{
			/// <summary>
			/// Tags start at 1, so 0 is not a valid tag.
			/// </summary>
			Array = 1,
			Class = 2,
			Value = 3,
			IntValue = 4,
			DoubleValue = 5,
			BoolValue = 6,
			FloatValue = 7,
		}
	}
}
