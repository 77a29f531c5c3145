// Stand-in for Steamworks.NET SteamUtils and AppId_t: with no Steam client running, the app id is 0 (none).
namespace Steamworks
{
    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID()
        {
            return new AppId_t(0);
        }
    }
}
