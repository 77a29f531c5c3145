/*
 * Implements the slot's image hooks on the uGUI Image that RequireComponent keeps on this object.
 * Start caches the Image before base Start reads its colour. Colour and sprite go straight to it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zallelia.Dbtool.Client {
    [RequireComponent(typeof(Image))]
    public class uGUIBannerSlot : BannerSlot {

        private Image image;

        public override void Start() {

            this.image = gameObject.GetComponent<Image>();

            base.Start();
        }

        protected override Color GetImageColor() {
            return this.image.color;
        }

        protected override void SetImageColor(Color color) {
            this.image.color = color;
        }

        protected override void SetSprite(Sprite sprite) {
            this.image.sprite = sprite;
        }
    }
}
