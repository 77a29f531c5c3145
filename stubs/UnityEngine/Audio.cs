// Stands in for the Unity engine: AudioSource, AudioClip and AudioListener. Nothing is heard; a source reports
// playing from Play until Stop, Pause or the end of its clip (game time, scaled by pitch).
namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    /// <summary>
    /// length is settable here; Unity's AudioClip.length is read-only.
    /// </summary>
    public sealed class AudioClip : Object
    {
        // Seconds; a placeholder clip (no file) is empty.
        public float length { get; set; }
    }

    public class AudioListener : Behaviour
    {
    }

    public class AudioSource : Behaviour
    {
        private float m_Volume = 1f;
        private float m_Pitch = 1f;
        private float m_DopplerLevel = 1f;
        private bool m_PlayOnAwake = true;
        private bool m_Playing;
        private bool m_Paused;
        private float m_StartTime;
        private float m_Elapsed;

        public AudioClip clip { get; set; }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
        public bool loop { get; set; }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public float dopplerLevel { get { return m_DopplerLevel; } set { m_DopplerLevel = value; } }
        public AudioRolloffMode rolloffMode { get; set; }

        /// <summary>
        /// Position follows Time.time, so the time scale and game pauses affect it; Unity's audio
        /// runs on its own clock, apart from Time.timeScale.
        /// </summary>
        private float Position { get { return m_Paused ? m_Elapsed : m_Elapsed + (Time.time - m_StartTime) * Mathf.Abs(m_Pitch); } }

        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Paused || clip == null) return false;
                if (loop) return true;
                return Position < clip.length;
            }
        }

        public void Play()
        {
            m_Playing = clip != null && enabled && gameObject.activeInHierarchy;
            m_Paused = false;
            m_Elapsed = 0f;
            m_StartTime = Time.time;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_Elapsed = 0f;
        }

        public void Pause()
        {
            if (!m_Playing || m_Paused) return;
            m_Elapsed = Position;
            m_Paused = true;
        }

        public void UnPause()
        {
            if (!m_Paused) return;
            m_Paused = false;
            m_StartTime = Time.time;
        }
    }
}
