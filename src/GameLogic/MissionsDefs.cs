/*
 * Enums and callbacks for the game flow: game phases, mission kinds, how a composite mission joins
 * its parts, and callbacks for mission creation, destruction, completion and failure.
 */
namespace GameLogic
{
    public enum EGameState
    {
        GameInit = 0,

        GamePlay,
        GamePause,
        GameWin,
        GameLose,
    }

    public enum EMissionType
    {
        /// <summary>
        /// Numbering starts at 1, so a default EMissionType value of 0 matches no named kind.
        /// </summary>
        MainMission = 1,
        AllEnemiesDead,
        CoverDistance,
        SaveCrew,
        SaveLocomotive,
        SaveTrain,
        AtLeastOneSurvive,
        SurviveTime,
        ReachPlaceDuringTime,
        KillEnemiesInMiniGame,
        SaveCharacter,
        TimeLeftMission
    }

    public enum ECompositeMissionLogic
    {
        /// <summary>
        /// These values are fixed at 0 and 1, so a default value means AND.
        /// </summary>
        AND = 0,
        OR = 1
    }

    public delegate void OnCreateMissionDelegate(BaseMission mission);
    public delegate void OnDestroyMissionDelegate(BaseMission mission);

    public delegate void OnMissionComplete();
    public delegate void OnMissionFailed();
}
