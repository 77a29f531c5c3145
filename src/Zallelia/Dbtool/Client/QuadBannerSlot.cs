/*
 * Implements the slot's image hooks on a mesh renderer. Start caches the renderer before base
 * Start reads the colour. Colour and sprite texture go to the renderer's material.
 */
using UnityEngine;

namespace Zallelia.Dbtool.Client {
    public class QuadBannerSlot : BannerSlot {

        private MeshRenderer quadRenderer;

        public override void Start() {

            this.quadRenderer = this.gameObject.GetComponent<MeshRenderer>();

            base.Start();
        }

        protected override Color GetImageColor() {
            return this.quadRenderer.material.color;
        }

        protected override void SetImageColor(Color color) {

            this.quadRenderer.material.color = color;
        }

        protected override void SetSprite(Sprite sprite) {
            this.quadRenderer.material.mainTexture = sprite.texture;
        }

    }
}
