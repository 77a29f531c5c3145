/*
 * Serializable settings for a frame-by-frame texture animation: a texture and duration per frame,
 * plus a sequence's timing, delay range, repeat limit and frames. The texture animator reads the
 * textures, durations, delays, sequenceMax and frame list.
 */
using UnityEngine;

[System.Serializable]
public class SimpleAnimationFrameDescriptor
{
    public Texture2D texture;
    public float duration;

    public bool overwriteDuration;
}

[System.Serializable]
public class SimpleAnimationSequenceDescriptor
{
    public float framesPerSecond;
    public float delay;
    public float delayTo;

    public int sequenceMax;

    public SimpleAnimationFrameDescriptor[] animationFrames;
}
