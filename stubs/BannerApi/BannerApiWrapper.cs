// Stand-in for the banner service component (Zallelia.Dbtool.Client.BannerApiWrapper): an ad service that serves no banners.
using UnityEngine;

namespace Zallelia.Dbtool.Client
{
    public class BannerApiWrapper : MonoBehaviour
    {
        public enum Platforms
        {
            Unknown,
            IOS,
            Android,
            Editor
        }

        public string GameID { get; set; }
        public float UpdateInterval { get; set; }
        public float RetryInterval { get; set; }
        public Platforms Platform { get; private set; }

        /// <summary>The number of banners served: none.</summary>
        public int BannerCount { get; private set; }

        public Resolution BannerResolution { get; private set; }

        public void Init(Platforms platform, int bannerCount)
        {
            Platform = platform;
        }

        public void ResolutionChanged(Resolution resolution)
        {
        }

        /// <summary>No banners are served, so there is never an update.</summary>
        public bool TryUpdateBanners(out Banner[] banners)
        {
            banners = new Banner[0];
            return false;
        }

        public Sprite GetImage(string imagePath)
        {
            return null;
        }

        public void SetStatisticView(Banner banner)
        {
        }

        public void BannerClicked(Banner banner)
        {
        }
    }
}
