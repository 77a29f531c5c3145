/*
 * Drives a banner image through timed alpha fades. SetImage, Hide and the internal sprite swap
 * start a fade by recording source and target alpha and a countdown. Update lerps the alpha each
 * frame until the countdown runs out. When a fade-out ends, a queued sprite is swapped in and
 * faded up, or the slot is deactivated if nothing is queued. Subclasses supply colour and sprite
 * storage through three abstract hooks.
 */
using UnityEngine;

namespace Zallelia.Dbtool.Client {
    public abstract class BannerSlot : MonoBehaviour {

        public Banner banner;

        protected Sprite nextSprite;
        protected float currentFadeTime;
        protected float sourceAlpha;
        protected float targetAlpha;

        public virtual void Start() {
            if (banner == null || string.IsNullOrEmpty(banner.BannerUrl)) {
                Disable();
            }
            else {
                targetAlpha = GetImageColor().a;
            }
        }

        public void Update() {
            currentFadeTime -= Time.deltaTime;

            if (currentFadeTime > 0) {
                var color = GetImageColor();
                // Progress rises as the countdown falls; e.g. fading 0 to 1 with FadeTime 2 and
                // 0.5 left gives t 0.75, alpha 0.75.
                color.a = Mathf.Lerp(sourceAlpha, targetAlpha, 1 - currentFadeTime / FadeTime);

                SetImageColor(color);
            }
            // if we fade in, set alpha to 1
            else if (targetAlpha > sourceAlpha) {
                // Runs every frame after a fade-in, keeping alpha pinned at 1.
                FadeInFinished();
            }
            // otherwise we fade out
            else {
                // Equal source and target alpha also land here, so an idle slot with nothing
                // queued is disabled.
                if (nextSprite == null) {
                    // and if there is nothing to fade in, disable gameobject
                    Disable();
                }
                else {
                    // otherwise set the image and fade back in
                    FadeOutFinished();
                    ChangeSprite(nextSprite);
                    // Cleared so that a later fade-out disables the slot instead of swapping
                    // again.
                    nextSprite = null;
                }
            }
        }

        protected abstract void SetSprite(Sprite sprite);

        protected abstract void SetImageColor(Color color);

        protected abstract Color GetImageColor();

        #region public methods

        public void SetImage(Sprite image) {
            // A visible image fades out first and is swapped when Update sees the fade end; an
            // invisible one is replaced and faded in at once.
            if (GetImageColor().a > 0) {
                nextSprite = image;
                Fade(0);
            }
            else {
                ChangeSprite(image);
            }
        }

        public void Hide() {
            Fade(0);
        }

        public void Disable() {
            targetAlpha = 0;
            // Zeroing the countdown stops any running fade.
            currentFadeTime = 0;
            FadeOutFinished();
            gameObject.SetActive(false);
        }

        public void BannerClicked() {
            if (banner != null) {
                Wrapper.BannerClicked(banner);
            }
        }

        #endregion

        private void ChangeSprite(Sprite sprite) {
            // Reactivates a slot that Disable switched off.
            gameObject.SetActive(true);
            SetSprite(sprite);
            Fade(1);
        }

        private void Fade(float toAlpha) {
            sourceAlpha = GetImageColor().a;
            targetAlpha = toAlpha;
            // Duration scales with the alpha distance, e.g. FadeTime 1 from alpha 0.25 to 1 lasts
            // 0.75 seconds.
            currentFadeTime = FadeTime * Mathf.Abs(toAlpha - GetImageColor().a);
        }

        public void FadeOutFinished() {
            var color = GetImageColor();
            color.a = 0;
            SetImageColor(color);
        }

        private void FadeInFinished() {
            var color = GetImageColor();
            color.a = 1;
            SetImageColor(color);
        }

        #region properties

        public float FadeTime { get; set; }

        /// <summary>
        /// BannerClicked calls through this, so it must be assigned before a click.
        /// </summary>
        public BannerApiWrapper Wrapper { get; set; }

        #endregion
    }
}
