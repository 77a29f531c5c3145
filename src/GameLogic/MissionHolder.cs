using System;
using System.Collections.Generic;

namespace GameLogic
{
    /// <summary>
    /// Вспомогательный класс, представляет миссию в графе, описывающем связи миссий уровня
    /// </summary>
    [Serializable]
    public class MissionHolder
    {
        public int missionID;
        public MissionContext context;
        public ECompositeMissionLogic logic;
        public List<int> childs;

        public MissionHolder(int id)
        {
            missionID = id;
            childs = new List<int>();
            // New holders combine their children with AND by default.
            logic = ECompositeMissionLogic.AND;
            context = new MissionContext();
            context.missionID = id;
        }
    }
}
