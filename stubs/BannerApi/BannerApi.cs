// Stand-in for the banner service client's settings (Zallelia.Dbtool.Client.BannerApi).
namespace Zallelia.Dbtool.Client
{
    public static class BannerApi
    {
        public static bool Logging { get; set; }
    }
}
