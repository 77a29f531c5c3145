/*
 * Checks how characters and turrets turn: planner rotation until a target lies within half the
 * action angle, facing the path while moving, facing and grid keeping their angles to a carriage
 * as it turns, when a rotate precondition yields an action, and turret rotation timing. SetUp
 * builds a small user train and one ally; some tests spawn it, others create their own character
 * or use the turret helper.
 */
using GOAP;
using NUnit.Framework;
using System;
using UnityEngine;
using StateFactory = BaseState.Factory;

[TestFixture]
public class RotationTests : BaseTest
{
    private Character _character;

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        TestHelper.CreateTrain(100, 5, 3, 3, 1);
        _character = TestHelper.CreateAllyCharacter("ally", 30, 15, 15, 10);
    }

    [Test]
    public void RotateToTheTarget()
    {
        Train.userTrain.SpawnCharacter(_character);
        _character.Behavior = ECharacterBehavior.Default;
        var carriage = Train.userTrain.GetCarriage(0);

        Carriage arrivalCarriage = carriage;
        Assert.AreEqual(arrivalCarriage.Id, _character.ParentId);

        var cell = arrivalCarriage.Grid[0, 0];

        // Action angle 0 means the character must face the cell exactly, at speed 1 with 1000
        // simulated seconds.
        RotateTo(cell, _character, 0.0f, 1.0f, 1000.0f);

        cell = arrivalCarriage.Grid[2, 2];

        // A 10 degree action angle should leave the character about 5 degrees off the cell.
        RotateTo(cell, _character, 10.0f, 5.0f, 500.0f);
    }

    private static void RotateTo(Cell cell, Character character, float actionAngle, float rotationSpeed, float dt)
    {
        character.ActionAngle = actionAngle;
        Assert.AreEqual(character.ActionAngle, actionAngle);
        character.RotationSpeed = rotationSpeed;
        Assert.AreEqual(character.RotationSpeed, rotationSpeed);

        var cellPosition = cell.Position;
        var directionToCell = (cellPosition - character.Position).normalized;
        var characterDirection = character.Direction.normalized;
        var angle = Mathf.Acos(directionToCell.x * characterDirection.x + directionToCell.y * characterDirection.y + directionToCell.z * characterDirection.z) * Mathf.Rad2Deg;

        // The start must lie outside the tolerance cone, or no turn would be needed and the final
        // check would prove nothing.
        Assert.IsTrue(angle > actionAngle * 0.5f);
        Assert.IsTrue(character.RotationSpeed > 0.0f);

        DirectionTarget target = new DirectionTarget(character, cell, character.ActionAngle);

        bool isComplete = false;

        // The last callback sets isComplete, which must be true once the update has run.
        Singleton<Planner>.instance.RotateTo(character, target, null, null, (Character u) => { isComplete = true; });

        TestHelper.Update(dt, true);

        characterDirection = character.Direction;

        double d = Vector3.Dot(directionToCell, characterDirection);
        // Rounding can push the dot product of unit vectors just past ±1, where Acos returns NaN,
        // so it is clamped first.
        if (d < -1.0f)
        {
            d = -1.0f;
        }
        else if (d > 1.0)
        {
            d = 1.0f;
        }

        angle = Mathf.Acos((float)d) * Mathf.Rad2Deg;

        // The turn stops at the edge of the cone, within 0.1 degree of half the action angle: 0
        // for the first call, 5 for the second.
        Assert.IsTrue(Mathf.Abs(actionAngle * 0.5f - angle) < 0.1f);
        Assert.IsTrue(isComplete);
    }

    [Test]
    public void RotationBeforeMoveTest()
    {
        Train.userTrain.SpawnCharacter(_character);
        _character.ActionAngle = 0.0f;

        var currentCarriage = Train.userTrain.GetCarriage(0);
        Cell currentCell = Singleton<CarriageManager>.instance.FindCurrentCell(_character);
        Cell startCell = currentCarriage.Grid[2, 2];
        // The expected heading is taken before the move, from the current cell toward cell [2, 2].
        var expectedDirection = (startCell.Position - currentCell.Position).normalized;

        Assert.IsTrue(TestHelper.MoveCharacterTo(_character, 2, 2, 10.0f));

        TestHelper.Update(20.0f, false);

        // After the move and 20 more seconds the facing must still match that heading, within a
        // squared difference of 0.01.
        Assert.IsTrue((_character.Direction.normalized - expectedDirection).sqrMagnitude < 0.01f);
    }

    [Test]
    public void MoveInTrainRotationTest()
    {
        // ActionAngle 0 demands exact facing; it is set before a second, larger train is created
        // and the character is spawned on it.
        _character.ActionAngle = 0.0f;
        TestHelper.CreateTrain(800, 5, 7, 3, 1);
        Train.userTrain.SpawnCharacter(_character);

        var startPointInCarriage = Singleton<CarriageManager>.instance.FindCurrentCell(_character);
        Assert.IsTrue(TestHelper.MoveCharacterTo(_character, 5, 2, 100.0f));
        // After the first move the facing must be parallel, within 0.02 degrees, to the
        // displacement from the starting cell.
        var angleInCarriage = Vector3.Angle((_character.Position - startPointInCarriage.Position).normalized, _character.Direction.normalized);
        Assert.IsTrue(angleInCarriage < 0.02f);

        // The carriage's link tail cell is the next target; its direction is measured from where
        // the character stands before this move.
        var endPointInCarriage = Singleton<CarriageManager>.instance.GetById(_character.ParentId).CarriageLinkTail;
        var endPointDirection = (endPointInCarriage.Position - _character.Position).normalized;
        Assert.IsTrue(TestHelper.MoveCharacterTo(_character, endPointInCarriage.column, endPointInCarriage.row, 100.0f));
        angleInCarriage = Vector3.Angle(endPointDirection, _character.Direction.normalized);
        Assert.IsTrue(angleInCarriage < 0.02f);
    }

    [Test]
    public void RelativeRotationCharacterAndGridToCarriage()
    {
        TestHelper.CreateTrain(200);
        Character character = TestHelper.CreateAllyCharacter("1", 30, 15, 15, 10);

        Carriage carriage = Train.userTrain.GetCarriage(0);
        Cell startCell = carriage.Grid[0, 0];
        Train.userTrain.SpawnCharacter(character, startCell, 0);

        Cell endCell = carriage.Grid[2, 2];
        Cell farCell = carriage.Grid[0, 0];

        var carriagePosition = carriage.Position;

        var endDirection = (carriagePosition - endCell.Position).normalized;
        var expectedEndAngle = Vector3.Angle(carriage.Direction, endDirection);

        var farDirection = (carriagePosition - farCell.Position).normalized;
        var expectedFarAngle = Vector3.Angle(carriage.Direction, farDirection);

        var expectedAngle = Vector3.Angle(carriage.Direction, _character.Direction);

        int iterations = 12;
        float angle = 30;

        // Twelve 30 degree turns make a full circle; after each one second of update, the facing
        // and the two cells must keep their starting angles to the carriage direction.
        for (int i = 0; i < iterations; i++)
        {
            var direction = Quaternion.AngleAxis(angle, Vector3.up) * carriage.Direction;
            carriage.Direction = direction.normalized;
            TestHelper.Update(1.0f, true);

            var charToCarriageAngle = Vector3.Angle(carriage.Direction, character.Direction);
            Assert.IsTrue(Mathf.Approximately(expectedAngle, charToCarriageAngle));

            endDirection = (carriage.Position - endCell.Position).normalized;
            var endToCarriageAngle = Vector3.Angle(carriage.Direction, endDirection);
            Assert.IsTrue(Mathf.Approximately(expectedEndAngle, endToCarriageAngle));

            farDirection = (carriage.Position - farCell.Position).normalized;
            var farToCarriageAngle = Vector3.Angle(carriage.Direction, farDirection);
            // The far cell is held to a 0.001 degree tolerance instead of Mathf.Approximately.
            Assert.IsTrue(Mathf.Abs(expectedFarAngle - farToCarriageAngle) < 0.001f);
        }
    }

    [Test]
    public void RotatePreconditionTest()
    {
        TestHelper.CreateTrain(200);
        Character character = TestHelper.CreateAllyCharacter("1", 30, 15, 15, 10);

        Carriage carriage = Train.userTrain.GetCarriage(0);
        Cell startCell = carriage.Grid[0, 0];
        Train.userTrain.SpawnCharacter(character, startCell, 0);

        Cell riseCell = carriage.Grid[2, 2];
        // From cell [0, 0] the asserts expect a NextAction when turning toward [2, 2] and none
        // toward [6, 0].
        var rotateAction = RotatePrecondition.Instantiate(character, riseCell);
        Assert.IsNotNull(rotateAction.NextAction);

        Cell middleCell = carriage.Grid[6, 0];
        rotateAction = RotatePrecondition.Instantiate(character, middleCell);
        Assert.IsNull(rotateAction.NextAction);
    }

    [Test]
    public void TurretRotateTest()
    {
        Carriage carriage;
        Turret turret;
        Character character;
        Character enemy;

        TurretTests.CreateTrainWithTurretAndCharacters(out carriage, out turret, out character, out enemy);

        // Euler(0, 90, 0) turns the turret facing 90 degrees about the vertical; a tenth of
        // ResponseRange along it keeps the point in range yet far off the current heading.
        var directionToPoint = Quaternion.Euler(0, 90, 0) * turret.Direction;
        var point = turret.Position + turret.ResponseRange * 0.1f * directionToPoint;

        Assert.IsTrue(turret.IsInRange(point));

        Assert.IsNull(turret.PositionTarget);
        Assert.IsNull(turret.DirectionTarget);

        turret.SetStaticTarget(point);

        Assert.IsNotNull(turret.PositionTarget);
        Assert.IsNotNull(turret.DirectionTarget);

        var dirToTarget = (turret.PositionTarget.Position - turret.Position).normalized;

        // Both vectors are flattened so the angle compares only horizontal headings.
        var dir = dirToTarget;
        dir.y = 0;
        dir.Normalize();

        var curDir = turret.Direction;
        curDir.y = 0;
        curDir.Normalize();

        var angle = Vector3.Angle(dir, curDir);

        Assert.IsTrue(angle > turret.ActionAngle);

        var action = RotateTurret.Instantiate(character);

        Assert.IsNotNull(action);

        // Angle over RotationSpeed gives the turn time, e.g. 90 degrees at speed 45 takes 2
        // seconds; adjustTime adds the time for the angle left after that horizontal turn.
        var baseTime = angle / turret.RotationSpeed;

        var adjustVector = Quaternion.Euler(0, angle, 0) * turret.Direction;

        var adjustAngle = Vector3.Angle(dirToTarget, adjustVector);
        var adjustTime = adjustAngle / turret.RotationSpeed;

        float dt = 0.1f;

        // A 0.1 step only starts the turn: Run returns about zero and the angle shrinks but stays
        // outside ActionAngle.
        Assert.IsTrue(Mathf.Approximately(action.Run(dt), 0f));

        var newAngle = Vector3.Angle(dirToTarget, turret.Direction);
        Assert.IsTrue(newAngle < angle && newAngle > turret.ActionAngle);
        // Running the whole estimate must finish the turn, return leftover time and end within
        // ActionAngle.
        Assert.IsTrue(action.Run(baseTime + adjustTime) > 0);

        var finalAngle = Vector3.Angle(dirToTarget, turret.Direction);
        Assert.IsTrue(finalAngle <= turret.ActionAngle);
    }
}
