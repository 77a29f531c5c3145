/*
 * Keeps a UI list of mission views in step with MissionManager. Init clears the list and
 * subscribes to mission creation and destruction. From then on each shown mission gets a view
 * cloned from a hidden template, and each destroyed mission has its view removed. Update re-reads
 * the captions from the missions every frame, and Create builds the panel from a prefab under the
 * UI root.
 */
using System.Collections.Generic;
using GameLogic;
using UnityEngine;
using UnityEngine.UI;

public class NUMissionManager : NUBaseObject
{
	private const string PrefabPath = "Database/System/DialogSystem/NewGUI/NUMissionManager";

	public GameObject template;

	public Sprite distanceMissionSprite;

	public Sprite timeMissionSprite;

	public Sprite banditMissionSprite;

	public Sprite indianMissionSprite;

	public Sprite confederateMissionSprite;

	public Sprite unionMissionSprite;

	public Sprite emptySprite;

	public Transform field;

	private List<NUMissionView> _missionList;

	public static NUMissionManager Create()
	{
		// Logs an error and returns null when the prefab can't be loaded or instantiated.
		GameObject prefab = Preloader.LoadGameObject("Database/System/DialogSystem/NewGUI/NUMissionManager", false);
		if (prefab != null)
		{
			GameObject instance = Object.Instantiate(prefab);
			if (instance != null)
			{
				instance.transform.SetParent(UIManager.instance.NURoot, false);
				return instance.GetComponent<NUMissionManager>();
			}
		}
		Debug.LogError("Can't create NUMissionManager from prefab: Database/System/DialogSystem/NewGUI/NUMissionManager");
		return null;
	}

	private void Awake()
	{
		// The template is hidden and moved under the manager itself, so it is not a visible entry
		// of field; each clone is activated in AddMission.
		if (template != null)
		{
			template.SetActive(false);
			template.transform.SetParent(base.transform);
		}
		_missionList = new List<NUMissionView>();
	}

	public void Init()
	{
		// Only missions created after this call get views; existing ones are not added. Removing
		// the handlers before adding them keeps repeated Init calls from registering each handler
		// twice.
		ClearMissionView();
		Singleton<MissionManager>.instance.OnCreateMission -= AddMission;
		Singleton<MissionManager>.instance.OnDestroyMission -= RemoveMission;
		Singleton<MissionManager>.instance.OnCreateMission += AddMission;
		Singleton<MissionManager>.instance.OnDestroyMission += RemoveMission;
		UpdateCaption();
		Show(true);
	}

	public void Update()
	{
		UpdateCaption();
	}

	public void AddMission(BaseMission mission)
	{
		if (!mission.ShowInUI)
		{
			return;
		}
		GameObject missionObject = Object.Instantiate(template);
		NUMissionView missionView = missionObject.GetComponent<NUMissionView>();
		missionView.transform.SetParent(field);
		missionView.transform.localScale = Vector3.one;
		Image missionIcon = missionView.missionIcon;
		Sprite icon = mission.Icon;
		// A mission's own Icon wins. Otherwise distance and timed mission types get a stock
		// sprite, and any other type keeps the template's sprite.
		if (icon != null)
		{
			missionIcon.sprite = icon;
		}
		else
		{
			switch (mission.MissionType)
			{
			case EMissionType.CoverDistance:
				missionIcon.sprite = distanceMissionSprite;
				break;
			case EMissionType.SurviveTime:
			case EMissionType.ReachPlaceDuringTime:
			case EMissionType.TimeLeftMission:
				missionIcon.sprite = timeMissionSprite;
				break;
			}
		}
		missionView.Init(mission);
		missionView.gameObject.SetActive(true);
		_missionList.Add(missionView);
		UpdateCaption();
	}

	public void RemoveMission(BaseMission mission)
	{
		// Matches by reference and removes only the first matching view.
		for (int i = 0; i < _missionList.Count; i++)
		{
			NUMissionView missionView = _missionList[i];
			if (missionView.mission == mission)
			{
				Object.Destroy(missionView.gameObject);
				_missionList.RemoveAt(i);
				break;
			}
		}
		UpdateCaption();
	}

	private void UpdateCaption()
	{
		for (int i = 0; i < _missionList.Count; i++)
		{
			NUMissionView missionView = _missionList[i];
			if (missionView.mission != null)
			{
				missionView.missionDescription.text = missionView.mission.MissionCaption;
			}
		}
	}

	public void ClearMissionView()
	{
		if (_missionList != null)
		{
			for (int i = 0; i < _missionList.Count; i++)
			{
				NUMissionView missionView = _missionList[i];
				// Entries whose object is already destroyed compare equal to null in Unity and are
				// skipped.
				if (missionView != null)
				{
					Object.Destroy(missionView.gameObject);
				}
			}
			_missionList.Clear();
		}
	}

	private void OnDestroy()
	{
		// The mission manager exists only during an action scene.
		if (Singleton<MissionManager>.instance != null)
		{
			Singleton<MissionManager>.instance.OnCreateMission -= AddMission;
			Singleton<MissionManager>.instance.OnDestroyMission -= RemoveMission;
		}
		ClearMissionView();
	}

	public override void Show(bool showState = true)
	{
		base.gameObject.SetActiveOnce(showState);
	}
}
