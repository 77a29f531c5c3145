// Stands in for the Unity engine: UnityEngine.ColorUtility and UnityEngine.StackTraceUtility.
using System.Diagnostics;

namespace UnityEngine
{
    public static class ColorUtility
    {
        public static string ToHtmlStringRGBA(Color color)
        {
            Color32 c = color;
            return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
        }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace()
        {
            // Frame 0 is this method; the trace starts at its caller.
            return new StackTrace(1, true).ToString();
        }
    }
}
