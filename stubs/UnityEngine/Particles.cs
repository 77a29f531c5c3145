// Stands in for the Unity engine: ParticleSystem and the legacy particle components. They hold their settings
// and play state; no particles are made.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private bool m_Playing;
        private float m_StartTime;
        private float m_Duration = 5f;
        private float m_StartLifetime = 5f;
        private bool m_Loop = true;
        private Color m_StartColor = Color.white;

        public float duration { get { return m_Duration; } set { m_Duration = value; } }
        public float startLifetime { get { return m_StartLifetime; } set { m_StartLifetime = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }

        // Stopped once stopped, or when a one-shot run and the life of its last particles are over.
        public bool isStopped
        {
            get
            {
                if (!m_Playing) return true;
                return !m_Loop && Time.time - m_StartTime >= m_Duration + m_StartLifetime;
            }
        }

        public bool isPlaying { get { return !isStopped; } }

        public void Play()
        {
            m_Playing = true;
            m_StartTime = Time.time;
        }

        public void Stop() { m_Playing = false; }
    }

    public class ParticleEmitter : Component
    {
        private bool m_Emit = true;

        public bool emit { get { return m_Emit; } set { m_Emit = value; } }
        public float minEmission { get; set; }
        public float maxEmission { get; set; }
        public float minEnergy { get; set; }
        public float maxEnergy { get; set; }
        public float minSize { get; set; }
        public float maxSize { get; set; }
        public Vector3 localVelocity { get; set; }
    }

    public class EllipsoidParticleEmitter : ParticleEmitter
    {
    }

    public class ParticleAnimator : Component
    {
    }

    public class ParticleRenderer : Renderer
    {
    }
}
