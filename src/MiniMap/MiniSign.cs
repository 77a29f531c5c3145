/*
 * A minimap sign that scrolls with the track. It fades in between spawnMarker and alphaMarker, and
 * fades out between lens and signDestroyMarker. A second copy of the same prefab, parented under
 * the lens, mirrors the sign's position every frame and is destroyed together with it.
 */
using UnityEngine;

namespace MiniMap
{
    public class MiniSign : PartPath
    {
        private readonly Transform _lensPart;
        private readonly CanvasGroup _canvasGroup;

        private int state;
        private bool isAbmush;

        public MiniSign(MinimapPartContext inContext, Transform inParent, Vector3 inPosition)
            : base(inContext, inParent, inPosition)
        {
            state = 0;

            body.position = inPosition;

            _canvasGroup = body.GetComponentInChildren<CanvasGroup>();

            // This lens copy stays parked at x = -100 until the first Update moves it to the
            // sign's position.
            GameObject go = UnityEngine.Object.Instantiate(inContext.prefab);
            _lensPart = go.transform;
            _lensPart.SetParent(_minimap.lens);
            _lensPart.position = new Vector3(-100, 0, 0);
            _lensPart.localScale = Vector3.one;
            body.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            body.transform.SetAsLastSibling();
            // Signs start fully transparent; the state 0 fade brings them in.
            _canvasGroup.alpha = 0;
        }

        /// <summary>
        /// Sets the sign fully visible and jumps straight to the given state. The ambush flag also
        /// stops the fade-out near the lens.
        /// </summary>
        public void ForceAmbush(int signState)
        {
            _canvasGroup.alpha = 1;
            isAbmush = true;
            state = signState;
        }

        public override bool Update()
        {
            // The scroll result from the base class is ignored; this sign is removed at
            // signDestroyMarker instead of destroyMarker.
            base.Update();

            if (state == 0)
            {
                float totalWay = _minimap.spawnMarker.position.x - _minimap.alphaMarker.position.x;

                // t is 1 at spawnMarker and 0 at alphaMarker, so the alpha runs from 0 to 1.
                // Halfway between them it is 0.5. Lerp clamps t, so the alpha stays 0 beyond
                // spawnMarker.
                _canvasGroup.alpha = Mathf.Lerp(1,
                                                0,
                    (body.position.x - _minimap.alphaMarker.position.x)/totalWay);

    
                

                if (body.position.x < _minimap.alphaMarker.position.x)
                {
                    state = 1;
                }
            }
            else if (state == 1)
            {
                float totalWay = _minimap.lens.position.x - _minimap.signDestroyMarker.position.x;

                if (body.position.x < _minimap.lens.position.x)
                {
                    if (body.position.x > _minimap.signDestroyMarker.position.x)
                    {
                        if (!isAbmush)
                        {
                            // At the lens the expression gives t = 0 and alpha 1; at
                            // signDestroyMarker it gives t = 1 and alpha 0.
                            _canvasGroup.alpha = Mathf.Lerp(1,
                                0,
                                1 - (body.position.x - _minimap.signDestroyMarker.position.x)/totalWay);
                        }
                    }
                }
            }

            _lensPart.position = body.position;
             
            return body.position.x < _minimap.signDestroyMarker.position.x;
        }

        public override void Destroy()
        {
            if (_lensPart != null)
            {
                // The lens copy is not a child of body, so it must be destroyed on its own.
                Object.Destroy(_lensPart.gameObject);
            }

            base.Destroy();
        }
    }
}
