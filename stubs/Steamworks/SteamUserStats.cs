// Stand-in for Steamworks.NET SteamUserStats: no Steam client runs; stats and achievements set here are kept in memory.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        private static readonly Dictionary<string, int> IntStats = new Dictionary<string, int>();
        private static readonly Dictionary<string, float> FloatStats = new Dictionary<string, float>();
        private static readonly Dictionary<string, bool> Achievements = new Dictionary<string, bool>();

        public static bool GetStat(string pchName, out int pData)
        {
            return IntStats.TryGetValue(pchName, out pData);
        }

        public static bool GetStat(string pchName, out float pData)
        {
            return FloatStats.TryGetValue(pchName, out pData);
        }

        public static bool SetStat(string pchName, int nData)
        {
            IntStats[pchName] = nData;
            return true;
        }

        public static bool SetStat(string pchName, float fData)
        {
            FloatStats[pchName] = fData;
            return true;
        }

        /// <summary>False for an achievement never set through this stand-in (no client to ask).</summary>
        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            return Achievements.TryGetValue(pchName, out pbAchieved);
        }

        public static bool SetAchievement(string pchName)
        {
            Achievements[pchName] = true;
            return true;
        }

        /// <summary>No client: no display attributes are known.</summary>
        public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
        {
            return string.Empty;
        }

        /// <summary>No client to upload to: nothing is stored and no callback follows.</summary>
        public static bool StoreStats()
        {
            return false;
        }

        /// <summary>No user is logged on: the request is not sent and no callback follows.</summary>
        public static bool RequestCurrentStats()
        {
            return false;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            IntStats.Clear();
            FloatStats.Clear();
            if (bAchievementsToo)
            {
                Achievements.Clear();
            }
            return true;
        }
    }
}
