/*
 * Turns the mission type stored in a MissionContext into a new mission object of the matching
 * class. LevelMissionContext calls it for every non-root node of a level's mission tree.
 */
namespace GameLogic
{
    public static class MissionFactory
    {
        public static AllEnemiesDeadMission allEnemiesDead;
        public static AtLeastOneSurviveMission atLeastOneSurvive;
        public static SaveCrewMission saveCrew;
        public static SaveTrainMission saveTrain;
        public static SaveLocomotiveMission saveLocomotive;
        public static CoverDistanceMission coverDistance;
        public static SurviveTimeMission surviveTime;
        public static ReachPlaceDuringTimeMission reachPlaceDuringTime;

        /// <summary>
        /// A type without a case here, such as MainMission or SaveCharacter, yields null.
        /// LevelMissionContext passes the result straight to InitWithContext, so those types must
        /// not appear below the root of a level's tree.
        /// </summary>
        public static BaseMission CreateMission(EMissionType missionType, bool createView)
        {
            switch (missionType)
            {
                case EMissionType.AllEnemiesDead:
                    return AllEnemiesDeadMission.Create();
                case EMissionType.AtLeastOneSurvive:
                    return AtLeastOneSurviveMission.Create();
                case EMissionType.CoverDistance:
                    return CoverDistanceMission.Create();
                case EMissionType.SaveCrew:
                    return SaveCrewMission.Create();
                case EMissionType.SaveLocomotive:
                    return SaveLocomotiveMission.Create();
                case EMissionType.SaveTrain:
                    return SaveTrainMission.Create();
                case EMissionType.SurviveTime:
                    return SurviveTimeMission.Create();
                case EMissionType.KillEnemiesInMiniGame:
                    return KillEnemiesInMiniGameMission.Create();
                case EMissionType.ReachPlaceDuringTime:
                    return ReachPlaceDuringTimeMission.Create();
                case EMissionType.TimeLeftMission:
                    return TimeLeftMission.Create();
                default:
                    return null;
            }
        }
    }
}
