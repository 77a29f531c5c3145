// Stands in for the Unity engine: UnityEngine.Analytics, CrashLog, Assertions and Networking.Types (nothing is sent).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok = 0, NotInitialized = 1, AnalyticsDisabled = 2, TooManyItems = 3, SizeLimitReached = 4, TooManyRequests = 5, InvalidData = 6, UnsupportedPlatform = 7 }

    public static class Analytics
    {
        // The event is written to the log; no service is called.
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            string data = eventData == null ? "" : string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value));
            Debug.Log("Analytics event " + customEventName + " {" + data + "}");
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.CrashLog
{
    public static class CrashReporting
    {
        // No crash reporter runs here.
        public static void Init(string cloudProjectId, string appVersion, string userMetadata) { }
    }
}

namespace UnityEngine.Assertions
{
    // The game names the namespace but calls none of its checks.
    public static class Assert { }
}

namespace UnityEngine.Networking.Types
{
    // The game names the namespace but uses none of its types.
    public enum NetworkID : ulong { Invalid = ulong.MaxValue }
}
