/*
 * NUnit tests for SoundManager's AudioSource pool: each test gets a fresh manager and tears it
 * down with FiniForTests. They check that a released source is handed out again, and that FadeOut
 * lowers volume over Update steps and returns the source to the pool once it reaches zero.
 */
using NUnit.Framework;
using UnityEngine;

[TestFixture]
public class SoundPoolTest
{
    private SoundManager soundManager;

    [SetUp]
    public void SetupTest()
    {
        soundManager = new SoundManager();
    }

    [TearDown]
    public void FinalizeTest()
    {
        soundManager.FiniForTests();
        soundManager = null;
    }

    [Test]
    public void GetterTest()
    {
        AudioSource audio1 = soundManager.GetAudioSource();
        Assert.IsNotNull(audio1);
        soundManager.Release(audio1);

        AudioSource audio2 = soundManager.GetAudioSource();
        Assert.IsNotNull(audio2);

        // The same source comes back because Release pushes it onto the stack and GetAudioSource
        // pops the last one pushed.
        Assert.AreEqual(audio1, audio2);

        soundManager.Release(audio2);
    }

    [Test]
    public void FadoutTest()
    {
        AudioSource audio = soundManager.GetAudioSource();
        Assert.IsNotNull(audio);
        audio.volume = 1f;

        soundManager.FadeOut(audio, 0.5f);
        soundManager.Update(2f);

        Assert.AreEqual(audio.volume, 0f);

        // Asserts the faded source is the next one handed out from the pool.
        Assert.AreEqual(audio, soundManager.GetAudioSource());

        audio.volume = 1f;

        soundManager.FadeOut(audio, 0.5f);
        soundManager.Update(4f);

        Assert.AreEqual(audio.volume, 0f);

        audio = soundManager.GetAudioSource();
        audio.volume = 1f;

        soundManager.FadeOut(audio, 0.5f);
        soundManager.Update(0.2f);


        // Volume 1 over 0.5 s fades at 2 per second, so a 0.2 s step leaves 0.6; still fading, the
        // source is not in the pool, so a different one is handed out.
        Assert.AreEqual(audio.volume, 0.6f, 0.0001f);
        Assert.AreNotEqual(audio, soundManager.GetAudioSource());
    }

}
