using System;
using UnityEngine;

namespace Zallelia.Dbtool.Client {
    public class BannerSystem : MonoBehaviour {

        [Serializable]
        public class PlatformConfig {
            public BannerApiWrapper.Platforms platform;
            public string gameId;
        }
        public enum Alignment { Left, Right }

        public float updateInterval;
        public float retryInterval;
        public Alignment alignment;
        public float fadeTime;
        public bool logging = true;

        public PlatformConfig[] platformConfigs;
        public BannerSlot[] bannerSlots;

        private BannerApiWrapper wrapper;

        private Resolution screenResolution;

        public void Start() {

            // create
            wrapper = this.gameObject.AddComponent<BannerApiWrapper>();

            Zallelia.Dbtool.Client.BannerApi.Logging = this.logging;
            if (this.logging) { Debug.Log(string.Format("Configuration: Retry: {0}, FadeTime: {1}, Update: {2}", retryInterval, fadeTime, updateInterval)); }

            foreach (var slot in bannerSlots) {
                slot.FadeTime = fadeTime;
                slot.Wrapper = wrapper;
            }

            var current = GetCurrentPlatform();
            if (current == BannerApiWrapper.Platforms.Unknown) {
                Debug.Log("Configuration is Unknown! Destroying Object");
                Destroy(this);
                return;
            }

            var config = GetPlatformConfig(current);
            if (config == null) {
                Debug.Log("Configuration is null! Destroying Object");
                Destroy(this);
                return;
            }

            wrapper.GameID = config.gameId;
            wrapper.UpdateInterval = updateInterval;
            wrapper.RetryInterval = retryInterval;

            // init
            wrapper.Init(current, bannerSlots.Length);

            screenResolution = this.GetCurrentResolution();
            wrapper.ResolutionChanged(screenResolution);

            UpdateBannerLayout();
        }

        public void Update() {

            if (this.wrapper.Platform == BannerApiWrapper.Platforms.Unknown) {
                if (this.logging) { Debug.Log("Unknown configuration. Cannot update Banners."); }
                return;
            }

            // notify wrapper about changed resolutions
            if (Screen.width != screenResolution.width || Screen.height != screenResolution.height) {
                screenResolution = this.GetCurrentResolution();
                wrapper.ResolutionChanged(screenResolution);

                UpdateBannerLayout();
            }

            Banner[] banners;
            if (!wrapper.TryUpdateBanners(out banners)) {
                return;
            }

            if (this.logging) { Debug.Log(string.Format("Configuring new Banners. Count: {0}; New Banners: {1}", wrapper.BannerCount, banners.Length)); }

            for (var i = 0; i < wrapper.BannerCount && i < bannerSlots.Length; i++) {
                var banner = banners[i];

                var slot = bannerSlots[i];
                if (slot.banner == null || slot.banner.ImagePath != banner.ImagePath) {

                    slot.banner = banner;

                    if (this.logging) { Debug.Log(string.Format("Setting Image for Banner Slot Index: {0}; Path: {1}", i, banner.ImagePath)); }
                    slot.SetImage(wrapper.GetImage(banner.ImagePath));

                    wrapper.SetStatisticView(banner);
                }
                else {

                    if (this.logging) { Debug.Log(string.Format("Banner with Index: {0} was already filled with Image: {1}", i, banner.ImagePath)); }
                }
            }

            UpdateBannerLayout();
        }

        public void Disable(bool fadeOut) {
            for (var i = 0; i < bannerSlots.Length; i++) {
                if (fadeOut) {
                    bannerSlots[i].Hide();
                }
                else {
                    bannerSlots[i].Disable();
                }
            }
            this.enabled = false;
        }

        private void UpdateBannerLayout() {
            float bannerWidth = wrapper.BannerResolution.width;
            float bannerHeight = wrapper.BannerResolution.height;

            // calculate new anchor values
            float anchorX = bannerWidth / 2;
            float anchorY = bannerHeight / 2;

            float width = bannerWidth * wrapper.BannerCount;
            width += ((wrapper.BannerCount > 0 ? (wrapper.BannerCount - 1) : 0) * 10); // spaces between

            var parent = bannerSlots[0].transform.parent.GetComponent<RectTransform>();
            if (parent == null) {
                return;
            }


            // update parent size - width is num of banner count * width of a banner plus col spacing, as well as bannerheigt
            parent.sizeDelta = new Vector2(width, bannerHeight);


            // update child anchors
            float xPos = alignment == Alignment.Right ? width - anchorX : anchorX;
            for (var i = 0; i < wrapper.BannerCount; i++) {
                var slot = bannerSlots[i];
                var transform = slot.gameObject.GetComponent<RectTransform>();

                transform.anchoredPosition = new Vector2(xPos, anchorY);
                transform.sizeDelta = new Vector2(bannerWidth, bannerHeight);

                xPos += alignment == Alignment.Right ? -10.0f - bannerWidth : 10.0f + bannerWidth;
            }
        }

        private PlatformConfig GetPlatformConfig(BannerApiWrapper.Platforms platform) {
            foreach (var config in platformConfigs) {
                if (config.platform == platform) {
                    return config;
                }
            }
            return null;
        }

        public Resolution GetCurrentResolution() {

#if UNITY_ANDROID || UNITY_IOS || UNITY_WP8 || UNITY_BLACKBERRY || UNITY_WIIU
            return new Resolution() { height = Screen.height, width = Screen.width };
#elif UNITY_WEBPLAYER || UNITY_PS3 || UNITY_PS4 || UNITY_WIIU || UNITY_XBOX360 || UNITY_WEBPLAYER || UNITY_FLASH || UNITY_WEBGL || UNITY_STANDALONE || UNITY_METRO || UNITY_EDITOR
            return Screen.currentResolution;
#else
            return new Resolution() { height = Screen.height, width = Screen.width };
#endif
        }

        private static BannerApiWrapper.Platforms GetCurrentPlatform() {
            var platform = BannerApiWrapper.Platforms.Unknown;

#if UNITY_IOS
        platform = BannerApiWrapper.Platforms.IOS;
#elif UNITY_ANDROID
        platform = BannerApiWrapper.Platforms.Android;
#elif UNITY_EDITOR
        platform = BannerApiWrapper.Platforms.Editor;
#endif

            return platform;
        }
    }
}
