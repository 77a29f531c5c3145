/*
 * Checks that a tactical point with a shelter extension context is built correctly, whether its
 * context is assembled in code or loaded by URI, with or without a preset extension holder. Each
 * case runs TacticalPointBasicTest's general check and then CheckShelterPointCreation, which
 * TacticalPointMiniGameTest also calls for shelter points spawned by mini games.
 */
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

[TestFixture]
public class TacticalPointShelterTest : BaseTest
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
        ShelterExtensionContext shelterExtensionContext = new ShelterExtensionContext();
        // The context is marked non-destructible, yet CheckShelterPointCreation expects
        // Destructible to be true, so the created shelter point must end up destructible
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
            ExtensionContext = shelterExtensionContext
        };
        TacticalPoint spawnedPoint = BaseFactory<TacticalPoint, TacticalPointView, TacticalPointController, TacticalPointContext, TacticalPointContextHolder, TacticalPoint.Factory>.Instance.CreateModel(context);
        TacticalPointBasicTest.CheckCorrectCreation(spawnedPoint, context);
        CheckShelterPointCreation(spawnedPoint, context);
    }

    /// <summary>
    /// Expects a shelter logic extension that is operable, a destructible point of kind Shelter,
    /// and a ShelterExtensionView that LoadView returns uninitialized.
    /// </summary>
    public static void CheckShelterPointCreation(TacticalPoint tacticalPoint, TacticalPointContext context)
    {
        Assert.IsNotNull(tacticalPoint.LogicExtension);
        Assert.IsTrue(tacticalPoint.LogicExtension is ShelterExtensionLogic);
        Assert.IsTrue(tacticalPoint.LogicExtension.IsOperable);
        Assert.IsTrue(tacticalPoint.Destructible);
        Assert.AreEqual(tacticalPoint.Kind, ETacticalPointKind.Shelter);
        // The view is loaded from the context, separately from the point's creation, so IsInited
        // must still be false here.
        TacticalPointBaseViewExtension extensionView = context.ExtensionContext.LoadView();
        Assert.IsNotNull(extensionView);
        Assert.IsTrue(extensionView is ShelterExtensionView);
        Assert.IsNotTrue(extensionView.IsInited);
    }

    [Test]
    public void CreationFromPrefabTest()
    {
        var context = BaseFactory<TacticalPoint, TacticalPointView, TacticalPointController, TacticalPointContext, TacticalPointContextHolder, TacticalPoint.Factory>.Instance.GetContextFromUri(TacticalPointMiniGameTest.ShelterTacticalPointContextUri);
        var spawnedPoint = BaseFactory<TacticalPoint, TacticalPointView, TacticalPointController, TacticalPointContext, TacticalPointContextHolder, TacticalPoint.Factory>.Instance.CreateModel(context);
        TacticalPointBasicTest.CheckCorrectCreation(spawnedPoint, context);
        CheckShelterPointCreation(spawnedPoint, context);
    }

    [Test]
    public void CreationFromPrefabUseUriTest()
    {
        var context = BaseFactory<TacticalPoint, TacticalPointView, TacticalPointController, TacticalPointContext, TacticalPointContextHolder, TacticalPoint.Factory>.Instance.GetContextFromUri(TacticalPointMiniGameTest.ShelterTacticalPointContextUri);
        // The loaded context must name its extension holder by URI, otherwise the next steps would
        // not test loading it that way.
        Assert.IsTrue(!string.IsNullOrEmpty(context.extensionHolderUri));
        var extentionHolder = context.extensionHolder;
        // With the holder cleared, CreateModel has only extensionHolderUri left to resolve the
        // extension from.
        context.extensionHolder = null;
        var spawnedPoint = BaseFactory<TacticalPoint, TacticalPointView, TacticalPointController, TacticalPointContext, TacticalPointContextHolder, TacticalPoint.Factory>.Instance.CreateModel(context);
        // Restored before the checks so they, and CheckShelterPointCreation's LoadView call, see
        // the context as it was loaded.
        context.extensionHolder = extentionHolder;
        TacticalPointBasicTest.CheckCorrectCreation(spawnedPoint, context);
        CheckShelterPointCreation(spawnedPoint, context);
    }
}
