// Stands in for the Unity engine: Camera (projection math from its transform and the screen size; nothing is drawn).
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private float m_FieldOfView = 60f;
        private float m_OrthographicSize = 5f;
        private float m_NearClipPlane = 0.3f;
        /// <summary>
        /// The far plane has no property here and plays no part in the math; Unity exposes
        /// farClipPlane.
        /// </summary>
        private float m_FarClipPlane = 1000f;
        private Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        private int m_CullingMask = -1;
        private float m_Aspect = -1f;

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public bool orthographic { get; set; }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public Rect rect { get { return m_Rect; } set { m_Rect = value; } }
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
        public RenderTexture targetTexture { get; set; }

        // Width over height of the viewport, unless set.
        public float aspect
        {
            get
            {
                if (m_Aspect > 0f) return m_Aspect;
                return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;
            }
            set { m_Aspect = value; }
        }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(m_Rect.x * w, m_Rect.y * h, m_Rect.width * w, m_Rect.height * h);
            }
        }

        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }

        // The first enabled camera tagged MainCamera.
        public static Camera main
        {
            get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera"); }
        }

        /// <summary>
        /// Does nothing here; Unity's Render draws the camera's view into its target.
        /// </summary>
        public void Render() { }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfH, halfW;
            if (orthographic)
            {
                halfH = orthographicSize;
                halfW = halfH * aspect;
            }
            else
            {
                float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                halfH = local.z * tan;
                halfW = halfH * aspect;
            }
            if (halfH == 0f || halfW == 0f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(0.5f + 0.5f * local.x / halfW, 0.5f + 0.5f * local.y / halfH, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfH, halfW;
            if (orthographic)
            {
                halfH = orthographicSize;
                halfW = halfH * aspect;
            }
            else
            {
                float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                halfH = position.z * tan;
                halfW = halfH * aspect;
            }
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * halfW, (position.y - 0.5f) * 2f * halfH, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            Rect r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        // A ray from the near plane through the viewport point.
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 direction = orthographic ? transform.forward : origin - transform.position;
            return new Ray(origin, direction);
        }

        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
    }
}
