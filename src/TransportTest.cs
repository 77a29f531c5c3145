/*
 * Checks a rider Transport loaded from a resource model: which way it heads from four corner
 * positions, and its switch to RunAway once its character is detached. SetupTest builds the user
 * train and the horse. Both SetupTest and TearDown call FiniIfNotFull on the MiniGameManager, and
 * SetupTest calls Init afterwards, so each test begins with a newly initialised manager.
 */
using System.Collections.Generic;
using NUnit.Framework;
using UnityEngine;

[TestFixture]
public class TransportTest : BaseTest
{
    private Transport _horse;

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        TestHelper.CreateTrain(100, 5, 3, 3, 1);
        _horse = Transport.Factory.Instance
            .CreateModelFromUri("Database/System/Transport/Model/Rider_revolver");

        GeneralHelper.FiniIfNotFull<MiniGameManager>(MiniGameManager.instance);
        MiniGameManager.Init();
    }

    [TearDown]
    public override void FinalizeTest()
    {
        GeneralHelper.FiniIfNotFull<MiniGameManager>(MiniGameManager.instance);
        base.FinalizeTest();
    }

    [Test]
    public void HorseAllTheWayTest()
    {
        // From each corner of a 200-unit square around the origin, one update turns the horse so
        // that both x and z of Direction point back toward the origin.
        _horse.Position = new Vector3(-100, 0, -100);
        _horse.Update(1);
        Assert.IsTrue(_horse.Direction.x > 0);
        Assert.IsTrue(_horse.Direction.z > 0);

        _horse.Position = new Vector3(-100, 0, 100);
        _horse.Update(1);
        Assert.IsTrue(_horse.Direction.x > 0);
        Assert.IsTrue(_horse.Direction.z < 0);

        _horse.Position = new Vector3(100, 0, 100);
        _horse.Update(1);
        Assert.IsTrue(_horse.Direction.x < 0);
        Assert.IsTrue(_horse.Direction.z < 0);

        _horse.Position = new Vector3(100, 0, -100);
        _horse.Update(1);
        Assert.IsTrue(_horse.Direction.x < 0);
        Assert.IsTrue(_horse.Direction.z > 0);

        // The loaded model carries one character; detaching it and updating moves the state
        // machine to RunAway.
        List<Character> characters = CharacterManager.instance.Entities(_horse.Id);
        Assert.AreEqual(characters.Count, 1);
        _horse.Position = new Vector3(10, 0, 10);
        _horse.DetachCharacter(characters[0]);
        _horse.Update(1);
        Assert.IsTrue(_horse.fsm.GetStateId() == Transport.EState.RunAway);
    }

    private class DummyPosProvider : IWorldPositionProvider
    {
        public DummyPosProvider()
        {
        }

        /// <summary>
        /// Maps a local 2D point onto the flat y = 0 plane, using its y as the world z.
        /// </summary>
        public Vector3 WorldPos(Vector2 localPos)
        {
            return new Vector3(localPos.x, 0.0f, localPos.y);
        }
    }
}
