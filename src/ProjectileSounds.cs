/*
 * Holds impact SoundDescs per surface kind plus a default one; the class only stores inspector-set
 * data.
 */
using UnityEngine;

public class ProjectileSounds : MonoBehaviour
{
	public SoundDesc defaultImpact;
	public SoundDesc humanImpact;
	public SoundDesc metalImpact;
	public SoundDesc woodImpact;
	public SoundDesc sandImpact;
	public SoundDesc dirtImpact;
	public SoundDesc waterImpact;
	public SoundDesc bigWaterImpact;
}
