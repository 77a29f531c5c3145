/*
 * Holds the serializable settings of one event marker: a railroad obstacle holder, the mini-games
 * it may start, a mission holder with a parent mission id, a state, collision and spawn flags, and
 * bound sizes and offsets that the inspector clamps. GetMiniGameKeeper chooses which mini-game to
 * spawn. ContainsMiniGameGuid tells whether a guid belongs to any mini-game configured here.
 */
using UnityEngine;

[System.Serializable]
public class EventMarkerContext : BaseContext
{
    public enum EState
    {
        Normal,
        FreeSpaceStart,
        FreeSpaceEnd
    }

    public RailroadObstacleHolder roadObstacle;

    public MiniGameKeeper miniGameKeeper;

    public MiniGameKeeper[] miniGames;

    public GameLogic.LevelMissionHolder missionHolder;

    public int parentMissionIdForNewMission;

    public EState state = EState.Normal;

    public bool enableCollision = false;

    public bool spawnEnable = true;

    public float roadObstacleDistance = 0f;

    [Range(5f, 120f)]
    public float boundWidth;
    [Range(5f, 120f)]
    public float boundLength;
    [Range(-60f, 60f)]
    public float boundVerOffset;
    [Range(0f, 120f)]
    public float boundHorOffset;

    /// <summary>
    /// Picks in a fixed order. First comes the fixed keeper, when its guid is non-empty. Next comes
    /// a uniformly random element of miniGames; the int overload of Random.Range excludes its upper
    /// bound, so with 3 entries the index is 0, 1 or 2. Last, it returns miniGameKeeper anyway,
    /// which may be null or may have an empty guid. A random array element may itself be null and
    /// is returned as is.
    /// </summary>
    public MiniGameKeeper GetMiniGameKeeper()
    {
        //если конкретная миниигра задана жестко, то и спавнить ее
        if (miniGameKeeper != null && !string.IsNullOrEmpty(miniGameKeeper.miniGameGuid))
        {
            return miniGameKeeper;
        }

        //если массив миниигр не пуст, то берем рандомную из массива, иначе все равно возвраащем либо пустую кипу, либо null
        if (miniGames != null )
        {
            int length;
            if((length = miniGames.Length) > 0)
                return miniGames[Random.Range(0, length)];
        }

        //возвращаем одну из возможных миниигр
        return miniGameKeeper;
    }

    /// <summary>
    /// Returns true if the fixed keeper or any non-null array element has exactly this guid. The
    /// check uses plain string equality, so a null guid matches a keeper whose guid is also null.
    /// </summary>
    public bool ContainsMiniGameGuid(string guid)
    {
        if (miniGameKeeper != null && miniGameKeeper.miniGameGuid == guid)
        {
            return true;
        }

        if (miniGames != null)
        {
            for (int i = 0, length = miniGames.Length; i < length; i++)
            {
                var value = miniGames[i];
                if (value != null && value.miniGameGuid == guid)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
