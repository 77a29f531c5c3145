/*
 * Checks that Unity3dTime reads the live engine clocks, and that DummyTime starts at zero and
 * keeps each property separately settable.
 */
using NUnit.Framework;

[TestFixture]
[Ignore("All logic is testing Unity3D")]
public class TimeTest : BaseTest {
	[Test]
	public void Unity3dTimeTest() {
		Unity3dTime time = new Unity3dTime();
		Assert.IsTrue(UnityEngine.Mathf.Approximately(time.Time, 0.0f));
		Assert.IsTrue(time.RealtimeSinceStartup > 0.0f);
	}

	[Test]
	public void DummyTimeTest() {
		DummyTime time = new DummyTime();
		Assert.IsTrue(UnityEngine.Mathf.Approximately(time.Time, 0.0f));

		float newTime = 11f;
		time.Time = newTime;
		Assert.IsTrue(UnityEngine.Mathf.Approximately(time.Time, newTime));
		// Setting Time must leave RealtimeSinceStartup unchanged, because the two are independent
		// auto-properties.
		Assert.AreNotEqual(time.RealtimeSinceStartup, time.Time);
		Assert.IsTrue(UnityEngine.Mathf.Approximately(time.RealtimeSinceStartup, 0.0f));

		newTime = 20f;
		time.RealtimeSinceStartup = newTime;
		Assert.IsTrue(UnityEngine.Mathf.Approximately(time.RealtimeSinceStartup, newTime));
	}
}
