/*
 * Displays one mission in the UI. Init sets the tooltip to the mission's description, localized in
 * the Tooltip category. It then activates the kill root for kill missions and the distance root
 * for distance and time missions.
 */
using GameLogic;
using UnityEngine;
using UnityEngine.UI;

public class NUMissionView : MonoBehaviour
{
    public Image missionIcon;
    public Text missionDescription;
    public BaseMission mission;

    public GameObject distanceMissionRoot;
    public GameObject killMissionRoot;

    public void Init(BaseMission baseMission)
    {
        NUToolTip tooltip = GetComponent<NUToolTip>();
        tooltip.text = baseMission.Description.Localize(ELCategory.Tooltip);
        tooltip.isLocalized = true;
        mission = baseMission;
        // Nothing is deactivated here, so a reused view keeps any root switched on by an earlier
        // Init. Mission types not listed activate neither root.
        switch(baseMission.MissionType)
        {
            case EMissionType.AllEnemiesDead:
                killMissionRoot.SetActive(true);
                break;
            case EMissionType.KillEnemiesInMiniGame:
                killMissionRoot.SetActive(true);
                break;
            case EMissionType.CoverDistance:
                distanceMissionRoot.SetActive(true);
                break;
            case EMissionType.SurviveTime:
                distanceMissionRoot.SetActive(true);
                break;
            case EMissionType.ReachPlaceDuringTime:
                distanceMissionRoot.SetActive(true);
                break;
            case EMissionType.TimeLeftMission:
                distanceMissionRoot.SetActive(true);
				break;
        }
    }
}
