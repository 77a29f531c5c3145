/*
 * NUnit tests checking what happens to the user train and to characters on it when a carriage is
 * detached or destroyed. Each test starts from the train built in SetupTest and reaches it through
 * Train.userTrain, advances game time with TestHelper.Update, and reads a character's current
 * action from the GOAP planner singleton.
 */
using UnityEngine;
using NUnit.Framework;

/// <summary>
/// Carriage destroying.
/// </summary>
[TestFixture(Description = "CarriageDeathTests")]
public class CarriageDeathTests : BaseTest
{
  /// <summary>
  /// Initialize test classes.
  /// </summary>
  [SetUp]
  override public void SetupTest()
  {
    base.SetupTest();
    // Builds the train each test starts from; the tests rely on it holding five carriages.
    TestHelper.CreateTrain(300f, 5, 3, 3, 1);
  }

  /// <summary>
  /// Test disconnection between carriages.
  /// </summary>
  [Test]
  public void DisconnectTest()
  {
    Assert.IsTrue(Train.userTrain.CarriagesCount == 5);
    Carriage carriage = Train.userTrain.GetCarriage(2);
    // Detaching the carriage at index 2 leaves only the two carriages before it, so the count
    // drops from five to two.
    Train.userTrain.DetachCarriage(carriage);
    Assert.IsTrue(Train.userTrain.CarriagesCount == 2);
  }

  /// <summary>
  /// Test destroing carriage.
  /// </summary>
  [Test]
  public void CriticalDamageTest()
  {
    Assert.IsTrue(Train.userTrain.CarriagesCount == 5);
    Carriage carriage = Train.userTrain.GetCarriage(2);
    // Damage of BaseHp plus one is enough to bring Hp to zero or below, and destruction must
    // shorten the train just as a detach does.
    carriage.AcceptDamage(carriage.BaseHp + 1f, false, new Vector3(), null);
    Assert.IsTrue(carriage.Hp <= 0f);
    Assert.IsTrue(Train.userTrain.CarriagesCount == 2);
  }

  [Test]
  public void OnCharactersMovingInsideTest()
  {
    Carriage carriage = Train.userTrain.GetCarriage(4);

    Character looser = TestHelper.CreateAllyCharacter("looser", 30, 15, 15, 10, false);
    Train.userTrain.SpawnCharacter(looser, 0, 0, 4);
    
    //чтобы правильно присвоился step
    TestHelper.Update(1f, true, 1);

    Assert.IsTrue(Singleton<GOAP.Planner>.instance.UnitHasAction(looser, typeof(GOAP.Idle), true));
    TestHelper.MoveCharacterTo(looser, 2, 1);

    TestHelper.Update(0.01f, true, 1);

    // After one short tick the walking character still belongs to carriage 4, so the carriage is
    // destroyed with a character in transit; the test passes if the following update raises no
    // exception.
    Assert.AreEqual(looser.ParentId, carriage.Id);
    Assert.IsTrue(Singleton<GOAP.Planner>.instance.UnitHasAction(looser, typeof(GOAP.Move), true));

    carriage.AcceptDamage(carriage.BaseHp + 1f, false, new Vector3(), null);

    TestHelper.Update(0.01f, true, 1);
  }

  [Test]
  public void OnCharacterEnterCarriage()
  {
    Character looser = TestHelper.CreateAllyCharacter("looser2", 30, 15, 15, 10, false);
    Train.userTrain.SpawnCharacter(looser, null, -1);
    Assert.IsTrue(TestHelper.MoveCharacterTo(looser, 2, 1, 30, 1));

    Carriage carriage = Train.userTrain.GetCarriage(3);
    Cell cell = carriage.Grid[0, 0];
    // The character stands outside carriage 3 and is sent to its cell [0,0]; the carriage is
    // destroyed before it arrives, so after five seconds it must be idle on a CarriageLinkHead
    // cell without ever having entered.
    Singleton<GOAP.Planner>.instance.MoveToCell(looser, carriage, cell, null);


    TestHelper.Update(0.01f, true, 1);

    Assert.IsTrue(Singleton<GOAP.Planner>.instance.UnitHasAction(looser, typeof(GOAP.Move), true));
    Assert.AreNotEqual(looser.ParentId, carriage.Id);


    carriage.AcceptDamage(carriage.BaseHp + 1f, false, new Vector3(), null);


    TestHelper.Update(5f, true);

    Assert.AreNotEqual(looser.ParentId, carriage.Id);
    Assert.IsTrue(Singleton<GOAP.Planner>.instance.UnitHasAction(looser, typeof(GOAP.Idle), true));
    Assert.IsTrue(Singleton<CarriageManager>.instance.FindCurrentCell(looser).cellType == ECellType.CarriageLinkHead);

  }

}
