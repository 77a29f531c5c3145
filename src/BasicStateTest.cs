/*
 * Unit tests for the state objects. They check that every state exposed by BaseState.Factory
 * compares equal on repeated reads and reports the expected EState. They check that visitors
 * dispatched through Accept reach both simple and composite states, and that StateHolder raises
 * its change events. The visitor tests depend on each state's Accept choosing the matching Visit
 * overload, and on composite states making several Visit calls in one Accept. The StateHolder
 * tests cover the default None state and show that notifications fire only when the stored state
 * actually changes.
 */
using NUnit.Framework;

[TestFixture]
public class BasicStateTest : BaseTest
{
    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
    }

    [Test]
    public void StateCreationTest()
    {
        // Each pair of asserts checks two things: two reads of the same factory member compare
        // equal, and its StateID is the EState member listed beside it.
        Assert.AreEqual(BaseState.Factory.None, BaseState.Factory.None);
        Assert.AreEqual(BaseState.Factory.None.StateID, EState.None);

        Assert.AreEqual(BaseState.Factory.Idle, BaseState.Factory.Idle);
        Assert.AreEqual(BaseState.Factory.Idle.StateID, EState.Idle);

        Assert.AreEqual(BaseState.Factory.Walk, BaseState.Factory.Walk);
        Assert.AreEqual(BaseState.Factory.Walk.StateID, EState.Walk);

        Assert.AreEqual(BaseState.Factory.Run, BaseState.Factory.Run);
        Assert.AreEqual(BaseState.Factory.Run.StateID, EState.Run);

        Assert.AreEqual(BaseState.Factory.Turn, BaseState.Factory.Turn);
        Assert.AreEqual(BaseState.Factory.Turn.StateID, EState.Turn);

        Assert.AreEqual(BaseState.Factory.PistolShot, BaseState.Factory.PistolShot);
        Assert.AreEqual(BaseState.Factory.PistolShot.StateID, EState.PistolShot);

        Assert.AreEqual(BaseState.Factory.RifleShot, BaseState.Factory.RifleShot);
        Assert.AreEqual(BaseState.Factory.RifleShot.StateID, EState.RifleShot);

        Assert.AreEqual(BaseState.Factory.FistsAttack, BaseState.Factory.FistsAttack);
        Assert.AreEqual(BaseState.Factory.FistsAttack.StateID, EState.FistsAttack);

        Assert.AreEqual(BaseState.Factory.AxeAttack, BaseState.Factory.AxeAttack);
        Assert.AreEqual(BaseState.Factory.AxeAttack.StateID, EState.AxeAttack);

        Assert.AreEqual(BaseState.Factory.KnifeAttack, BaseState.Factory.KnifeAttack);
        Assert.AreEqual(BaseState.Factory.KnifeAttack.StateID, EState.KnifeAttack);

        Assert.AreEqual(BaseState.Factory.CudgelAttack, BaseState.Factory.CudgelAttack);
        Assert.AreEqual(BaseState.Factory.CudgelAttack.StateID, EState.CudgelAttack);

        Assert.AreEqual(BaseState.Factory.PrepareMelee, BaseState.Factory.PrepareMelee);
        Assert.AreEqual(BaseState.Factory.PrepareMelee.StateID, EState.PrepareMelee);

        Assert.AreEqual(BaseState.Factory.PrepareRifleShot, BaseState.Factory.PrepareRifleShot);
        Assert.AreEqual(BaseState.Factory.PrepareRifleShot.StateID, EState.PrepareRifleShot);

        Assert.AreEqual(BaseState.Factory.PreparePistolShot, BaseState.Factory.PreparePistolShot);
        Assert.AreEqual(BaseState.Factory.PreparePistolShot.StateID, EState.PreparePistolShot);

        Assert.AreEqual(BaseState.Factory.Throw, BaseState.Factory.Throw);
        Assert.AreEqual(BaseState.Factory.Throw.StateID, EState.Throw);

        Assert.AreEqual(BaseState.Factory.Reload, BaseState.Factory.Reload);
        Assert.AreEqual(BaseState.Factory.Reload.StateID, EState.Reload);

        Assert.AreEqual(BaseState.Factory.Fix, BaseState.Factory.Fix);
        Assert.AreEqual(BaseState.Factory.Fix.StateID, EState.Fix);

        Assert.AreEqual(BaseState.Factory.JointFix, BaseState.Factory.JointFix);
        Assert.AreEqual(BaseState.Factory.JointFix.StateID, EState.JointFix);

        Assert.AreEqual(BaseState.Factory.Detach, BaseState.Factory.Detach);
        Assert.AreEqual(BaseState.Factory.Detach.StateID, EState.Detach);

        Assert.AreEqual(BaseState.Factory.Extinguish, BaseState.Factory.Extinguish);
        Assert.AreEqual(BaseState.Factory.Extinguish.StateID, EState.Extinguish);

        Assert.AreEqual(BaseState.Factory.Heal, BaseState.Factory.Heal);
        Assert.AreEqual(BaseState.Factory.Heal.StateID, EState.Heal);

        Assert.AreEqual(BaseState.Factory.ChangeCarriage, BaseState.Factory.ChangeCarriage);
        Assert.AreEqual(BaseState.Factory.ChangeCarriage.StateID, EState.ChangeCarriage);

        Assert.AreEqual(BaseState.Factory.EnterTrain, BaseState.Factory.EnterTrain);
        Assert.AreEqual(BaseState.Factory.EnterTrain.StateID, EState.EnterTrain);

        Assert.AreEqual(BaseState.Factory.WalkAndReload, BaseState.Factory.WalkAndReload);
        // WalkAndReload reports Complex as its own id, not Walk or Reload, yet ComplexStateTestV01
        // shows that its Accept still reaches the Walk and Reload visits.
        Assert.AreEqual(BaseState.Factory.WalkAndReload.StateID, EState.Complex);

        Assert.AreEqual(BaseState.Factory.WalkAndReloadEx, BaseState.Factory.WalkAndReloadEx);
        // WalkAndReloadEx reports Walk as its own id, which fits ComplexStateTestV03, where the
        // Walk part is the head of the nested states.
        Assert.AreEqual(BaseState.Factory.WalkAndReloadEx.StateID, EState.Walk);

        Assert.AreEqual(BaseState.Factory.WalkAndShoot, BaseState.Factory.WalkAndShoot);
        Assert.AreEqual(BaseState.Factory.WalkAndShoot.StateID, EState.WalkAndShoot);

        Assert.AreEqual(BaseState.Factory.UnderRepair, BaseState.Factory.UnderRepair);
        Assert.AreEqual(BaseState.Factory.UnderRepair.StateID, EState.UnderRepair);

        Assert.AreEqual(BaseState.Factory.UnderTreatment, BaseState.Factory.UnderTreatment);
        Assert.AreEqual(BaseState.Factory.UnderTreatment.StateID, EState.UnderTreatment);

        Assert.AreEqual(BaseState.Factory.Enabled, BaseState.Factory.Enabled);
        Assert.AreEqual(BaseState.Factory.Enabled.StateID, EState.Enabled);

        Assert.AreEqual(BaseState.Factory.Disabled, BaseState.Factory.Disabled);
        Assert.AreEqual(BaseState.Factory.Disabled.StateID, EState.Disabled);

        Assert.AreEqual(BaseState.Factory.CollectCoal, BaseState.Factory.CollectCoal);
        Assert.AreEqual(BaseState.Factory.CollectCoal.StateID, EState.CollectCoal);

        Assert.AreEqual(BaseState.Factory.LoadCoal, BaseState.Factory.LoadCoal);
        Assert.AreEqual(BaseState.Factory.LoadCoal.StateID, EState.LoadCoal);

        Assert.AreEqual(BaseState.Factory.CarriageDetached, BaseState.Factory.CarriageDetached);
        // Here the factory member and the enum member have different names (CarriageDetached
        // against CarriageDetach), so this pairing cannot be inferred from the names alone.
        Assert.AreEqual(BaseState.Factory.CarriageDetached.StateID, EState.CarriageDetach);

        Assert.AreEqual(BaseState.Factory.CarriageRoll, BaseState.Factory.CarriageRoll);
        Assert.AreEqual(BaseState.Factory.CarriageRoll.StateID, EState.CarriageRoll);

        Assert.AreEqual(BaseState.Factory.CarriageStop, BaseState.Factory.CarriageStop);
        Assert.AreEqual(BaseState.Factory.CarriageStop.StateID, EState.CarriageStop);

        Assert.AreEqual(BaseState.Factory.TrainEngineRegular, BaseState.Factory.TrainEngineRegular);
        // The train engine states map to shorter ids: TrainEngineRegular maps to Regular and
        // TrainEngineBraking to Braking.
        Assert.AreEqual(BaseState.Factory.TrainEngineRegular.StateID, EState.Regular);

        Assert.AreEqual(BaseState.Factory.TrainEngineBraking, BaseState.Factory.TrainEngineBraking);
        Assert.AreEqual(BaseState.Factory.TrainEngineBraking.StateID, EState.Braking);

        Assert.AreEqual(BaseState.Factory.WorldMapMarkerMove, BaseState.Factory.WorldMapMarkerMove);
        // The world map marker members map to TrainMarkerMove and TrainMarkerStop, not to ids
        // named after WorldMapMarker.
        Assert.AreEqual(BaseState.Factory.WorldMapMarkerMove.StateID, EState.TrainMarkerMove);

        Assert.AreEqual(BaseState.Factory.WorldMapMarkerStop, BaseState.Factory.WorldMapMarkerStop);
        Assert.AreEqual(BaseState.Factory.WorldMapMarkerStop.StateID, EState.TrainMarkerStop);

    }

    //
    // concrete test visitor
    //
    private class TestStateVisitor : BaseStateVisitor
    {
        /// <summary>
        /// The fields keep default(EState) until a matching overload writes them, so a test can
        /// tell whether a given kind of state was visited at all.
        /// </summary>
        public EState visitedState;
        public EState moveState;
        public EState reloadState;
        public EState shootState;

        /// <summary>
        /// Every overload overwrites visitedState, so after a composite Accept it holds the id of
        /// whichever state was visited last.
        /// </summary>
        public override void Visit(NoneState state)
        {
            visitedState = state.StateID;
        }

        public override void Visit(IdleState state)
        {
            visitedState = state.StateID;
        }

        public override void Visit(WalkAndShootSate state)
        {
            visitedState = state.StateID;
        }

        /// <summary>
        /// Walk also copies its id into moveState, which keeps the record when later visits in the
        /// same Accept overwrite visitedState.
        /// </summary>
        public override void Visit(WalkState state)
        {
            visitedState = state.StateID;
            moveState    = visitedState;
        }

        public override void Visit(PistolShotState state)
        {
            visitedState = state.StateID;
            shootState   = visitedState;
        }

        public override void Visit(ReloadState state)
        {
            visitedState = state.StateID;
            reloadState  = visitedState;
        }
    }

    [Test]
    public void StateVisitorTest()
    {
        // The object initializer runs after the parameterless constructor has already set State to
        // None, so the holder briefly holds None first.
        var s = new StateHolder() { State = BaseState.Factory.Idle };

        var idle = new TestStateVisitor();
        // IdleState.Accept dispatches to Visit(IdleState), which is the only path that can set
        // visitedState to Idle here.
        s.State.Accept(idle);
        Assert.AreEqual(idle.visitedState, EState.Idle);
    }

    [Test]
    public void ComplexStateTestV01()
    {
        var ar = BaseState.Factory.WalkAndReload;
        var tv = new TestStateVisitor();
        // A single Accept on the composite must fill both moveState and reloadState, which proves
        // it visits a Walk part and a Reload part.
        ar.Accept(tv);
        Assert.AreEqual(tv.moveState, EState.Walk);
        Assert.AreEqual(tv.reloadState, EState.Reload);
    }

    [Test]
    public void ComplexStateTestV02()
    {
        var ws = BaseState.Factory.WalkAndShoot;
        var tv = new TestStateVisitor();
        ws.Accept(tv);
        Assert.AreEqual(tv.moveState, EState.Walk);
        Assert.AreEqual(tv.shootState, EState.PistolShot);
        // visitedState ends as WalkAndShoot even though the Walk and PistolShot visits also write
        // it. So the composite's own Visit(WalkAndShootSate) call comes after both of its parts.
        Assert.AreEqual(tv.visitedState, EState.WalkAndShoot);
    }

    //
    // concrete test visitor
    //
    private class NestedStateVisitor : BaseStateVisitor
    {
        /// <summary>
        /// This visitor asserts inside its Visit methods, so a wrong head or nesting flag fails the
        /// test during the Accept call itself.
        /// </summary>
        public EState visitedState;
        public EState moveState;
        public EState reloadState;

        public override void Visit(WalkState state)
        {
            this.visitedState = state.StateID;
            this.moveState    = this.visitedState;
            // The Walk part of WalkAndReloadEx must be both nested and the head.
            Assert.IsTrue(state.IsHead);
            Assert.IsTrue(state.IsNestedState);
        }

        public override void Visit(ReloadState state)
        {
            this.visitedState = state.StateID;
            this.reloadState  = this.visitedState;
            // The Reload part must be nested but must not be the head, so exactly the Walk part
            // carries the head flag.
            Assert.IsTrue(!state.IsHead);
            Assert.IsTrue(state.IsNestedState);
        }

    }

    [Test]
    public void ComplexStateTestV03()
    {
        var awr = BaseState.Factory.WalkAndReloadEx;
        var tv = new NestedStateVisitor();
        // Reaching the asserts below means both overloads ran and their flag checks passed.
        awr.Accept(tv);
        Assert.AreEqual(tv.moveState, EState.Walk);
        Assert.AreEqual(tv.reloadState, EState.Reload);
    }

    //
    // StateHolder
    // 

    [Test]
    public void StateHolderCreationTest()
    {
        // Both constructors are checked: the explicit one keeps the given state, and the
        // parameterless one defaults to None.
        Assert.AreEqual(new StateHolder(BaseState.Factory.None).State, BaseState.Factory.None);
        Assert.AreEqual(new StateHolder().State, BaseState.Factory.None);
    }

    [Test]
    public void StateHolderSetTest()
    {
        var s = new StateHolder() { State = BaseState.Factory.Idle };
        Assert.AreEqual(s.State, BaseState.Factory.Idle);
    }

    [Test]
    public void StateHolderSetDelegateTest()
    {
        var s = new StateHolder();
        var called = false;

        // The handler receives the new state first and the previous state second. Its asserts run
        // inside the setter call on the line that assigns State.
        s.OnStateChanged += (BaseState newState, BaseState previousState) =>
        {
            Assert.AreEqual(previousState, BaseState.Factory.None);
            Assert.AreEqual(newState, BaseState.Factory.Idle);
            called = true;
        };
        // The setter invokes the handler synchronously, so called is already true when the
        // assignment returns.
        s.State = BaseState.Factory.Idle;

        Assert.AreEqual(s.State, BaseState.Factory.Idle);
        Assert.IsTrue(called);
    }


    [Test]
    public void StateHolderSetDelegateDistinctTest()
    {
        var s = new StateHolder();
        var callsCountDistinct = 0;
        s.OnStateChangedDistinct += (BaseState newState, BaseState previousState) =>
        {
            callsCountDistinct++;
        };

        var callsCountAll = 0;
        s.OnStateChanged += (BaseState newState, BaseState previousState) =>
        {
            callsCountAll++;
        };
    
        Assert.AreEqual(s.State, BaseState.Factory.None);
        s.State = BaseState.Factory.Idle;
        // Assigning an equal state again notifies neither handler, so both counts stay at 1 after
        // these three assignments.
        s.State = BaseState.Factory.Idle; // same state!
        s.State = BaseState.Factory.Idle; // same state again!

        Assert.AreEqual(s.State, BaseState.Factory.Idle);
        Assert.AreEqual(callsCountDistinct, 1);
        Assert.AreEqual(callsCountAll, 1);

        // A different state fires both handlers once more, bringing each count to 2.
        s.State = BaseState.Factory.Run;

        Assert.AreEqual(s.State, BaseState.Factory.Run);
        Assert.AreEqual(callsCountDistinct, 2);
        Assert.AreEqual(callsCountAll, 2);
    }
}
