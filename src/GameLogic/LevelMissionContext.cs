/*
 * Builds the runtime mission tree for a level from a flat list of MissionHolder nodes. Entry
 * missionList[0] is the root and becomes the MainMission. Each node's childs hold mission ids,
 * which are resolved to list positions and built depth-first through MissionFactory, and each
 * child is attached to its parent with the node's logic. PrepareContext must run first, because
 * its stored mini-game id is stamped onto every node's context before that node's mission is
 * initialised.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameLogic
{
    [Serializable]
    public class LevelMissionContext
    {
        public int topMissionID;
        private int _miniGameID;
        public List<MissionHolder> missionList;

        public void PrepareContext(int miniGameID)
        {
            _miniGameID = miniGameID;
        }

        public MainMission Load(bool createView = true, OnCreateMissionDelegate onCreate = null)
        {
            MainMission mainMission = MainMission.Create();
            missionList[0].context.miniGameID = _miniGameID;
            mainMission.InitWithContext(missionList[0].context);

            for (int i = 0; i < missionList[0].childs.Count; i++)
            {
                LoadMissionRecursively(mainMission, missionList,
                    GetIndexByMissionID(missionList, missionList[0].childs[i]),
                    _miniGameID, createView, onCreate);
            }
            return mainMission;
        }

        /// <summary>
        /// Despite its name, missionID here is a position in childMissionList, as returned by
        /// GetIndexByMissionID. onCreate sees each mission after it is initialised and before it
        /// joins its parent.
        /// </summary>
        private void LoadMissionRecursively(BaseMission currentMission, List<MissionHolder> childMissionList, int missionID, int miniGameID, bool createView, OnCreateMissionDelegate onCreate)
        {
            BaseMission m = MissionFactory.CreateMission(childMissionList[missionID].context.missionType, createView);
            childMissionList[missionID].context.miniGameID = miniGameID;
            m.InitWithContext(childMissionList[missionID].context);
            if (onCreate != null)
            {
                onCreate(m);
            }
            currentMission.AddCompositeMission(m, childMissionList[missionID].logic);
            for (int i = 0; i < childMissionList[missionID].childs.Count; i++)
            {
                LoadMissionRecursively(m, childMissionList,
                    GetIndexByMissionID(childMissionList, childMissionList[missionID].childs[i]),
                    miniGameID , createView, onCreate);
            }
        }

        /// <summary>
        /// Linear scan that returns the first matching position, or -1 when no holder has the id,
        /// so every child id must appear in the list.
        /// </summary>
        public static int GetIndexByMissionID(List<MissionHolder> missionList, int missionID)
        {
            for (int i = 0; i < missionList.Count; i++)
            {
                if (missionList[i].missionID == missionID)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
