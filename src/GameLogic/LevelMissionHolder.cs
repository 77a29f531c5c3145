using System;
using UnityEngine;

namespace GameLogic
{
    /// <summary>
    /// Служебный класс, представляет миссии главного набора, являющийся одновременно сценарием уровня
    /// </summary>
    [Serializable]
    public class LevelMissionHolder : MonoBehaviour
    {
        public LevelMissionContext context = new LevelMissionContext();
    }
}
