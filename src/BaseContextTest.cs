/*
 * Checks that BaseContext returns null for view URIs and view prefabs when nothing is set or the
 * index is past the end, returns the stored element otherwise, and reports counts equal to the
 * assigned array lengths.
 */
using NUnit.Framework;
using UnityEngine;

[TestFixture]
class BaseContextTest : BaseTest
{
	[Test]
	public void ViewURITest()
	{
		BaseContext context = new BaseContext();
		Assert.IsTrue(context.GetViewURI(0) == null);
		Assert.IsTrue(context.GetViewURI(2) == null);
		        Assert.AreEqual(context.GetViewURIsCount(), 0);

		context.viewUri = new[] { "zzz", "bbb" };

		Assert.IsTrue(context.GetViewURI(0) == "zzz");
		// Index 2 is one past the end of the two-entry array, so it must still give null instead
		// of throwing.
		Assert.IsTrue(context.GetViewURI(2) == null);
		Assert.IsTrue(context.GetViewURI(1) == "bbb");
		Assert.AreEqual(context.GetViewURIsCount(), context.viewUri.Length);
	}

	[Test]
	public void ViewPrefabTest()
	{
		BaseContext context = new BaseContext();
		Assert.IsTrue(context.GetViewPrefab(0) == null);
		Assert.IsTrue(context.GetViewPrefab(2) == null);
		Assert.AreEqual(context.GetViewPrefabsCount(), 0);

		GameObject prefab0 = GameObject.CreatePrimitive(PrimitiveType.Cube);
		GameObject prefab1 = GameObject.CreatePrimitive(PrimitiveType.Cube);

		context.viewPrefab = new[] { prefab0, prefab1 };

		Assert.IsTrue(context.GetViewPrefab(0) == prefab0);
		Assert.IsTrue(context.GetViewPrefab(2) == null);
		Assert.IsTrue(context.GetViewPrefab(1) == prefab1);
		Assert.AreEqual(context.GetViewPrefabsCount(), context.viewPrefab.Length);

		// The cubes are live scene objects made for this test, so they are destroyed straight away
		// rather than left for later tests.
		Object.DestroyImmediate(prefab0);
		Object.DestroyImmediate(prefab1);
	}
}
