using System;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

/// <summary>
/// Checks that mini games loaded from unit-test contexts spawn the expected number of characters,
/// and that the manager's IsFreeSpace flag reaches every mini game it holds.
/// </summary>
[TestFixture]
public class MiniGameSpawnTest : BaseTest
{
    /// <summary>
    /// Both paths are passed as URIs to MiniGame.Factory, so they must name existing unit-test
    /// context assets.
    /// </summary>
    private const string AmbushMiniGameUnitTestPath = "Database/System/Levels/UnitTest/AmbushMiniGameUnitTestContext";
    private const string ChaseMiniGameUnitTestPath = "Database/System/Levels/UnitTest/ChaseMiniGameUnitTestContext";

    [SetUp] public override void SetupTest() { base.SetupTest(); }

    [TearDown] public override void FinalizeTest() { base.FinalizeTest(); }
   
    [Test] public void SpawnTest()
    {
        // Ambush is not dynamic and spawns one character, whether or not free space is set first.
        CheckMiniGameSpawn(AmbushMiniGameUnitTestPath, false, false, 1, 0.1f);
        CheckMiniGameSpawn(AmbushMiniGameUnitTestPath, true, false, 1, 0.1f);
        // Chase is dynamic; it spawns one character normally but none once IsFreeSpace is true.
        CheckMiniGameSpawn(ChaseMiniGameUnitTestPath, false, true, 1, 0.1f);
        CheckMiniGameSpawn(ChaseMiniGameUnitTestPath, true, true, 0, 0.1f);
    }

    [Test] public void FreeSpaceChangeTest()
    {
        // Null arrays leave the flag untouched. {true},{true} sets it before adding.
        // {false,true},{false,true} sets it only after all three are added.
        CheckFreeSpace(null, null, CreateMiniGames());
        CheckFreeSpace(new[] { true }, new[] { true }, CreateMiniGames());
        CheckFreeSpace(new[] { false, true }, new[] { false, true }, CreateMiniGames());
    }

    private static MiniGame[] CreateMiniGames() =>
        new[]
        {
            MiniGame.Factory.Instance.CreateModelFromUri(ChaseMiniGameUnitTestPath),
            MiniGame.Factory.Instance.CreateModelFromUri(AmbushMiniGameUnitTestPath),
            MiniGame.Factory.Instance.CreateModelFromUri(ChaseMiniGameUnitTestPath)
        };

    private static void CheckFreeSpace(bool[] isFreeSpace, bool[] beforeAfter, MiniGame[] miniGames)
    {
        // FiniIfNotFull then Init re-creates the manager, so the zero-count and false-flag asserts
        // below hold regardless of earlier checks.
        GeneralHelper.FiniIfNotFull(MiniGameManager.instance);
        MiniGameManager.Init();
        
        Assert.AreEqual((float) MiniGameManager.instance.Entities().Count, 0.0f);
        Assert.IsNotTrue(MiniGameManager.instance.IsFreeSpace);
        
        // A null array, or one whose first entry is false, means no change before the games are
        // added.
        var beforeSpawnAll = (beforeAfter?[0] ?? false);
        var boolValue = isFreeSpace?[0] ?? false;
        if (beforeSpawnAll)
        {
            MiniGameManager.instance.IsFreeSpace = boolValue;
            Assert.AreEqual(MiniGameManager.instance.IsFreeSpace, boolValue);
        }
        
        var count = miniGames.Length;
        for (var index = 0; index < count; index++)
        {
            var miniGame = miniGames[index];
            Assert.IsNotTrue(miniGame.IsFreeSpace);
            MiniGameManager.instance.Add(miniGame);
            // Each game takes the manager's current flag as it is added, so setting the flag first
            // must reach later additions too.
            Assert.AreEqual(miniGame.IsFreeSpace, MiniGameManager.instance.IsFreeSpace);
            if (beforeSpawnAll)
            {
                Assert.AreEqual(miniGame.IsFreeSpace, boolValue);
            }
        }

        CheckFreeFlag(MiniGameManager.instance.IsFreeSpace, miniGames);
        
        // The second entry is read only when the array has more than one element. For {true} this
        // yields false, so no later change is made.
        var beforeAfterValue = (beforeAfter?.Length > 1 ? beforeAfter?[1] : false) ?? false;
        var isFreeSpaceValue = (isFreeSpace?.Length > 1 ? isFreeSpace?[1] : false) ?? false;
        if (beforeAfterValue)
        {
            MiniGameManager.instance.IsFreeSpace = isFreeSpaceValue;
            Assert.AreEqual(MiniGameManager.instance.IsFreeSpace, isFreeSpaceValue);
            // Changing the manager's flag after adding must reach every held game.
            CheckFreeFlag(MiniGameManager.instance.IsFreeSpace, miniGames);
        }
        
        // The chase path is used twice in CreateMiniGames, so this confirms duplicates from the
        // same path are still stored as separate entities.
        Assert.AreEqual((float) MiniGameManager.instance.Entities().Count, (float) count);
    }
    
    private static void CheckFreeFlag(bool isFreeSpace, MiniGame[] miniGames)
    {
        for (int index = 0, count = miniGames.Length; index < count; index++)
        {
            Assert.AreEqual(miniGames[index].IsFreeSpace, isFreeSpace);
        }
    }
    
    private static void CheckMiniGameSpawn(
        string path, bool isFreeSpace, bool isDynamic, int spawnCount = 1, float dt = 0.1f)
    {
        // Both managers are re-created because the spawn result is counted in CharacterManager.
        GeneralHelper.FiniIfNotFull(CharacterManager.instance);
        CharacterManager.Init();
        
        GeneralHelper.FiniIfNotFull(MiniGameManager.instance);
        MiniGameManager.Init();

        Assert.AreEqual((float) CharacterManager.instance.Entities().Count, 0.0f);
        Assert.AreEqual((float) MiniGameManager.instance.Entities().Count, 0.0f);
        Assert.IsNotTrue(MiniGameManager.instance.IsFreeSpace);

        var miniGame = MiniGame.Factory.Instance.CreateModelFromUri(path);
        MiniGameManager.instance.Add(miniGame);
        Assert.AreEqual((float) MiniGameManager.instance.Entities().Count, 1.0f);
        Assert.IsNotTrue(miniGame.IsFreeSpace);

        if (isFreeSpace)
        {
            MiniGameManager.instance.IsFreeSpace = true;
            Assert.IsTrue(MiniGameManager.instance.IsFreeSpace);
            Assert.IsTrue(miniGame.IsFreeSpace);
        }
        
        // IsDynamic comes from the loaded context, not from anything this check sets.
        Assert.AreEqual(miniGame.IsDynamic, isDynamic);

        // A single update tick of length dt is what triggers spawning.
        MiniGameManager.instance.Update(dt, true);
        
        Assert.AreEqual((float) CharacterManager.instance.Entities().Count, (float) spawnCount);
        // Updating must not change the free-space flag of the mini game.
        Assert.AreEqual(miniGame.IsFreeSpace, isFreeSpace);
    }
}
