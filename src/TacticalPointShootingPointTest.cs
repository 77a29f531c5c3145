/*
 * Checks that a tactical point with a shooting point extension context is built correctly, whether
 * its context is assembled in code or loaded by URI, with or without a preset extension holder.
 * Each case runs TacticalPointBasicTest's general check and then CheckShootingPointCreation.
 */
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

[TestFixture]
public class TacticalPointShootingPointTest : BaseTest
{
    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
    }

    [Test]
    public void CreationByFactoryTest()
    {
        Vector3 position = new Vector3(-1, 0, 1);
        float angle = 10;
        ShootingPointExtensionContext shootingPointExtensionContext = new ShootingPointExtensionContext();
        // The context is marked non-destructible, yet CheckShootingPointCreation expects
        // Destructible to be true, so the created shooting point must end up destructible
        // regardless of this flag.
        var context = new TacticalPointContext()
        {
            side = ESide.Enemy,
            hp = 100,
            enabled = true,
            destructible = false,
            fixable = false,
            slots = new SlotContext[1] { new SlotContext(){ characterPrefab = null, attachmentNodeTransform = null,
                attackSector = 210, position = position, angle = angle } },
            ExtensionContext = shootingPointExtensionContext
        };
        TacticalPoint spawnedPoint = BaseFactory<TacticalPoint, TacticalPointView, TacticalPointController, TacticalPointContext, TacticalPointContextHolder, TacticalPoint.Factory>.Instance.CreateModel(context);
        TacticalPointBasicTest.CheckCorrectCreation(spawnedPoint, context);
        CheckShootingPointCreation(spawnedPoint, context);
    }

    /// <summary>
    /// Expects a shooting point logic extension that is operable, a destructible point of kind
    /// ShootingPoint, and a ShootingPointExtensionView that LoadView returns uninitialized.
    /// </summary>
    public static void CheckShootingPointCreation(TacticalPoint tacticalPoint, TacticalPointContext context)
    {
        Assert.IsNotNull(tacticalPoint.LogicExtension);
        Assert.IsTrue(tacticalPoint.LogicExtension is ShootingPointExtensionLogic);
        Assert.IsTrue(tacticalPoint.LogicExtension.IsOperable);
        Assert.IsTrue(tacticalPoint.Destructible);
        Assert.AreEqual(tacticalPoint.Kind, ETacticalPointKind.ShootingPoint);
        // The view is loaded from the context, separately from the point's creation, so IsInited
        // must still be false here.
        TacticalPointBaseViewExtension extensionView = context.ExtensionContext.LoadView();
        Assert.IsNotNull(extensionView);
        Assert.IsTrue(extensionView is ShootingPointExtensionView);
        Assert.IsNotTrue(extensionView.IsInited);
    }

    [Test]
    public void CreationFromPrefabTest()
    {
        var context = BaseFactory<TacticalPoint, TacticalPointView, TacticalPointController, TacticalPointContext, TacticalPointContextHolder, TacticalPoint.Factory>.Instance.GetContextFromUri("Database/System/TacticalPoints/Model/UnitTestContexts/ShootingPointContextUnitTest");
        var spawnedPoint = BaseFactory<TacticalPoint, TacticalPointView, TacticalPointController, TacticalPointContext, TacticalPointContextHolder, TacticalPoint.Factory>.Instance.CreateModel(context);
        TacticalPointBasicTest.CheckCorrectCreation(spawnedPoint, context);
        CheckShootingPointCreation(spawnedPoint, context);
    }

    [Test]
    public void CreationFromPrefabUseUriTest()
    {
        var context = BaseFactory<TacticalPoint, TacticalPointView, TacticalPointController, TacticalPointContext, TacticalPointContextHolder, TacticalPoint.Factory>.Instance.GetContextFromUri("Database/System/TacticalPoints/Model/UnitTestContexts/ShootingPointContextUnitTest");
        // The loaded context must name its extension holder by URI, otherwise clearing the holder
        // below would not test loading it by URI.
        Assert.IsTrue(!string.IsNullOrEmpty(context.extensionHolderUri));
        var extentionHolder = context.extensionHolder;
        // With the holder cleared, CreateModel has only extensionHolderUri left to resolve the
        // extension from.
        context.extensionHolder = null;
        var spawnedPoint = BaseFactory<TacticalPoint, TacticalPointView, TacticalPointController, TacticalPointContext, TacticalPointContextHolder, TacticalPoint.Factory>.Instance.CreateModel(context);
        // Restored before the checks so they, and the LoadView call in CheckShootingPointCreation,
        // see the context as it was loaded.
        context.extensionHolder = extentionHolder;
        TacticalPointBasicTest.CheckCorrectCreation(spawnedPoint, context);
        CheckShootingPointCreation(spawnedPoint, context);
    }
}
