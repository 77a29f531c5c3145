// Stands in for the Unity engine: renderers, meshes, materials, shaders, lights and drawing calls. They hold what is
// set on them and report it back; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool m_Enabled = true;
        [SerializeField] private Material[] m_SharedMaterials = new Material[0];
        private bool m_Instanced;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public UnityEngine.Rendering.ShadowCastingMode shadowCastingMode { get; set; } = UnityEngine.Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get { return m_SharedMaterials.Length > 0 ? m_SharedMaterials[0] : null; }
            set
            {
                if (m_SharedMaterials.Length == 0) m_SharedMaterials = new Material[1];
                m_SharedMaterials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_SharedMaterials.Clone(); }
            set { m_SharedMaterials = value == null ? new Material[0] : (Material[])value.Clone(); m_Instanced = false; }
        }

        // The renderer's own copies of its materials, made on first use, as Unity does.
        public Material material
        {
            get
            {
                Instance();
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                m_Instanced = true;
            }
        }

        public Material[] materials
        {
            get
            {
                Instance();
                return sharedMaterials;
            }
            set
            {
                sharedMaterials = value;
                m_Instanced = true;
            }
        }

        private void Instance()
        {
            if (m_Instanced) return;
            m_Instanced = true;
            for (int i = 0; i < m_SharedMaterials.Length; i++)
            {
                if (m_SharedMaterials[i] == null) continue;
                Material copy = new Material(m_SharedMaterials[i]);
                copy.name = m_SharedMaterials[i].name + " (Instance)";
                m_SharedMaterials[i] = copy;
            }
        }

        // World-space box of the drawn mesh (a point at the object's position when it has none).
        public Bounds bounds
        {
            get
            {
                Mesh mesh = DrawnMesh();
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = mesh.bounds;
                Bounds world = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                Vector3 e = local.extents;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    world.Encapsulate(transform.TransformPoint(corner));
                }
                return world;
            }
        }

        internal virtual Mesh DrawnMesh()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            return filter != null ? filter.sharedMesh : null;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        internal override Mesh DrawnMesh() { return sharedMesh; }
    }

    public class SpriteRenderer : Renderer
    {
        private Color m_Color = Color.white;

        public Sprite sprite { get; set; }
        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public class LineRenderer : Renderer
    {
        private readonly List<Vector3> m_Positions = new List<Vector3>();

        public int positionCount
        {
            get { return m_Positions.Count; }
            set
            {
                while (m_Positions.Count < value) m_Positions.Add(Vector3.zero);
                if (m_Positions.Count > value) m_Positions.RemoveRange(value, m_Positions.Count - value);
            }
        }

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;

        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }

        public void SetWidth(float start, float end)
        {
            startWidth = start;
            endWidth = end;
        }
    }

    public class MeshFilter : Component
    {
        private Mesh m_Mesh;
        private bool m_Instanced;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_Instanced = false; } }

        // The filter's own copy of its mesh, made on first use.
        public Mesh mesh
        {
            get
            {
                if (!m_Instanced && m_Mesh != null)
                {
                    m_Mesh = m_Mesh.Copy();
                    m_Instanced = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Instanced = true; }
        }
    }

    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector2[] m_Uv = new Vector2[0];
        private Color[] m_Colors = new Color[0];
        private int[] m_Triangles = new int[0];

        public Bounds bounds { get; set; }

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = Copy(value); } }
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = Copy(value); } }
        public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { m_Uv = Copy(value); } }
        public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = Copy(value); } }
        /// <summary>
        /// Assigning triangles here only stores a copy, unlike Unity, which also recalculates the
        /// mesh bounds and rejects indices that point past the vertex array.
        /// </summary>
        public int[] triangles { get { return (int[])m_Triangles.Clone(); } set { m_Triangles = Copy(value); } }

        private static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

        internal Mesh Copy()
        {
            Mesh m = new Mesh();
            m.name = name;
            m.m_Vertices = Copy(m_Vertices);
            m.m_Normals = Copy(m_Normals);
            m.m_Uv = Copy(m_Uv);
            m.m_Colors = Copy(m_Colors);
            m.m_Triangles = Copy(m_Triangles);
            m.bounds = bounds;
            return m;
        }

        // Hints for the graphics card; the data stays as it is.
        public void MarkDynamic() { }
        public void Optimize() { }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Uv = new Vector2[0];
            m_Colors = new Color[0];
            m_Triangles = new int[0];
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
            for (int i = 1; i < m_Vertices.Length; i++) b.Encapsulate(m_Vertices[i]);
            bounds = b;
        }

        // Each vertex gets the normalized sum of the normals of the triangles that use it.
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += face;
                n[b] += face;
                n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        // Any named shader is known; each name gives one shader object.
        public static Shader Find(string name)
        {
            // A null or empty name gives null, and any other name gives a shader, unlike Unity,
            // where a name that matches no shader gives null.
            if (string.IsNullOrEmpty(name)) return null;
            Shader s;
            if (!s_Shaders.TryGetValue(name, out s) || s == null)
            {
                s = new Shader();
                s.name = name;
                s_Shaders[name] = s;
            }
            return s;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
        private readonly Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            m_Floats = new Dictionary<string, float>(source.m_Floats);
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
            m_Offsets = new Dictionary<string, Vector2>(source.m_Offsets);
            m_Scales = new Dictionary<string, Vector2>(source.m_Scales);
        }

        private Material() { }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

        public void CopyPropertiesFromMaterial(Material source)
        {
            foreach (var p in source.m_Colors) m_Colors[p.Key] = p.Value;
            foreach (var p in source.m_Floats) m_Floats[p.Key] = p.Value;
            foreach (var p in source.m_Textures) m_Textures[p.Key] = p.Value;
            foreach (var p in source.m_Offsets) m_Offsets[p.Key] = p.Value;
            foreach (var p in source.m_Scales) m_Scales[p.Key] = p.Value;
        }

        // Readies the material for drawing: possible when it has a shader.
        public bool SetPass(int pass) { return shader != null && pass >= 0; }

        // A property is known once something has set it.
        public bool HasProperty(string name)
        {
            // Unity answers from the properties the material's shader declares, so there a
            // declared property counts as known before anything sets it.
            return m_Colors.ContainsKey(name) || m_Floats.ContainsKey(name) || m_Textures.ContainsKey(name);
        }

        public void SetColor(string name, Color value) { m_Colors[name] = value; }

        public Color GetColor(string name)
        {
            Color c;
            return m_Colors.TryGetValue(name, out c) ? c : Color.white;
        }

        public void SetFloat(string name, float value) { m_Floats[name] = value; }

        public float GetFloat(string name)
        {
            float f;
            return m_Floats.TryGetValue(name, out f) ? f : 0f;
        }

        public void SetInt(string name, int value) { m_Floats[name] = value; }
        public int GetInt(string name) { return (int)GetFloat(name); }

        public void SetTexture(string name, Texture value) { m_Textures[name] = value; }

        public Texture GetTexture(string name)
        {
            Texture t;
            return m_Textures.TryGetValue(name, out t) ? t : null;
        }

        public void SetTextureOffset(string name, Vector2 value) { m_Offsets[name] = value; }

        public Vector2 GetTextureOffset(string name)
        {
            Vector2 v;
            return m_Offsets.TryGetValue(name, out v) ? v : Vector2.zero;
        }

        public void SetTextureScale(string name, Vector2 value) { m_Scales[name] = value; }

        public Vector2 GetTextureScale(string name)
        {
            Vector2 v;
            return m_Scales.TryGetValue(name, out v) ? v : Vector2.one;
        }
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public class Light : Behaviour
    {
        private Color m_Color = Color.white;
        private float m_Intensity = 1f;
        private float m_ShadowStrength = 1f;

        public LightType type { get; set; } = LightType.Point;
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
        public LightShadows shadows { get; set; }
        public float shadowStrength { get { return m_ShadowStrength; } set { m_ShadowStrength = value; } }
    }

    public class Projector : Behaviour
    {
        public Material material { get; set; }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 10f;
        public int ignoreLayers { get; set; }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static float ambientIntensity { get; set; } = 1f;
        public static float fogStartDistance { get; set; }
    }

    public static class QualitySettings
    {
        // There is no graphics quality to change here.
        public static void SetQualityLevel(int index) { }
    }

    public static class Graphics
    {
        // Nothing is drawn here.
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
    }

    public static class GL
    {
        public const int LINES = 1;

        // Nothing is drawn here.
        public static void Begin(int mode) { }
        public static void Vertex(Vector3 v) { }
        public static void End() { }
    }

    public static class Gizmos
    {
        private static Color s_Color = Color.white;

        public static Color color { get { return s_Color; } set { s_Color = value; } }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        // Nothing is drawn here.
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }
}
