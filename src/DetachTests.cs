/*
 * Tests for detaching a train carriage through the planner. Characters are spawned on a user
 * train, sent to a joint with Planner.instance.Detach, and the simulation is stepped until the
 * detach finishes or is interrupted. The asserts check completion callbacks, the remaining
 * DetachDuration, the carriage count afterward and which carriage the character ends in. Every
 * test starts from the train and character built in SetupTest. The expected counts show that
 * detaching at joint i keeps carriages up to index i: joint 0 leaves one carriage and joint 2
 * leaves three.
 */
using System.Diagnostics;
using GOAP;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

    [TestFixture]
    public class DetachTests : BaseTest
    {
        /// <summary>
        /// Float margin for comparing detach timers after they are stepped by exact durations.
        /// </summary>
        private const float Tollerance = 0.0001f;
        private Character character;

        [SetUp]
        public override void SetupTest()
        {
            // Base setup runs first, then each test gets a fresh train and detaching character.
            base.SetupTest();

            TestHelper.CreateTrain(100, 5, 3, 3, 1);

            character = TestHelper.CreateAllyCharacter("detacher", 30, 15, 15, 10);
        }

        [Test]
        public void DetachCarriage()
        {
            Train.userTrain.SpawnCharacter(character);
            Carriage c = CarriageManager.instance.GetById(character.ParentId);

            bool isComplete = false;

            // The character starts in a different carriage from the joint's head, so it has to
            // walk there before detaching.
            CarriageJoint distantJoint = Train.userTrain.GetJoint(2);

            Assert.IsTrue(c != distantJoint.HeadCarriage);

            Planner.instance.Detach(
                character,
                distantJoint,
                (u => { isComplete = true; })
            );

            // A long run lets the walk and the whole detach finish; afterwards the character must
            // be inside the head carriage, the one that stays with the train.
            TestHelper.Update(500);

            Assert.IsTrue(isComplete);
            int actualCount = Train.userTrain.CarriagesCount;

            Assert.IsTrue(actualCount == 3);

            Assert.AreEqual(CarriageManager.instance.GetById(character.ParentId), distantJoint.HeadCarriage);
        }

        [Test]
        public void DetachDuration()
        {
            Train.userTrain.SpawnCharacter(character);

            CarriageJoint distantJoint = Train.userTrain.GetJoint(0);

            Carriage headC = distantJoint.HeadCarriage;
            Carriage tailC = distantJoint.TailCarriage;
            Carriage c = CarriageManager.instance.GetById(character.ParentId);

            Assert.IsTrue(tailC != c);
            Assert.AreEqual(headC, c);

            // CarriageLinkTail is the cell by the carriage's tail link. The timing asserts below
            // expect no walking time once the character stands there.
            Cell cell = c.CarriageLinkTail;

            Assert.AreEqual(Train.userTrain.GetCarriageIndexBy(character), 0);

            TestHelper.MoveCharacterTo(character, cell, 1000);

            Assert.AreEqual(cell, c.GetCellForPos(character.Position));

            bool isComplete = false;

            Planner.instance.Detach(
                character,
                distantJoint,
                (u => { isComplete = true; })
            );

            // One update of the full base duration plus the margin completes the job and runs the
            // joint's timer down to about zero.
            Planner.instance.Update(distantJoint.BaseDetachDuration + Tollerance);

            Assert.IsTrue(isComplete);
            Assert.IsTrue(Mathf.Abs(distantJoint.DetachDuration) < Tollerance);
            int actualCount = Train.userTrain.CarriagesCount;

            Assert.IsTrue(actualCount == 1);

            Assert.AreEqual(CarriageManager.instance.GetById(character.ParentId), headC);
        }

        [Test]
        public void DetachCancel()
        {
            Train.userTrain.SpawnCharacter(character);
            bool isComplete = false;

            CarriageJoint distantJoint = Train.userTrain.GetJoint(0);

            Carriage headC = distantJoint.HeadCarriage;
            Carriage tailC = distantJoint.TailCarriage;
            Carriage c = CarriageManager.instance.GetById(character.ParentId);

            Assert.IsTrue(tailC != c);
            Assert.AreEqual(headC, c);

            Cell cell = c.CarriageLinkTail;

            Assert.IsTrue(TestHelper.MoveCharacterTo(character, cell.column, cell.row, 1000));

            Assert.AreEqual(cell, c.GetCellForPos(character.Position));

            Planner.instance.Detach(
                character,
                distantJoint,
                (u => { isComplete = true; })
            );

            // After half the base duration the detach is unfinished and half the time remains;
            // with a base of 4, 2 would remain.
            Planner.instance.Update(distantJoint.BaseDetachDuration*0.5f);

            Assert.IsTrue(!isComplete);
            Assert.IsTrue(Mathf.Abs(distantJoint.DetachDuration - distantJoint.BaseDetachDuration*0.5f) < Tollerance);

            // Walking to the spawn cell and back leaves the remaining time at half, so progress is
            // kept rather than reset.
            cell = c.Grid.GetSpawnCell(false);

            Assert.IsTrue(TestHelper.MoveCharacterTo(character, cell.column, cell.row, 1000));
            Assert.AreEqual(cell, c.GetCellForPos(character.Position));

            Assert.IsTrue(Mathf.Abs(distantJoint.DetachDuration - distantJoint.BaseDetachDuration*0.5f) < Tollerance);


            cell = c.CarriageLinkTail;

            Assert.IsTrue(TestHelper.MoveCharacterTo(character, cell.column, cell.row, 1000));
            Assert.AreEqual(cell, c.GetCellForPos(character.Position));

            Assert.IsTrue(Mathf.Abs(distantJoint.DetachDuration - distantJoint.BaseDetachDuration*0.5f) < Tollerance);
            isComplete = false;

            // The second Detach call then needs only the remaining half plus the margin to finish.
            Planner.instance.Detach(
                character,
                distantJoint,
                (u => { isComplete = true; })
            );

            Planner.instance.Update(distantJoint.BaseDetachDuration*0.5f + Tollerance);

            Assert.IsTrue(isComplete);
            Assert.IsTrue(Mathf.Abs(distantJoint.DetachDuration) < Tollerance);
            int actualCount = Train.userTrain.CarriagesCount;

            Assert.IsTrue(actualCount == 1);

            Assert.AreEqual(CarriageManager.instance.GetById(character.ParentId), headC);
        }

        [Test]
        public void DetachCarriageOnALinkCell()
        {
            Train.userTrain.SpawnCharacter(character);
            bool isComplete = false;

            CarriageJoint distantJoint = Train.userTrain.GetJoint(2);

            Carriage headC = distantJoint.HeadCarriage;
            Carriage tailC = distantJoint.TailCarriage;
            Carriage c = CarriageManager.instance.GetById(character.ParentId);

            Assert.IsTrue(tailC != c);
            // The character's carriage is neither side of joint 2, yet it starts on its own link
            // cell; one planner step of 1000 is expected to cover both reaching the joint and
            // detaching.
            Assert.IsTrue(headC != c);

            Cell cell = c.CarriageLinkTail;

            Assert.IsTrue(TestHelper.MoveCharacterTo(character, cell.column, cell.row, 1000));

            Assert.AreEqual(cell, c.GetCellForPos(character.Position));

            Planner.instance.Detach(
                character,
                distantJoint,
                (u => { isComplete = true; })
            );

            Planner.instance.Update(1000);

            Assert.IsTrue(isComplete);
            int actualCount = Train.userTrain.CarriagesCount;

            Assert.IsTrue(actualCount == 3);

            Assert.AreEqual(CarriageManager.instance.GetById(character.ParentId), headC);
        }


        [Test]
        public void DetachSlotsTest()
        {
            Character ally1 = TestHelper.CreateAllyCharacter("Ally_1", 30, 15, 15, 10);
            Character ally2 = TestHelper.CreateAllyCharacter("Ally_2", 30, 15, 15, 10);
            Character ally3 = TestHelper.CreateAllyCharacter("Ally_3", 30, 15, 15, 10);

            Train.userTrain.SpawnCharacter(ally1);
            Train.userTrain.SpawnCharacter(ally2);
            Train.userTrain.SpawnCharacter(ally3);

            CarriageJoint joint = Train.userTrain.GetJoint(2);

            // A duration of 10000 keeps the detach from finishing during the 3000 units stepped
            // below, so the contest for the slot is observed mid-job.
            joint.DetachDuration = 10000;

            Planner.instance.Detach(ally1, joint);
            Planner.instance.Update(1000);

            Planner.instance.Detach(ally2, joint);
            Planner.instance.Update(1000);

            Planner.instance.Detach(ally3, joint);
            Planner.instance.Update(1000);

            // Only the first ally holds the head slot cell; the later ones are kept at least one
            // unit from its position.
            Assert.IsTrue(joint.HeadSlot.cell.IsOccupied(ally1));

            Assert.IsTrue(!joint.HeadSlot.cell.IsOccupied(ally2));
            Assert.IsTrue(Vector3.Distance(joint.HeadSlot.cell.Position, ally2.Position) >= 1f);

            Assert.IsTrue(!joint.HeadSlot.cell.IsOccupied(ally3));
            Assert.IsTrue(Vector3.Distance(joint.HeadSlot.cell.Position, ally3.Position) >= 1f);
        }
        
        [Test]
        public void DetachWithSeveralActors()
        {
            Train train = Train.userTrain;

            // Speed is set and applied with a zero-length update before carriage 2 is detached;
            // the following planner step must leave two carriages joined by one joint.
            train.SetInstantaneousSpeed(100);
            train.Update(0);

            train.DetachCarriage(2);

            Planner.instance.Update(1, false);

            Assert.IsTrue(train.JointsCount == 1);
            Assert.IsTrue(train.CarriagesCount == 2);

            CarriageJoint joint = train.GetJoint(0);

            Character enemy_1 = TestHelper.CreateEnemyCharacter("enemy_1", 15, 10, 10, 10);
            train.SpawnCharacter(enemy_1, 0, 1, 1);

            Character enemy_2 = TestHelper.CreateEnemyCharacter("enemy_2", 15, 10, 10, 10);
            train.SpawnCharacter(enemy_2, null, 0);

            // Stepping one unit short of the base duration keeps the detach running. enemy_1,
            // spawned in carriage 0, is expected in the Detach state and enemy_2 is not, and the
            // timer has dropped below its base value.
            TestHelper.Update(joint.BaseDetachDuration - 1f, true);

            Assert.IsTrue(enemy_1.PrimaryState == BaseState.Factory.Detach);
            Assert.IsTrue(enemy_2.PrimaryState != BaseState.Factory.Detach);

            Assert.IsTrue(joint.DetachDuration < joint.BaseDetachDuration);
        }

        [Test]
        public void FindEmptyDetachSlotPreconditionTest()
        {
            // The character stands in cell [1,1] of carriage 1 near joint 1; with no one else
            // placed, the precondition yields a next action.
            Carriage c = Train.userTrain.GetCarriage(1);

            Cell cell = c.Grid[1, 1];

            Train.userTrain.SpawnCharacter(character, cell, 1);

            CarriageJoint joint = Train.userTrain.GetJoint(1);

            FindEmptyDetachSlotPrecondition precondition = FindEmptyDetachSlotPrecondition.Instantiate(character, joint);
            Assert.IsNotNull(precondition.NextAction);

            Character ally_2 = TestHelper.CreateAllyCharacter("2", 30, 15, 15, 10);

            // A second ally at [0,1] of the same carriage leaves no empty slot, so the
            // precondition then has no next action.
            Cell cell2 = c.Grid[0, 1];

            Train.userTrain.SpawnCharacter(ally_2, cell2, 1);

            precondition = FindEmptyDetachSlotPrecondition.Instantiate(character, joint);
            Assert.IsNull(precondition.NextAction);
        }
    }
