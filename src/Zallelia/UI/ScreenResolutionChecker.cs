/*
 * Keeps the window within a minimum size and an aspect range of 4:3 to 2:1, and scales the canvas
 * to match. Update reacts when the screen size changes or Invalidate marks the state dirty. It
 * clamps the size, and in windowed mode it corrects the aspect by adjusting the side that did not
 * drive the resize. It then sets CanvasScaler.scaleFactor from the clamped size against a
 * 1920x1080 reference.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Zallelia.UI
{
    [Serializable]
    [RequireComponent(typeof(CanvasScaler))]
    class ScreenResolutionChecker : MonoBehaviour
    {
        const int _baseScreenWidth = 1920;
        const int _baseScreenHeight = 1080;
        const float _BaseScaleFactor = 0.5f;
        const int _minWidth = 1280;
        const int _minHeight = 720;

        const float _aspectRatioMin = 1.33333333333333333f;
        const float _aspectRatioMax = 2.0f;

        int _width;
        int _height;
        CanvasScaler _canvasScaler;
        bool _dirty = true;

        public void Awake()
        {
            _canvasScaler = GetComponent<CanvasScaler>();
            _width = Screen.width;
            _height = Screen.height;
            _dirty = true;
            // Runs at once so the canvas is scaled before the first frame.
            Update();
        }

        public void Update()
        {
            if (Screen.width != _width || Screen.height != _height || _dirty)
            {
                int old_width = _width;
                int old_height = _height;

                _width = Screen.width;
                _height = Screen.height;

                bool recalculateSize = false;

                // The clamp forces the resolution correction below, even in fullscreen.
                if (_width < _minWidth)
                {
                    _width = _minWidth;
                    recalculateSize = true;
                }
                if (_height < _minHeight)
                {
                    _height = _minHeight;
                    recalculateSize = true;
                }

                if (!Screen.fullScreen || recalculateSize)
                {
                    float aspectRatio = (float)_width / _height;

                    if (aspectRatio < _aspectRatioMin)
                    {
                        // If width grew more than height, height follows width. Otherwise width
                        // follows height. For example, going from 1280x720 to 1280x1024 (aspect
                        // 1.25) changes only height, so width becomes (int)(1024 × 1.3333) = 1365.
                        if (Mathf.Abs(old_width - _width) > Mathf.Abs(old_height - _height) && old_width < _width)
                        {
                            _height = (int)(_width / _aspectRatioMin);
                        }
                        else
                        {
                            _width = (int)(_height * _aspectRatioMin);
                        }
                        recalculateSize = true;
                    }
                    else if (aspectRatio > _aspectRatioMax)
                    {
                        if (Mathf.Abs(old_width - _width) > Mathf.Abs(old_height - _height) && old_width < _width)
                        {
                            _height = (int)(_width / _aspectRatioMax);
                        }
                        else
                        {
                            _width = (int)(_height * _aspectRatioMax);
                        }
                        recalculateSize = true;
                    }

                    if (recalculateSize)
                    {
                        // Always applied as windowed.
                        Screen.SetResolution(_width, _height, false);
                    }
                }

                if (_canvasScaler != null)
                {
                    _canvasScaler.scaleFactor = GetScaleFactor();
                }


                _dirty = false;
            }
        }

        public void Invalidate()
        {
            _dirty = true;
        }

        private float GetScaleFactor()
        {
            // Uses the clamped size, not Screen's. For example, 1280x720 gives min(0.667, 0.667) ×
            // 0.5 ≈ 0.333, and 1920x1080 gives 0.5.
            float xScale = _width / (float)_baseScreenWidth;
            float yScale = _height / (float)_baseScreenHeight;
            float scale = Mathf.Min(xScale, yScale);
            return _BaseScaleFactor * scale;
        }
    }
}
