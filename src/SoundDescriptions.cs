/*
 * Components that carry SoundDesc fields for the train, transport gaits and weapons, so their
 * sound sets can be assigned per object in the inspector.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class TrainSounds : MonoBehaviour
{
    public SoundDesc onBridge;
    public SoundDesc braking;
    public SoundDesc handleBreak;
    public SoundDesc speedup;
    public SoundDesc turn;
    public SoundDesc ambient;
    public SoundDesc blow;
}

public class TransportSounds : MonoBehaviour
{
    public SoundDesc walk;
    public SoundDesc trot;
    public SoundDesc gallop;
}

public class WeaponSounds : MonoBehaviour
{
    public SoundDesc shoot;
    public SoundDesc select;
}
