// Stand-in for a banner served by the banner service (Zallelia.Dbtool.Client.Banner).
namespace Zallelia.Dbtool.Client
{
    public class Banner
    {
        public string ImagePath;
        public string BannerUrl;
    }
}
