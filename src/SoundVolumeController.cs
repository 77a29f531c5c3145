/*
 * Scales every child AudioSource found in Awake by the global sound volume, keeping each source's
 * authored volume as its maximum. Awake records those volumes and applies the scale once; Update
 * reapplies it each frame so setting changes take effect.
 */
using UnityEngine;

public class SoundVolumeController : MonoBehaviour
{
    private AudioSource[] _sources;
    private float[] _defaultVolumes;

	void Awake()
	{
        // Without the includeInactive argument, sources on inactive children are skipped, and
        // sources added later are not tracked.
        _sources = GetComponentsInChildren<AudioSource>();
        int count = _sources == null ? 0 : _sources.Length;
        if(count > 0)
        {
            _defaultVolumes = new float[count];

            for(int index = 0; index < count; index ++)
            {
                _defaultVolumes[index] = _sources[index].volume;
            }
        }

        CheckAndUpdateSourcesVolume(_sources, _defaultVolumes);
	}

    private void Update()
    {
        CheckAndUpdateSourcesVolume(_sources, _defaultVolumes);
    }

    private static void CheckAndUpdateSourcesVolume(AudioSource[] sources, float[] defaultVoulmes)
    {
        // With no sources the defaults array stays null, but it is never indexed because count is
        // 0.
        int count = sources == null ? 0 : sources.Length;

        float soundVolume = SoundManager.SoundOn ? SoundManager.SoundVolume : 0f;

        for (int index = 0; index < count; index++)
        {
            AudioSource source = sources[index];
            // For example, a global volume of 0.5 and an authored volume of 0.6 give 0.3; with
            // sound off the result is 0.
            float volume = soundVolume * defaultVoulmes[index];
            // Writes only on a real change.
            if (!Mathf.Approximately(source.volume, volume))
            {
                source.volume = volume;
            }
        }
    }
}
