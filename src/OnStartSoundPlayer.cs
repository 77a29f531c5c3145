/*
 * Starts the object's AudioSource once when the component starts, if one is attached.
 */
using UnityEngine;

public class OnStartSoundPlayer : MonoBehaviour
{
	void Start()
	{
        AudioSource _source = gameObject.GetComponent<AudioSource>();
        if(_source != null)
        {
            _source.Play();
        }
	}

}
