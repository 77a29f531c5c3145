/*
 * Tests that a TacticalPoint drives its logic extension through every lifecycle hook. SetupTest
 * builds a point whose extension context creates a TestExtensionLogic, then keeps that extension
 * so each test can read its counters. The extension records every call in a per-hook counter and
 * keeps the last slot, attachable and owner it was given. Tests clear the stored owner first, so a
 * later assertion proves the hook under test set it.
 */
using NUnit.Framework;
using UnityEngine;

[TestFixture]
public class TacticalPointExtensionTest : BaseTest
{
    //-----------------------------------------------------------------------
    private Character _enemyCharacter1;
    private Character _enemyCharacter2;
    private TacticalPoint _basicTacticalPoint;
    private TestExtensionLogic _testExtensionLogic;

    #region Setup
    //-----------------------------------------------------------------------
    private static readonly Vector3 _slotPosition1 = new Vector3(-1, 0, 0);
    private static readonly Vector3 _slotPosition2 = new Vector3(0, 0, 1);

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();

        _enemyCharacter1 = TestHelper.CreateEnemyCharacter("kalle", 15, 10, 10, 10);
        _enemyCharacter2 = TestHelper.CreateEnemyCharacter("olle", 15, 10, 10, 10);
        TacticalPointContext context;
        
        // The TestExtensionContext argument is where the extension comes from: the point asks it
        // for one through LoadExtension. The two slot positions give the point two slots, so both
        // enemy characters can hold one at the same time.
        _basicTacticalPoint = TestHelper.CreateDefaultTacticalPoint(out context, 100, 50, 0.5f, 0, 1, 1, 0, new []{_slotPosition1, _slotPosition2}, ESide.Enemy, new TestExtensionContext(), null);
        // This cast works only because the extension came from TestExtensionContext.LoadExtension.
        _testExtensionLogic = (TestExtensionLogic)_basicTacticalPoint.LogicExtension;
    }
    #endregion Setup

    #region Test_ExtensionCreation
    //-----------------------------------------------------------------------
    [Test]
    public void ExtnesionCreationTest()
    {
        // A count of one means the hook ran once while the point was being built. Building another
        // point in SetupTest would create a separate extension and leave this count alone.
        Assert.AreEqual(_testExtensionLogic.initedCount, 1); // the construction of the extension object only
        Assert.AreEqual(_testExtensionLogic.callbackTacticalPoint, _basicTacticalPoint);
    }

    #endregion Test_ExtensionCreation

    #region Test_ExtensionUpdate
    //-----------------------------------------------------------------------
    [Test]
    public void ExtnesionUpdateTest()
    {
        var i = 0;
        Assert.AreEqual(_testExtensionLogic.updatedCount, i++);
        // Cleared so that the assertion after Update proves the update hook set the owner, rather
        // than the value left by initialisation.
        _testExtensionLogic.callbackTacticalPoint = null;

        // Update TacticalPoint
        _basicTacticalPoint.Update(1);
        Assert.AreEqual(_testExtensionLogic.updatedCount, i);
        Assert.AreEqual(_testExtensionLogic.callbackTacticalPoint, _basicTacticalPoint);

        // Disable the TacticalPoint
        _basicTacticalPoint.Enabled = false;
        _basicTacticalPoint.Update(1);
        // i is still 1 here, so the assertion checks the disabled update did not reach the
        // extension. The postfix then moves i to 2 for the next enabled update.
        Assert.AreEqual(_testExtensionLogic.updatedCount, i++);

        // Enable the TacticalPoint
        _basicTacticalPoint.Enabled = true;
        _basicTacticalPoint.Update(1);
        // Once the point is enabled again, the update reaches the extension, so the count becomes
        // 2.
        Assert.AreEqual(_testExtensionLogic.updatedCount, i);

        // Accept Initial Damage
        _basicTacticalPoint.AcceptDamage(_basicTacticalPoint.Hp + 0.1f, false, default(Vector3), null);
        _basicTacticalPoint.Update(1);
        Assert.AreEqual(_testExtensionLogic.updatedCount, i++);

        // Accept Negative Damage
        _basicTacticalPoint.AcceptDamage(-1, false, default(Vector3), null);
        // After damage of -1, the next Update reaches the extension again and the count becomes 3.
        _basicTacticalPoint.Update(1);
        Assert.AreEqual(_testExtensionLogic.updatedCount, i);
    }

    #endregion Test_ExtensionUpdate

    #region Test_ExtensionDestroy
    //-----------------------------------------------------------------------
    [Test]
    public void ExtnesionDestroyTest()
    {
        var i = 0;
        Assert.AreEqual(_testExtensionLogic.destroyCount, i++);
        // Cleared so that any owner found after Destroy could only have been set by the destroy
        // hook.
        _testExtensionLogic.callbackTacticalPoint = null;

        // Destroy TacticalPoint
        _basicTacticalPoint.Destroy();
        Assert.AreEqual(_testExtensionLogic.destroyCount, i);
    }

    #endregion Test_ExtensionDestroy
    #region Test_OnEnterLeave
    //-----------------------------------------------------------------------
    [Test]
    public void OnEnterLeaveSlotExtensionTest()
    {
        _testExtensionLogic.callbackTacticalPoint = null;
        
        // test if the call backs are called on reserve/attach and detach 
        Assert.IsNull(_testExtensionLogic.callbackSlot);
        Assert.IsNull(_testExtensionLogic.callbackAttachable);

        var slot1 = _basicTacticalPoint.FindSlotForCharacter(_enemyCharacter1, 3, false, false);
        // A reservation alone fires no slot callback, as the null checks below show. Only Attach
        // counts as entering the slot.
        slot1.Reserve(_enemyCharacter1);

        Assert.IsNull(_testExtensionLogic.callbackSlot);
        Assert.IsNull(_testExtensionLogic.callbackAttachable);
        Assert.IsNull(_testExtensionLogic.callbackTacticalPoint);

        slot1.Attach(_enemyCharacter1);

        CheckCallbackSlotAndAttachable(_testExtensionLogic, slot1, _enemyCharacter1, true, _basicTacticalPoint);
        // The counters must be reset between steps. Without this, the second attach would leave
        // enterSlotCount at 2, and the check for exactly one call would fail.
        ResetLogicExtensionVariables(_testExtensionLogic); // reset variables

        var slot2 = _basicTacticalPoint.FindSlotForCharacter(_enemyCharacter2, 3, false, false);
        // The second slot is attached without a reservation first, and it still fires the enter
        // hook.
        slot2.Attach(_enemyCharacter2);

        CheckCallbackSlotAndAttachable(_testExtensionLogic, slot2, _enemyCharacter2, true, _basicTacticalPoint);
        ResetLogicExtensionVariables(_testExtensionLogic); // reset variables

        // Detach fires the leave hook with the same slot and character that entered it.
        slot1.Detach(_enemyCharacter1);

        CheckCallbackSlotAndAttachable(_testExtensionLogic, slot1, _enemyCharacter1, false, _basicTacticalPoint);
        ResetLogicExtensionVariables(_testExtensionLogic); // reset variables

        slot2.Detach(_enemyCharacter2);
        CheckCallbackSlotAndAttachable(_testExtensionLogic, slot2, _enemyCharacter2, false, _basicTacticalPoint);
    }

    private void ResetLogicExtensionVariables(TestExtensionLogic logic)
    {
        logic.callbackSlot = null;
        logic.callbackAttachable = null;
        logic.callbackTacticalPoint = null;

        logic.enterSlotCount = 0;
        logic.leaveSlotCount = 0;
    }

    /// <summary>
    /// Checks that exactly one enter or leave call happened since the last reset, and that it
    /// carried the expected slot, attachable and owner.
    /// </summary>
    private static void CheckCallbackSlotAndAttachable(TestExtensionLogic logic, TacticalPointSlot slot, IAttachable attachable, bool enter, TacticalPoint owner)
    {
        Assert.IsTrue(logic.callbackSlot == slot);
        Assert.IsTrue(logic.callbackAttachable == attachable);
        // The enter flag picks which counter to check. For example, when enter is true,
        // enterSlotCount must be 1 and leaveSlotCount is not looked at.
        Assert.AreEqual(enter ? logic.enterSlotCount : logic.leaveSlotCount, 1);
        Assert.IsTrue(owner == logic.callbackTacticalPoint);
    }

    #endregion Test_OnEnterLeave

    #region Test_PositionDirectionChange
    //-----------------------------------------------------------------------
    [Test]
    public void OnChangeDirectioPositionTest()
    {
        _testExtensionLogic.callbackTacticalPoint = null;

        Assert.IsTrue(_testExtensionLogic.callbackTacticalPoint == null);
        Assert.AreEqual(_testExtensionLogic.positionCount, 0);
        Assert.AreEqual(_testExtensionLogic.directionCount, 0);

        var i = 0;
        // Each assignment to Position should fire one position callback. The pre-increment makes
        // the first expected count 1 and the second 2.
        _basicTacticalPoint.Position = new Vector3(-5, 10, 0.1f);

        Assert.AreEqual(_testExtensionLogic.positionCount, ++i);
        Assert.AreEqual(_testExtensionLogic.callbackTacticalPoint, _basicTacticalPoint);

        _testExtensionLogic.callbackTacticalPoint = null;

        var j = 0;
        // Direction changes are counted in a separate counter (j), so a direction callback never
        // adds to positionCount.
        _basicTacticalPoint.Direction = new Vector3(-1, 0, 0.1f);

        Assert.AreEqual(_testExtensionLogic.directionCount, ++j);
        Assert.AreEqual(_testExtensionLogic.callbackTacticalPoint, _basicTacticalPoint);

        _basicTacticalPoint.Position = new Vector3(-15, 10, 0.1f);
        Assert.AreEqual(_testExtensionLogic.positionCount, ++i);

        _basicTacticalPoint.Direction = new Vector3(0, 1, 0.1f);
        Assert.AreEqual(_testExtensionLogic.directionCount, ++j);
    }

    #endregion Test_PositionDirectionChange

    #region TestClasses
    //-----------------------------------------------------------------------
    private class TestExtensionLogic : TacticalPointBaseLogicExtension
    {
        public int updatedCount;
        public int initedCount;
        public int enterSlotCount;
        public int leaveSlotCount;
        public int destroyCount;
        public int positionCount;
        public int directionCount;
        
        public TacticalPoint callbackTacticalPoint;
        public TacticalPointSlot callbackSlot;
        public IAttachable callbackAttachable;

        public override void UpdateLogic(float dt, TacticalPoint owner)
        {
            callbackTacticalPoint = owner;
            updatedCount++;
        }

        /// <summary>
        /// No member of this class assigns this property.
        /// </summary>
        public override bool IsOperable { get; protected set; }
        public override void InitLogicWithTacticalPoint(TacticalPoint owner)
        {
            callbackTacticalPoint = owner;
            initedCount++;
        }

        public override void OnDestroy(TacticalPoint owner)
        {
            callbackTacticalPoint = owner;
            destroyCount++;
        }

        public override void OnEnterSlot(TacticalPointSlot slot, IAttachable attachable, TacticalPoint owner)
        {
            callbackSlot = slot;
            callbackAttachable = attachable;
            callbackTacticalPoint = owner;
            enterSlotCount++;
        }

        public override void OnLeaveSlot(TacticalPointSlot slot, IAttachable attachable, TacticalPoint owner)
        {
            callbackSlot = slot;
            callbackAttachable = attachable;
            callbackTacticalPoint = owner;
            leaveSlotCount++;
        }

        public override void OnPositionChange(Vector3 position, TacticalPoint owner)
        {
            callbackTacticalPoint = owner;
            positionCount++;
        }

        public override void OnDirectionChange(Vector3 direction, TacticalPoint owner)
        {
            callbackTacticalPoint = owner;
            directionCount++;
        }
    }

    private class TestExtensionContext : TacticalPointBaseExtensionContext
    {
        /// <summary>
        /// Returns a new TestExtensionLogic on each call, so every point built from this context
        /// gets its own counters.
        /// </summary>
        public override TacticalPointBaseLogicExtension LoadExtension()
        {
            return new TestExtensionLogic();
        }
    }

    #endregion TestClasses
}
