/*
 * Serializable settings for one mission node, passed to that mission's InitWithContext when the
 * level's mission tree is built.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameLogic
{
    [Serializable]
    public class MissionContext
    {
        public int missionID;

        [Common]
        public bool showInUI;

        [EnumSelector]
        public EMissionType missionType = EMissionType.MainMission;

        [Common]
        [Multiline]
        public string description;

        [Common]
        public bool isCritical;

        [EValue9]
        [EValue3]
        public float expectedMileDistance;

        [EValue4]
        public int expectedSavedCrewCount;

        [EValue8]
        public float surviveTime;
        
        [EValue9]
        [EValue12]
        public float maxMissionTime;

        /// <summary>
        /// LevelMissionContext overwrites this with the level's mini-game id before each mission
        /// initialises, so any stored value is replaced.
        /// </summary>
        public int miniGameID;

        [Common]
        public List<QuestAction> completeActions;
        [Common]
        public List<QuestAction> failActions;
    }
}
