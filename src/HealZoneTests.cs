/*
 * Tests the heal zone of a hospital carriage added to a freshly created user train. `SetupTest`
 * builds the train, the heal-zone context used for expected values and the carriage. Tests place a
 * wounded character in the zone's empty slot and advance time with `TestHelper.Update`, checking
 * the treatment state, the healing amount and the effect of a fire on the slot cell.
 */
using UnityEngine;
using NUnit.Framework;

[TestFixture]
class HealZoneTests : BaseTest
{
    Carriage _hospitalCarriage;
    HealZoneContext _healZoneContext;

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();

        TestHelper.CreateTrain(100, 5, 3, 3, 1);

        _healZoneContext = TestHelper.CreateHealZoneContext();

        _hospitalCarriage = TestHelper.CreateHospitalCarriage();
        // The carriage must be part of the user train before the zone can be used to spawn
        // characters.
        Train.userTrain.AddCarriage(_hospitalCarriage);
    }

    [TearDown]
    public override void FinalizeTest()
    {
        base.FinalizeTest();
    }

    [Test]
    public void HealZoneCreationTest()
    {
        // The zone's `ParentId` must be the id of its carriage.
        Assert.AreEqual(_hospitalCarriage.HealZone.ParentId, _hospitalCarriage.Id);
    }

    [Test]
    public void CharacterInHealZoneTest()
    {
        Character character = TestHelper.CreateAllyCharacter("patient", 30, 15, 15, 10);

        Cell cell = _hospitalCarriage.HealZone.EmptySlotCell;

        Train.userTrain.SpawnCharacter(character, cell, _hospitalCarriage);

        Assert.AreEqual(character.PrimaryState, BaseState.Factory.Stand);
        Assert.AreEqual(cell.CharacterId, character.Id);

        // Takes 77% of base HP so the character is well below full and needs treatment.
        character.AcceptDamage(character.BaseHp * 0.77f);

        // One short update is enough to switch the character into the `UnderTreatment` state.
        TestHelper.Update(0.1f);

        Assert.AreEqual(character.PrimaryState, BaseState.Factory.UnderTreatment);

        // After one healing cooldown the character should gain exactly `healingSpeed` HP, capped
        // at base HP.
        float calculatedHpValue = Mathf.Min(character.Hp + _healZoneContext.healingSpeed, character.BaseHp);

        TestHelper.Update(_healZoneContext.healingCooldown, true, 0.5f);

        Assert.AreEqual(calculatedHpValue, character.Hp);
    }

    [Test]
    public void FireInHealZoneTest()
    {
        Character character = TestHelper.CreateAllyCharacter("patient", 30, 15, 15, 10);

        Cell cell = _hospitalCarriage.HealZone.EmptySlotCell;

        Train.userTrain.SpawnCharacter(character, cell, _hospitalCarriage);

        character.AcceptDamage(character.BaseHp * 0.77f);

        Assert.IsNull(_hospitalCarriage.HealZone.FiredCell);

        TestHelper.Update(1);

        Assert.AreEqual(character.PrimaryState, BaseState.Factory.UnderTreatment);

        float pervHp = character.Hp;

        // Large HP keeps the fire alive through the next update. Occupying the cell ties the fire
        // to the patient's slot.
        Fire fire = _hospitalCarriage.SpawnFire(cell.Position, FireType.Small);
        fire.Position = cell.Position;
        fire.Hp = 10000f;
        cell.Occupy(fire);

        Assert.IsTrue(FireManager.instance.Entities(_hospitalCarriage.Id).Count > 0);

        TestHelper.Update(0.1f);

        // With fire on the slot, HP must not rise, and the zone must report the burning cell.
        Assert.IsTrue(character.Hp <= pervHp);

        Assert.IsNotNull(_hospitalCarriage.HealZone.FiredCell);
    }
}
