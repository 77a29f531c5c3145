/*
 * NUnit tests for WalkableTarget. Paths are built either from DummyWalkable points or from
 * waypoint nodes of a mini-game graph. Targets are created through CreateAndCheckTarget, which
 * also asserts their fresh state. CheckAdvance holds a second copy of the Advance stepping rules:
 * it replays every step on its own position, index and MiniGameData copy, then compares them with
 * what the target or the Planner produced. CheckMiniGameDataCharacterMovement instead walks each
 * segment in two half steps and asserts the node ids, positions and fractions expected midway,
 * just past a node and at the end. The WaypointTarget tests use it too.
 */
using GOAP;
using NUnit.Framework;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

[TestFixture]
public class WalkableTargetTest : BaseTest
{
    /// <summary>
    /// Recreated at the origin before every test. AdvanceTest moves it back to the origin between
    /// cases because CheckAdvance leaves it where the target moved it.
    /// </summary>
    private WalkableTargetTest.DummyMovable _movable;

    public WalkableTargetTest()
      : base()
    {
    }

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        _movable = new WalkableTargetTest.DummyMovable();
    }

    [Test]
    public void CreationTest()
    {
        IWalkable[] path = new IWalkable[]
      {
       new WalkableTargetTest.DummyWalkable(),
       new WalkableTargetTest.DummyWalkable()
      };
        // Both DummyWalkables sit at the origin; creation does not look at positions.
        CreateAndCheckTarget(path, this._movable);
        path = CreateRandomPath(10, -10f, 10f);
        CreateAndCheckTarget(path, this._movable);
        CreateAndCheckTarget(path, this._movable, distance: 15.5f);
        // Using the movable as data holder works here only because references are compared. Its
        // MiniGameData getter throws and would fail any Advance that reads it.
        CreateAndCheckTarget(path, this._movable, distance: 15.5f, dataHolder: this._movable);
    }

    /// <summary>
    /// Asserts that a newly created target holds the given references and distance, with no
    /// progress yet.
    /// </summary>
    private static void CheckTargetCreation(WalkableTarget target, IMovable movable, IWalkable[] path, float distance, IMiniGameDataHoldable dataHolder)
    {
        Assert.IsNotNull(target);
        Assert.IsTrue(target.Movable == movable);
        Assert.IsTrue(target.DataHolder == dataHolder);
        Assert.IsTrue(target.Path == path);
        Assert.IsTrue(Mathf.Approximately(target.Distance, distance));
        // New targets start at the first point and have no recorded budget.
        Assert.AreEqual((float)target.NextPointIndex, 0.0f);
        Assert.AreEqual(target.LastPassedDelta, 0.0f);
    }

    [Test]
    public void AdvanceTest()
    {
        IWalkable[] path = new IWalkable[]
        {
         new WalkableTargetTest.DummyWalkable(new Vector3(1f, 0.0f, 0.0f)),
         new WalkableTargetTest.DummyWalkable(new Vector3(0.0f, 2f, 0.0f))
        };
        WalkableTarget target0 = CreateAndCheckTarget(path, this._movable);
        // From the origin, steps of 0.5 reach (1,0,0) after two steps, then head for (0,2,0),
        // about 2.24 away. Ten steps (5 units) exceed the path length of about 3.24, so the last
        // steps check that the movable stays on the final point.
        WalkableTargetTest.CheckAdvance(target0, this._movable, path, null, 0.5f, 10);
        this._movable.SetPosition(Vector3.zero);
        path = CreateRandomPath(1, -10f, 10f);
        target0 = CreateAndCheckTarget(path, this._movable);
        // Single-point path: once it is reached, every further step hands its whole budget back.
        WalkableTargetTest.CheckAdvance(target0, this._movable, path, null, 0.38f, 10);
        this._movable.SetPosition(Vector3.zero);
        path = CreateRandomPath(10, -10f, 10f);
        target0 = CreateAndCheckTarget(path, this._movable);
        WalkableTargetTest.CheckAdvance(target0, this._movable, path, null, 1.3f, 120);
        this._movable.SetPosition(Vector3.zero);
        path = CreateRandomPath(10, -10f, 10f);
        WalkableTarget target1 = CreateAndCheckTarget(path, this._movable);
        // Index 3 makes the target head straight from the origin to the fourth point. CheckAdvance
        // starts its replay from the same index.
        target1.NextPointIndex = 3;
        WalkableTargetTest.CheckAdvance(target1, this._movable, path, null, 1.3f, 100);
    }

    [Test]
    public void CharacterMovementTest()
    {
        WalkableTargetTest.CheckCharacterMovement(null, 5, 0.5f, 100);
    }

    [Test]
    public void CharacterMovementWithMiniGameDataTest()
    {
        Character character = TestHelper.CreateEnemyCharacter("dizzy", 15, 10, 10, 10);
        MiniGame miniGame = TacticalPointInMiniGameSearchTest.CreateStandardMiniGameWithGraph(character, new WalkableNodeTest.DummyPositionProvider(), new NodesPathfinder(), false);
        List<IWalkable> walkablesList = new List<IWalkable>();
        MiniGameData miniGameData = character.MiniGameData;
        WaypointNode waypointNode = miniGame.GetWaypointNode(miniGameData.CurrentNodeId);
        int pathsCount = waypointNode.GetPathsCount();
        // The path is the one to the last tactical point listed on the current node, converted
        // from ids to waypoint nodes.
        int[] tacticalPointPath = waypointNode.GetPathToTacticalPoint(pathsCount - 1);
        int length = tacticalPointPath.Length;
        for (int index = 0; index < length; ++index)
            walkablesList.Add(miniGame.GetWaypointNode(tacticalPointPath[index]));
        IWalkable[] walkablesArray = walkablesList.ToArray();
        // The character is both movable and data holder, so Advance updates its real MiniGameData,
        // which CheckAdvance compares with its own copy.
        WalkableTarget target = CreateAndCheckTarget(walkablesArray, character, waypointNode.GetPathDistanceToTacticalPoint(pathsCount - 1), character);
        // Assigning the target to the Planner lets CheckAdvance move the character through
        // Planner.Update in its goapUpdate branch.
        Singleton<Planner>.instance.MoveToTarget(character, target);
        WalkableTargetTest.CheckAdvance(target, character, walkablesArray, character, 1f, 100, true, miniGame);
    }

    [Test]
    public void CharacterMovementWithMiniGameDataDetailedTest()
    {
        Character character1 = TestHelper.CreateEnemyCharacter("dizzy", 15, 10, 10, 10);
        MiniGame miniGame = TacticalPointInMiniGameSearchTest.CreateStandardMiniGameWithGraph(character1, new WalkableNodeTest.DummyPositionProvider(), new NodesPathfinder(), false);

        List<IWalkable> walkablesList = new List<IWalkable>();
        MiniGameData miniGameData = character1.MiniGameData;
        WaypointNode waypointNode = miniGame.GetWaypointNode(miniGameData.CurrentNodeId);
        int pathsCount = waypointNode.GetPathsCount();
        int[] tacticalPointPath = waypointNode.GetPathToTacticalPoint(pathsCount - 1);
        int length = tacticalPointPath.Length;
        for (int index = 0; index < length; ++index)
            walkablesList.Add(miniGame.GetWaypointNode(tacticalPointPath[index]));

        IWalkable[] walkablesArray = walkablesList.ToArray();
        // Stored in MiniGameData.Target because CheckMiniGameDataCharacterMovement reads the
        // target from there.
        miniGameData.Target = CreateAndCheckTarget(walkablesArray, character1, waypointNode.GetPathDistanceToTacticalPoint(pathsCount - 1), character1);

        // Advance measures from the movable's position, so the character is placed on the first
        // path node before the half steps begin.
        character1.SetPosition(waypointNode.GetWorldPosition());

        WalkableTargetTest.CheckMiniGameDataCharacterMovement(character1, miniGame);
    }

    [Test]
    public void CharacterMovementWithMiniGameDataLastNodeIsSlotTest()
    {
        Character enemy = TestHelper.CreateEnemyCharacter("olli", 15, 10, 10, 10);
        MiniGame miniGame = TacticalPointInMiniGameSearchTest.CreateStandardMiniGameWithGraph(enemy, new WalkableNodeTest.DummyPositionProvider(), new NodesPathfinder(), false);
        NodeSearchProperties searchProperties = new NodeSearchProperties();
        searchProperties.searcher = enemy;
        // The checker casts MiniGameData.Target to WalkableTarget, so this search must leave a
        // WalkableTarget there.
        miniGame.FindTacticalPointPathFillData(searchProperties, true);
        enemy.SetPosition(miniGame.GetWaypointNode(enemy.MiniGameData.CurrentNodeId).GetWorldPosition());
        WalkableTargetTest.CheckMiniGameDataCharacterMovement(enemy, miniGame);
    }

    [Test]
    public void CharacterMovementWithSkippedFinalNodeCenterTest()
    {
        Character enemy = TestHelper.CreateEnemyCharacter("olli", 15, 10, 10, 10);
        MiniGame miniGame = TacticalPointInMiniGameSearchTest.CreateStandardMiniGameWithGraph(enemy, new WalkableNodeTest.DummyPositionProvider(), new NodesPathfinder(), false);
        NodeSearchProperties searchProperties = new NodeSearchProperties();
        searchProperties.searcher = enemy;
        searchProperties.kindMask = 2;
        searchProperties.excludeDestinationCenterFromPath = true;
        // Same movement check as the previous test, on a path found with these extra search
        // settings.
        miniGame.FindTacticalPointPathFillData(searchProperties, true);
        enemy.SetPosition(miniGame.GetWaypointNode(enemy.MiniGameData.CurrentNodeId).GetWorldPosition());
        WalkableTargetTest.CheckMiniGameDataCharacterMovement(enemy, miniGame);
    }

    /// <summary>
    /// Needs waypoint nodes: it calls GetDummyWorldPosition and the node Ids, which DummyWalkable
    /// cannot supply. The character must start on the first path node.
    /// </summary>
    public static void CheckMiniGameDataCharacterMovement(Character enemy, MiniGame miniGame, ITarget outerTarget = null, IWalkable[] outerPath = null)
    {
        MiniGameData miniGameData = enemy.MiniGameData;
        float deltaDist = 0.0f;
        IWalkable prevWalkable = null;
        IWalkable nextWalkable = null;
        int nextIndex = 0;

        WalkableTarget walkableTarget = (WalkableTarget)miniGameData.Target;
        IWalkable[] walkables = outerPath != null ? outerPath : walkableTarget.Path;
        int length = walkables.Length;
        // Two steps per segment; n points give n-1 segments.
        int stepsCount = 2 * (length - 1);
        for (int step = 0; step < stepsCount; ++step)
        {
            if (step % 2 == 0)
            {
                int prevIndex = step / 2;
                prevWalkable = walkables[prevIndex];
                nextIndex = prevIndex + 1;
                nextWalkable = walkables[nextIndex];
                // Both steps for a segment use its nominal length; each step covers half of it
                // plus 0.001.
                deltaDist = (nextWalkable.GetWorldPosition() - prevWalkable.GetWorldPosition()).magnitude;
            }
            if (outerTarget != null)
            {
                // An outer target, such as a WaypointTarget, is advanced directly and its result
                // written to the position. It gets no step-by-step replay.
                float deltaDist1 = 0.5f * deltaDist + 0.001f;
                enemy.Position = outerTarget.Advance(ref deltaDist1);
            }
            else
                WalkableTargetTest.CheckAdvance(walkableTarget, enemy, walkables, enemy, 0.5f * deltaDist + 1.0f / 1000.0f, 1, false, (IMiniGameRequestable)miniGame);

            if (step % 2 == 0)
            {
                // After the first half step, the movable sits between prev and next with no
                // current node (-1 in these asserts) and about 0.5 of the segment covered.
                Assert.AreEqual((float)miniGameData.CurrentNodeId, -1.0f);
                Assert.AreEqual((float)miniGameData.PreviousNodeId, (float)prevWalkable.Id);
                Assert.AreEqual((float)miniGameData.NextNodeId, (float)nextWalkable.Id);
                Assert.IsTrue(Mathf.Abs(miniGameData.PassedSegmentPart - 0.5f) < 0.01f);
                Assert.IsTrue(Mathf.Approximately((nextWalkable.GetDummyWorldPosition() - prevWalkable.GetDummyWorldPosition()).magnitude, miniGameData.DistanceBetweenNodes));
                Assert.IsTrue(Mathf.Approximately((nextWalkable.GetDummyWorldPosition() - miniGameData.NextNodePosition).magnitude, 0.0f));
                Assert.IsTrue(Mathf.Approximately((prevWalkable.GetDummyWorldPosition() - miniGameData.PreviousNodePosition).magnitude, 0.0f));
            }
            else if (step < stepsCount - 1)
            {
                // After the second half step, the movable is 0.002 past nextWalkable. The
                // following segment has just begun, so its fraction must lie between 0 and 0.02.
                IWalkable walkable = walkables[nextIndex + 1];
                Assert.AreEqual((float)miniGameData.CurrentNodeId, -1.0f);
                Assert.AreEqual((float)miniGameData.PreviousNodeId, (float)nextWalkable.Id);
                Assert.AreEqual((float)miniGameData.NextNodeId, (float)walkable.Id);
                Assert.IsTrue(Mathf.Abs(0.01f - miniGameData.PassedSegmentPart) < 0.01f);
                Assert.IsTrue(Mathf.Approximately((walkable.GetDummyWorldPosition() - nextWalkable.GetDummyWorldPosition()).magnitude, miniGameData.DistanceBetweenNodes));
                Assert.IsTrue(Mathf.Approximately((walkable.GetDummyWorldPosition() - miniGameData.NextNodePosition).magnitude, 0.0f));
                Assert.IsTrue(Mathf.Approximately((nextWalkable.GetDummyWorldPosition() - miniGameData.PreviousNodePosition).magnitude, 0.0f));
            }
            else
            {
                // After the final step, the last node has been reached: it is both current and
                // next, there is no previous node, and the segment distance is 0.
                Assert.AreEqual((float)miniGameData.CurrentNodeId, (float)nextWalkable.Id);
                Assert.AreEqual((float)miniGameData.PreviousNodeId, -1f);
                Assert.AreEqual((float)miniGameData.NextNodeId, (float)nextWalkable.Id);
                Assert.IsTrue(Mathf.Abs(1f - miniGameData.PassedSegmentPart) < 0.01f);
                Assert.IsTrue(Mathf.Approximately(0.0f, miniGameData.DistanceBetweenNodes));
                Assert.IsTrue(Mathf.Approximately((nextWalkable.GetDummyWorldPosition() - miniGameData.NextNodePosition).magnitude, 0.0f));
                Assert.IsTrue(Mathf.Approximately((prevWalkable.GetDummyWorldPosition() - miniGameData.PreviousNodePosition).magnitude, 0.0f));
            }
        }
    }

    private static void CheckCharacterMovement(Character character, int pathLength, float dt, int times)
    {
        // A null character is replaced by a newly created enemy.
        if (character == null)
            character = TestHelper.CreateEnemyCharacter("joker", 15, 10, 10, 10);
        IWalkable[] path = WalkableTargetTest.CreateRandomPath(pathLength, -10f, 10f);
        WalkableTarget target = WalkableTargetTest.CreateAndCheckTarget(path, character);
        Singleton<Planner>.instance.MoveToTarget(character, target);
        // Movement comes from Planner.Update, so CheckAdvance replays each step with the budget
        // the target recorded in LastPassedDelta.
        WalkableTargetTest.CheckAdvance(target, character, path, null, 1.3f, 100, true);
    }

    private static IWalkable[] CreateRandomPath(int size, float min, float max)
    {
        IWalkable[] walkableArray = new IWalkable[size];
        for (int index = 0; index < size; ++index)
        {
            // Each coordinate is drawn on its own from [min, max]. DummyWalkable Ids throw, so
            // these paths can only be advanced without a data holder.
            Vector3 pos = new Vector3(UnityEngine.Random.Range(min, max), UnityEngine.Random.Range(min, max), UnityEngine.Random.Range(min, max));
            walkableArray[index] = new WalkableTargetTest.DummyWalkable(pos);
        }
        return walkableArray;
    }

    private static WalkableTarget CreateAndCheckTarget(IWalkable[] path, IMovable movable, float distance = float.MaxValue, IMiniGameDataHoldable dataHolder = null)
    {
        WalkableTarget target = WalkableTarget.Instantiate(movable, path, distance, dataHolder);
        WalkableTargetTest.CheckTargetCreation(target, movable, path, distance, dataHolder);
        return target;
    }

    /// <summary>
    /// Repeats a step `times` times and asserts after each that the target and the replay agree.
    /// Without goapUpdate it calls Advance itself with budget delta. With goapUpdate it calls
    /// Planner.Update, so the target must already be assigned to the Planner. The path and movable
    /// must be the target's own.
    /// </summary>
    public static void CheckAdvance(WalkableTarget target, IMovable movable, IWalkable[] path, IMiniGameDataHoldable _dataHolder, float delta, int times, bool goapUpdate = false, IMiniGameRequestable _miniGameRequestable = null)
    {
        Vector3 expectedPos = movable.Position;
        int length = path.Length;

        // The replay starts from the target's current progress, so a target that is partly
        // advanced, or has NextPointIndex set, can be checked.
        int indexCheck = target.NextPointIndex;
        float distanceCheck = target.NextNodeDistance;
        float startDistanceCheck = target.NextNodeStartDistance;

        MiniGameData miniGameDataPrototype = _dataHolder != null ? _dataHolder.MiniGameData : null;
        MiniGameData miniGameDataCheckInstance = null;

        // Mini Game Data
        if (miniGameDataPrototype != null)
        {
            // A separate copy, so replay updates never touch the data the target writes; both
            // start equal.
            miniGameDataCheckInstance = new MiniGameData(miniGameDataPrototype);
        }

        for (int step = 0; step < times; ++step)
        {
            float deltaDist = delta;

            if (!goapUpdate)
            {
                movable.SetPosition(target.Advance(ref deltaDist));
                Assert.IsTrue(Mathf.Approximately(target.LastPassedDelta, delta));
            }
            else
                Singleton<Planner>.instance.Update(deltaDist, false);

            // The Planner chooses the budget it passes to Advance, so in that branch the replay
            // uses what the target recorded.
            float restDelta = !goapUpdate ? delta : target.LastPassedDelta;
            do
            {
                if (indexCheck >= length)
                    break;

                IWalkable walkable = path[indexCheck];
                Vector3 worldPosition = walkable.GetWorldPosition();
                float magnitude = (worldPosition - expectedPos).magnitude;

                if (miniGameDataCheckInstance != null)
                {
                    if (walkable.Id != miniGameDataCheckInstance.NextNodeId || startDistanceCheck < 0)
                    {
                        miniGameDataCheckInstance.SetNextNode(walkable);
                        startDistanceCheck = magnitude;
                        distanceCheck = 0;
                    }
                }

                float alpha = restDelta;
                float restDist = magnitude - restDelta;

                // Same condition as Advance. Because && binds tighter than ||, it means the point
                // was passed, or it sits at zero distance with no budget left.
                if (restDist < 0 || magnitude <= 0 && restDelta <= 0)
                {
                    alpha = restDelta + restDist;
                    ++indexCheck;

                    if (miniGameDataCheckInstance != null)
                    {
                        miniGameDataCheckInstance.SetCurrentNode(walkable);
                        startDistanceCheck = -1;
                        miniGameDataCheckInstance.PassedSegmentPart = 1;
                    }

                    // Skips the Lerp for a point at zero distance, as Advance does, avoiding a
                    // division by zero.
                    if (magnitude <= 0)
                        continue;
                }
                else if (miniGameDataCheckInstance != null)
                {
                    distanceCheck += alpha;
                    miniGameDataCheckInstance.PassedSegmentPart = distanceCheck / startDistanceCheck;
                }

                expectedPos = Vector3.Lerp(expectedPos, worldPosition, alpha / magnitude);
                restDelta -= alpha;
            }
            while (restDelta > 0);

            if (miniGameDataPrototype != null)
            {
                Assert.AreEqual((float)miniGameDataCheckInstance.CurrentNodeId, (float)miniGameDataPrototype.CurrentNodeId);
                Assert.AreEqual((float)miniGameDataCheckInstance.NextNodeId, (float)miniGameDataPrototype.NextNodeId);
                Assert.AreEqual((float)miniGameDataCheckInstance.PreviousNodeId, (float)miniGameDataPrototype.PreviousNodeId);
                Assert.IsTrue(Mathf.Approximately(miniGameDataCheckInstance.DistanceBetweenNodes, miniGameDataPrototype.DistanceBetweenNodes));

                Assert.IsTrue(Mathf.Approximately(miniGameDataCheckInstance.PassedSegmentPart, miniGameDataPrototype.PassedSegmentPart));
                Assert.IsTrue(Mathf.Approximately((miniGameDataCheckInstance.NextNodePosition - miniGameDataPrototype.NextNodePosition).magnitude, 0));
                Assert.IsTrue(Mathf.Approximately((miniGameDataCheckInstance.PreviousNodePosition - miniGameDataPrototype.PreviousNodePosition).magnitude, 0));
            }

            // Index, remaining budget and position must match the replay after every step.
            Assert.AreEqual((float)target.NextPointIndex, (float)indexCheck);
            if (!goapUpdate)
                Assert.IsTrue(Mathf.Approximately(deltaDist, restDelta));

            Assert.IsTrue(Mathf.Approximately((movable.Position - expectedPos).magnitude, 0));

            // && binds tighter than ||. The branch runs when Advance handed back budget or the
            // replay still has some; either way the path is finished, so both positions must be on
            // the last point.
            if (deltaDist > 0 && !goapUpdate || restDelta > 0)
            {
                Vector3 worldPosition = path[length - 1].GetWorldPosition();
                Assert.IsTrue(Mathf.Approximately((movable.Position - worldPosition).magnitude, 0.0f));
                Assert.IsTrue(Mathf.Approximately((expectedPos - worldPosition).magnitude, 0.0f));
            }
        }
    }

    /// <summary>
    /// Keeps position and direction in plain properties. Its MiniGameData getter throws, so it can
    /// serve as data holder only where MiniGameData is never read.
    /// </summary>
    public class DummyMovable : IMiniGameDataHoldable, ICoursable, IDirectionProvider, IMovable, IPositionProvider
    {
        public Vector3 Position { get; set; }
        public Vector3 Direction { get; set; }

        public MiniGameData MiniGameData
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public DummyMovable()
        {
            this.Direction = Vector3.forward;
            this.Position = Vector3.zero;
        }

        public void SetPosition(Vector3 position)
        {
            this.Position = position;
        }

        public void SetDirection(Vector3 direction)
        {
            this.Direction = direction;
        }
    }

    /// <summary>
    /// A fixed position with no neighbours. Id and GetDummyWorldPosition throw, so it works only
    /// where neither is read: Advance and CheckAdvance without a data holder.
    /// </summary>
    public class DummyWalkable : IWalkable, IPositionProvider
    {
        public Vector3 Position { get; set; }

        public DummyWalkable(Vector3 position = default(Vector3))
        {
            this.Position = position;
        }

        public Vector3 GetDummyWorldPosition()
        {
            throw new NotImplementedException();
        }

        public Vector3 GetWorldPosition()
        {
            return this.Position;
        }

        public int GetAdjacentCount([Optional, DefaultParameterValue(EGraphKind.Bidriectional)] EGraphKind graphKind)
        {
            return 0;
        }

        public IWalkable GetAdjacent(int i, [Optional, DefaultParameterValue(EGraphKind.Bidriectional)] EGraphKind graphKind)
        {
            throw new NotImplementedException();
        }

        public int Id
        {
            get
            {
                throw new NotImplementedException();
            }
        }
    }
}
