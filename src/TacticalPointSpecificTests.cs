/*
 * Unit tests for two parts of the tactical-point system: turning per-skill lists of (tactical
 * point kind, priority) pairs into priority arrays and per-skill NodeSearchProperties, and the
 * lifecycle of a single TacticalPointSlot. The first fixture builds the expected
 * NodeSearchProperties by hand. It starts from the default array, rewrites only the entries of
 * configured skills, then compares them field by field with what TacticalPointHelper generates.
 * Priority arrays are indexed by the log2 of the kind value. The second fixture drives slots
 * through attach, detach, reserve, range, state and HP changes, and records the enter and leave
 * callbacks in static fields that the check helpers inspect; those fields are cleared at setup and
 * at points inside tests, because CheckBeforeAttach requires them to be null.
 */
using NUnit.Framework;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Both tests go through SkillTacticalPointPriorities and TacticalPointHelper, while the private
/// helpers compute the expected result independently and assert that it matches.
/// </summary>
[TestFixture]
public class TacticalPointSkillsPrioritiesTest : BaseTest
{
    /// <summary>
    /// Only forwards to BaseTest's setup; this fixture keeps no state of its own between tests.
    /// </summary>
    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
    }

    /// <summary>
    /// Test that priorities are created correctly.
    /// </summary>
    [Test]
    public void TacticalPointKindPriorityPairTest()
    {
        // A freshly constructed instance has no pairs, so the helper expects GetPriorities to
        // return null and zero kinds. Each later step assigns a new pair array and calls Init
        // before the helper reads the result through GetPriorities.
        SkillTacticalPointPriorities priorities = new SkillTacticalPointPriorities();
        CheckSkillTacticalPointPrioritiesCreation(priorities, 0);

        priorities.priorities = new TacticalPointKindPriorityPair[1] { new TacticalPointKindPriorityPair(ETacticalPointKind.Shed, 5) };
        priorities.Init();
        CheckSkillTacticalPointPrioritiesCreation(priorities, 1);

        // Three different kinds map to three distinct array indices, so the helper's count of
        // distinct indices must reach 3. A repeated kind would collapse into one index and fail
        // that count.
        priorities.priorities = new TacticalPointKindPriorityPair[3] { 
            new TacticalPointKindPriorityPair(ETacticalPointKind.Shed, 5),
            new TacticalPointKindPriorityPair(ETacticalPointKind.ShootingPoint, 15),
            new TacticalPointKindPriorityPair(ETacticalPointKind.Shelter, 1)
        };
        priorities.Init();
        CheckSkillTacticalPointPrioritiesCreation(priorities, 3);
    }

    /// <summary>
    /// Test that created array of default NodeSearchProperties is correct 
    /// in the sense of correct size and no empty entries.
    /// </summary>
    [Test]
    public void GenerateNodeSearchPropertiesArrayTest()
    {
        // The default array is expected to hold one non-null entry per ESkillKind member, so it
        // can be indexed directly by a skill's enum value, as NodeSearchGenerationForSkillsTest
        // does with (int)skillKind.
        NodeSearchProperties[] properties = TacticalPointHelper.GenerateNodeSearchPropertiesArray();
        int skillsCount = System.Enum.GetValues(typeof(ESkillKind)).Length;

        Assert.AreEqual(properties.Length, skillsCount);
        for (int i = 0; i < skillsCount; ++i)
        {
            Assert.IsTrue(properties[i] != null);
        }
    }

    /// <summary>
    /// Check that SkillTacticalPointPriorities is created correctly.
    /// Priorities array length should be equal to the size of ETacticalPointKind-1 - ie amount of kinds.
    /// In priorities set kinds should correspond to specified priorities.
    /// </summary>
    private static void CheckSkillTacticalPointPrioritiesCreation(
        SkillTacticalPointPriorities priorities,
        int kindsChecked)
    {
        // When the instance has no pairs, null is the expected result and kindsChecked must be 0.
        // Otherwise the array covers every kind, with configured kinds at their priority and all
        // others at zero.
        int[] prioritiesArray = priorities.GetPriorities();
        if (priorities.priorities == null || priorities.priorities.Length <= 0)
        {
            Assert.IsTrue(prioritiesArray == null);
            Assert.AreEqual(kindsChecked, 0);
            return;
        }

        // The length comes from NodeSearchAlgorithms.tacticalPointKindsCount, not from the pair
        // count, so even a single pair yields a full-size array.
        Assert.AreEqual(prioritiesArray.Length, NodeSearchAlgorithms.tacticalPointKindsCount);
        // Records each array index written by a pair. Its count is the number of distinct kinds,
        // and its keys mark the indices that are excluded from the zero check below.
        Dictionary<int, bool> uniquenessKeeper = new Dictionary<int, bool>();

        // Check the same priorities so property works correctly.
        foreach (TacticalPointKindPriorityPair pair in priorities.priorities)
        {
            // By convention, kind should specify exclusively one negative degree, so it could be calculated by simple log2(kind).
            int shift = (int)Mathf.Log((int)pair.tacticalPointKind, 2);
            // The index is the truncated base-2 log of the kind's integer value, so a kind whose
            // value is 8 lands at index 3. This gives distinct indices only when each kind is a
            // single power of two, since a value such as 12 would also truncate to 3.
            Assert.AreEqual(prioritiesArray[shift], pair.priority);
            uniquenessKeeper[shift] = true;
        }

        // Repeated kinds overwrite the same key, so this compares against distinct kinds rather
        // than the raw pair count. With Shed, ShootingPoint and Shelter the count is 3.
        Assert.AreEqual(kindsChecked, uniquenessKeeper.Values.Count);

        // Check that those values that are not set in priorities are set to zero in array.
        bool valueSet = false;
        // Every index not written by any pair must hold zero. The out value from TryGetValue is
        // never used; only whether the key is present matters.
        for (int i = 0; i < NodeSearchAlgorithms.tacticalPointKindsCount; ++i)
        {
            if (!uniquenessKeeper.TryGetValue(i, out valueSet))
            {
                Assert.AreEqual(prioritiesArray[i], 0);
            }
        }
    }

    /// <summary>
    /// Check that created NodeSearchProperties for each kind of skill corresponds to the specified array.
    /// </summary>
    /// <param name="priorities">For each kind of skill create by priorities.</param>
    /// <param name="resultsToCheck">This array is to check with.</param>
    private static void CheckNodeSearchCreationForSkills(SkillTacticalPointPriorities[] priorities, NodeSearchProperties[] resultsToCheck)
    {
        // Runs the generator on the given skill configs and compares each skill's entry, in
        // ESkillKind order, with the hand-built expectation: search kind, both masks, the two
        // flags, and the priority array element by element.
        NodeSearchProperties[] properties = TacticalPointHelper.GenerateNodeSearchProperitesForSkills(priorities);
        int skillsCount = properties.Length;
        Assert.AreEqual(skillsCount, resultsToCheck.Length);
        // Also pins the result to one entry per ESkillKind member, whatever the number of configs
        // passed in; the callers pass arrays of one and of four configs.
        Assert.AreEqual(skillsCount, System.Enum.GetValues(typeof(ESkillKind)).Length);

        for (int i = 0; i < skillsCount; ++i)
        {
            NodeSearchProperties property1 = properties[i];
            NodeSearchProperties property2 = resultsToCheck[i];

            Assert.AreEqual(property1.searchKind, property2.searchKind);
            Assert.AreEqual(property1.slotKindMask, property2.slotKindMask);
            Assert.AreEqual(property1.kindMask, property2.kindMask);

            // Check that their priorities arrays are the same.
            int[] prioritieis1 = property1.pointsKindsPriorities;
            int[] prioritieis2 = property2.pointsKindsPriorities;
            // Check flags
            Assert.AreEqual(property1.excludeDestinationCenterFromPath, property2.excludeDestinationCenterFromPath);
            Assert.AreEqual(property1.includeSelfOccupied, property2.includeSelfOccupied);

            // Check arrays: lenghts are the same, and each element is the same.
            if (prioritieis2 == null)
            {
                // A null expected array requires the generated one to be null too, and the length
                // and element checks are skipped for that skill.
                Assert.IsTrue(prioritieis1 == null);
                continue;
            }

            int propertiesLength = prioritieis1.Length;
            Assert.AreEqual(propertiesLength, prioritieis2.Length);
            // Non-null arrays must have one element per ETacticalPointKind member minus one, which
            // is the same length that PrioritiesGeneration builds.
            Assert.AreEqual(propertiesLength, System.Enum.GetValues(typeof(ETacticalPointKind)).Length - 1);

            for (int j = 0, length = prioritieis1.Length; j < length; ++j)
            {
                Assert.AreEqual(prioritieis1[j], prioritieis2[j]);
            }
        }
    }

    /// <summary>
    /// Generation of priority array.
    /// In fact, some sort of 'random' constructor.
    /// </summary>
    private static int[] PrioritiesGeneration(TacticalPointKindPriorityPair[] priorities)
    {
        // Builds an expected priority array without going through SkillTacticalPointPriorities.
        // Its size is one less than the ETacticalPointKind member count, each pair is written at
        // the truncated log2 of its kind value, and unlisted kinds stay zero. A later pair landing
        // on the same index overwrites an earlier one, and no pair is filtered out.
        int[] result = new int[System.Enum.GetValues(typeof(ETacticalPointKind)).Length - 1];
        for (int i = 0; i < priorities.Length; ++i)
        {
            TacticalPointKindPriorityPair pair = priorities[i];
            // By convention, kind should specify exclusively one negative degree, so it could be calculated by simple log2(kind).
            result[(int)Mathf.Log((int)pair.tacticalPointKind, 2)] = pair.priority;
        }

        return result;
    }

    /// <summary>
    /// Test that NodeSearch is created correctly for skills.
    /// </summary>
    [Test]
    public void NodeSearchGenerationForSkillsTest()
    {
        // Case one is a single config for Revolver. Only the Revolver entry of the expected
        // defaults is rewritten, so the check also requires the generator to leave every other
        // skill at its default values.
        SkillTacticalPointPriorities[] skillPriorities = new SkillTacticalPointPriorities[1] { new SkillTacticalPointPriorities() };
        {
            ESkillKind skillKind = skillPriorities[0].skillKind = ESkillKind.Revolver;
            ENodeSearchKind searchKind = skillPriorities[0].searchKind = ENodeSearchKind.Closest;
            ETacticalPointSlotKind slotKind = skillPriorities[0].slotKind = ETacticalPointSlotKind.Secondary;

            TacticalPointKindPriorityPair[] priorities = skillPriorities[0].priorities = new TacticalPointKindPriorityPair[1] {
            new TacticalPointKindPriorityPair(ETacticalPointKind.Shed, 5) };

            NodeSearchProperties[] properties = TacticalPointHelper.GenerateNodeSearchPropertiesArray();
            // The configured skill's entry is found by its enum value and edited in place, so the
            // assignments below change the array that is later passed to the check.
            NodeSearchProperties property = properties[(int)skillKind];
            {
                property.searchKind = searchKind;
                // For a single slot kind, the expected mask is just that kind's enum value cast to
                // int.
                property.slotKindMask = (int)slotKind;
                // The expected kind mask is a fixed literal for this pair list, and it has to
                // agree with the mask the generator derives from the configured kinds.
                property.kindMask = 16;
                // The expected priorities come from the local PrioritiesGeneration, so the
                // generator is compared against a separate computation of the same log2 indexing.
                property.pointsKindsPriorities = PrioritiesGeneration(priorities);
                // Both flags are expected to be true for every configured skill in these cases.
                property.excludeDestinationCenterFromPath = true;
                property.includeSelfOccupied = true;
            }

            CheckNodeSearchCreationForSkills(skillPriorities, properties);
        }

        // Case two allocates four configs but fills only three, so the fourth element stays null
        // when the array reaches the generator.
        skillPriorities = new SkillTacticalPointPriorities[4];
        {
            skillPriorities[0] = new SkillTacticalPointPriorities();
            ESkillKind skillKind = skillPriorities[0].skillKind = ESkillKind.Heal;
            ENodeSearchKind searchKind = skillPriorities[0].searchKind = ENodeSearchKind.FurthestFromPoint;
            ETacticalPointSlotKind slotKind = skillPriorities[0].slotKind = ETacticalPointSlotKind.Primary;

            TacticalPointKindPriorityPair[] priorities = skillPriorities[0].priorities = new TacticalPointKindPriorityPair[2] {
            new TacticalPointKindPriorityPair(ETacticalPointKind.Hospital, 3),
            new TacticalPointKindPriorityPair(ETacticalPointKind.Shelter, 12)};

            NodeSearchProperties[] properties = TacticalPointHelper.GenerateNodeSearchPropertiesArray();
            // Each configured skill gets its own entry rewritten in the same fresh default array,
            // and all three are compared in one pass.
            NodeSearchProperties property = properties[(int)skillKind];
            {
                property.searchKind = searchKind;
                property.slotKindMask = (int)slotKind;
                property.kindMask = 10;
                property.pointsKindsPriorities = PrioritiesGeneration(priorities);
                property.excludeDestinationCenterFromPath = true;
                property.includeSelfOccupied = true;
            }

            skillPriorities[1] = new SkillTacticalPointPriorities();
            skillKind = skillPriorities[1].skillKind = ESkillKind.Tnt;
            searchKind = skillPriorities[1].searchKind = ENodeSearchKind.ClosestToPoint;
            slotKind = skillPriorities[1].slotKind = ETacticalPointSlotKind.Primary;

            // Shelter with priority 0 leaves its expected array element equal to that of an
            // unlisted kind, so here only the kind mask reflects its presence.
            priorities = skillPriorities[1].priorities = new TacticalPointKindPriorityPair[3] {
            new TacticalPointKindPriorityPair(ETacticalPointKind.Turret, 33),
            new TacticalPointKindPriorityPair(ETacticalPointKind.ShootingPoint, 5),
            new TacticalPointKindPriorityPair(ETacticalPointKind.Shelter, 0)};

            property = properties[(int)skillKind];
            {
                property.searchKind = searchKind;
                property.slotKindMask = (int)slotKind;
                property.kindMask = 36;
                property.pointsKindsPriorities = PrioritiesGeneration(priorities);
                property.excludeDestinationCenterFromPath = true;
                property.includeSelfOccupied = true;
            }

            skillPriorities[2] = new SkillTacticalPointPriorities();
            skillKind = skillPriorities[2].skillKind = ESkillKind.Rifle;
            searchKind = skillPriorities[2].searchKind = ENodeSearchKind.FurthestFromTrain;
            slotKind = skillPriorities[2].slotKind = ETacticalPointSlotKind.Fix;

            // Alongside Hospital, Shed and Shelter, this list includes ETacticalPointKind.None and
            // a negative priority, and PrioritiesGeneration applies its log2 rule to every one of
            // these pairs.
            priorities = skillPriorities[2].priorities = new TacticalPointKindPriorityPair[5] {
            new TacticalPointKindPriorityPair(ETacticalPointKind.Hospital, 3),
            new TacticalPointKindPriorityPair(ETacticalPointKind.Shed, 12),
            new TacticalPointKindPriorityPair(ETacticalPointKind.None, 2),
            new TacticalPointKindPriorityPair(ETacticalPointKind.Shelter, 122),
            new TacticalPointKindPriorityPair(ETacticalPointKind.ShootingPoint, -1)};

            property = properties[(int)skillKind];
            {
                property.searchKind = searchKind;
                property.slotKindMask = (int)slotKind;
                property.kindMask = 27;
                property.pointsKindsPriorities = PrioritiesGeneration(priorities);
                property.excludeDestinationCenterFromPath = true;
                property.includeSelfOccupied = true;
            }

            // One call checks all three configured skills and every default entry together.
            CheckNodeSearchCreationForSkills(skillPriorities, properties);
        }
    }
}

/// <summary>
/// Each test builds its own slots and characters; only the four static callback fields are shared
/// across tests.
/// </summary>
[TestFixture]
public class TacticalPointSlotTest : BaseTest
{
    /// <summary>
    /// Hold the last attachable and slot reported by OnEnterSlot and OnLeaveSlot. They are static
    /// so the static check helpers can read what the instance callbacks wrote.
    /// </summary>
    private static IAttachable _enteredSlot;
    private static IAttachable _leftSlot;
    private static TacticalPointSlot _slotToEnter;
    private static TacticalPointSlot _slotToLeave;

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        // Static fields survive from one test to the next, so they are cleared here; otherwise
        // CheckBeforeAttach would fail on values left by an earlier test.
        CleanUpVariables();
    }

    /// <summary>
    /// Check that slot creates correctly.
    /// </summary>
    [Test]
    public void CreationTest()
    {
        Vector3 position = new Vector3(10, -5, 34);

        // Covers an active primary slot and inactive secondary slots in both poses, and the helper
        // asserts that every constructor argument is reflected back.
        CheckSlotCreation(position, true, ETacticalPointSlotKind.Primary, ETacticalPointSlotPose.Stand);
        CheckSlotCreation(position, false, ETacticalPointSlotKind.Secondary, ETacticalPointSlotPose.Stand);
        CheckSlotCreation(position, false, ETacticalPointSlotKind.Secondary, ETacticalPointSlotPose.Sit);
    }

    private static TacticalPointSlot CheckSlotCreation(Vector3 position, bool active,
        ETacticalPointSlotKind kind = ETacticalPointSlotKind.Primary,
        ETacticalPointSlotPose pose = ETacticalPointSlotPose.Stand)
    {
        // A new slot is expected to be available exactly when it is active, to have a non-negative
        // id and its given kind, pose and position, and to have no occupant, reservation or
        // callbacks.
        TacticalPointSlot slot = new TacticalPointSlot(position, active, kind, pose);

        Assert.AreEqual(slot.IsActive, active);
        Assert.AreEqual(slot.IsAvailable, active);

        Assert.IsTrue(slot.SlotId >= 0);
        Assert.AreEqual(slot.Kind, kind);
        Assert.AreEqual(slot.Pose, pose);
        // Position is compared as a distance near zero with Mathf.Approximately, not by exact
        // component equality.
        Assert.IsTrue(Mathf.Approximately((position - slot.Position).magnitude, 0));

        Assert.IsNull(slot.Attached);
        Assert.IsNull(slot.ReservedFor);
        Assert.IsNull(slot.OnEnterSlotCallback);
        Assert.IsNull(slot.OnLeaveSlotCallback);

        return slot;
    }

    [Test]
    public void CharacterAttachToNotActiveTest()
    {
        Character character = TestHelper.CreateAllyCharacter("bilbo", 30, 15, 15, 10, false);
        Vector3 position = new Vector3(0, 0, 0);

        // The slot is built inactive, so CheckBeforeAttach is told to expect IsActive, IsAvailable
        // and IsAvailableFor all to be false.
        TacticalPointSlot slot = CheckSlotCreation(position, false, ETacticalPointSlotKind.Primary, ETacticalPointSlotPose.Stand);
        CheckBeforeAttach(slot, character, false);

        // Attaching to an inactive slot must fail. The repeated check confirms that the slot, the
        // character's SlotId and the callback fields are all unchanged.
        Assert.IsNotTrue(slot.Attach(character));
        CheckBeforeAttach(slot, character, false);
    }

    /// <summary>
    /// Subscribed as a slot's enter callback. It stores the slot and attachable so that
    /// CheckAttached can confirm the event fired with the right arguments.
    /// </summary>
    private void OnEnterSlot(TacticalPointSlot slot, IAttachable attachable)
    {
        _enteredSlot = attachable;
        _slotToEnter = slot;
    }

    /// <summary>
    /// Subscribed as a slot's leave callback. It stores the slot and attachable so that
    /// CheckDetached can confirm the release was reported.
    /// </summary>
    private void OnLeaveSlot(TacticalPointSlot slot, IAttachable attachable)
    {
        _leftSlot = attachable;
        _slotToLeave = slot;
    }

    /// <summary>
    /// Check that static TacticalPointSlot.FindSlotById works properly.
    /// </summary>
    [Test]
    public void SlotFindByIdTest()
    {
        // Each of three slots at different positions must be retrievable through the static lookup
        // by its own id. This requires the ids to be distinct and each slot to be findable right
        // after construction.
        TacticalPointSlot slot1 = CheckSlotCreation(Vector3.zero, true, ETacticalPointSlotKind.Primary, ETacticalPointSlotPose.Stand);
        TacticalPointSlot slot2 = CheckSlotCreation(new Vector3(10, -5, 15), true, ETacticalPointSlotKind.Primary, ETacticalPointSlotPose.Stand);
        TacticalPointSlot slot3 = CheckSlotCreation(new Vector3(-10, 5, -15), true, ETacticalPointSlotKind.Primary, ETacticalPointSlotPose.Stand);

        Assert.AreEqual(TacticalPointSlot.FindSlotById(slot1.SlotId), slot1);
        Assert.AreEqual(TacticalPointSlot.FindSlotById(slot2.SlotId), slot2);
        Assert.AreEqual(TacticalPointSlot.FindSlotById(slot3.SlotId), slot3);
    }

    [Test]
    public void IsSlotAvailableTest()
    {
        TacticalPointSlot slot = CheckSlotCreation(Vector3.zero, true, ETacticalPointSlotKind.Primary, ETacticalPointSlotPose.Stand);
        Character character = TestHelper.CreateAllyCharacter("Durimar", 30, 15, 15, 10, false);

        // The slot is available before attaching. Once the character attaches, plain
        // IsAvailableFor is false even for that character, while passing true as the second
        // argument makes it report true for the occupant.
        Assert.IsTrue(slot.IsAvailableFor(character));
        slot.Attach(character);
        Assert.IsNotTrue(slot.IsAvailableFor(character));
        Assert.IsTrue(slot.IsAvailableFor(character, true));
    }

    /// <summary>
    /// Test that character could be attached and detached to active slot.
    /// </summary>
    [Test]
    public void CharacterAttachDetachToActiveTest()
    {
        Character character = TestHelper.CreateAllyCharacter("bilbo", 30, 15, 15, 10, false);
        Vector3 position = new Vector3(0, 0, 0);

        TacticalPointSlot slot = CheckSlotCreation(position, true, ETacticalPointSlotKind.Primary, ETacticalPointSlotPose.Stand);
        // The callbacks are subscribed before attaching, because CheckAttached and CheckDetached
        // assert on the values these callbacks write.
        slot.OnEnterSlotCallback += OnEnterSlot;
        slot.OnLeaveSlotCallback += OnLeaveSlot;
        CheckBeforeAttach(slot, character);

        // Attach character to active slot.
        Assert.IsTrue(slot.Attach(character));
        CheckAttached(slot, character);
        // Detach character from slot.
        Assert.IsTrue(slot.Detach(character));
        CheckDetached(slot, character);

        // The callback fields still hold the first round's values. Clearing them means the second
        // CheckAttached and CheckDetached only pass if new events fire.
        CleanUpVariables();

        Assert.IsTrue(slot.Attach(character));
        CheckAttached(slot, character);
        // The static DetachFromSlot is given only the character, so the slot is found through the
        // character. The leave callback must still report this slot.
        Assert.IsTrue(TacticalPointSlot.DetachFromSlot(character));
        CheckDetached(slot, character);
    }

    [Test]
    public void CharacterCannotAttachDetachToActiveTest()
    {
        Character character1 = TestHelper.CreateAllyCharacter("bilbo", 30, 15, 15, 10, false);
        Character character2 = TestHelper.CreateAllyCharacter("frodo", 30, 15, 15, 10, false);
        Vector3 position = new Vector3(0, 0, 0);

        TacticalPointSlot slot = CheckSlotCreation(position, true, ETacticalPointSlotKind.Primary, ETacticalPointSlotPose.Stand);
        slot.OnEnterSlotCallback += OnEnterSlot;
        slot.OnLeaveSlotCallback += OnLeaveSlot;
        CheckBeforeAttach(slot, character1);
        CheckBeforeAttach(slot, character2);

        // Slot is empty.
        Assert.IsTrue(slot.Attach(character1));
        CheckAttached(slot, character1);

        // Already occupied.
        CheckOccupiedByAnother(slot, character2);
        // A second character cannot take an occupied slot: the first stays attached and the second
        // keeps SlotId -1.
        Assert.IsNotTrue(slot.Attach(character2));
        CheckAttached(slot, character1);
        CheckOccupiedByAnother(slot, character2);

        // Cannot detach if not occupied.
        Assert.IsNotTrue(slot.Detach(character2));
        // Detaching a character that is not the occupant fails and changes nothing.
        CheckAttached(slot, character1);
        CheckOccupiedByAnother(slot, character2);

        Assert.IsTrue(slot.Detach(character1));
        CheckDetached(slot, character1);

        // Once the first character has left, the slot accepts the second.
        Assert.IsTrue(slot.Attach(character2));
        CheckAttached(slot, character2);
    }

    [Test]
    public void CharacterAttachedDetachedByRangeTest()
    {
        Character character1 = TestHelper.CreateAllyCharacter("bilbo", 30, 15, 15, 10, false);
        Character character2 = TestHelper.CreateAllyCharacter("frodo", 30, 15, 15, 10, false);
        Vector3 position = new Vector3(0, 0, 0);

        TacticalPointSlot slot = CheckSlotCreation(position, true, ETacticalPointSlotKind.Primary, ETacticalPointSlotPose.Stand);
        slot.OnEnterSlotCallback += OnEnterSlot;
        slot.OnLeaveSlotCallback += OnLeaveSlot;
        CheckBeforeAttach(slot, character1);
        CheckBeforeAttach(slot, character2);

        // Slot is empty.
        Assert.IsTrue(slot.AttachIfInRangeAndAvailable(character1));
        // AttachIfInRangeAndAvailable succeeds here, so the character's starting position counts
        // as within range of the slot at the origin.
        CheckAttached(slot, character1);

        // Already occupied.
        Assert.IsNotTrue(slot.AttachIfInRangeAndAvailable(character2));
        CheckOccupiedByAnother(slot, character2);

        // Character to right position on vertical axis but not in range on horizontal.
        Vector3 position1 = character1.Position;
        // Moving 2 units along z while keeping x and y is expected to take the character out of
        // range. The next update pass detaches it and fires the leave callback.
        character1.Position = new Vector3(position1.x, position1.y, position1.z + 1f + 1f);
        slot.UpdateLogic(5);
        CheckDetached(slot, character1);

        // Attached character 2, and see that again character cannot be attached -> cause slot already occupied by another character.
        Assert.IsTrue(slot.AttachIfInRangeAndAvailable(character2));
        CheckAttached(slot, character2);

        // character1 stays where it was moved, and character2 now holds the slot. The call must
        // fail and leave character1 attached nowhere.
        Assert.IsNotTrue(slot.AttachIfInRangeAndAvailable(character1));
        CheckOccupiedByAnother(slot, character1);
    }

    [Test]
    public void CharacterAutoDetachedByHpAndStateTest()
    {
        Character character1 = TestHelper.CreateAllyCharacter("bilbo", 30, 15, 15, 10, false);
        Character character2 = TestHelper.CreateAllyCharacter("frodo", 30, 15, 15, 10, false);
        Vector3 position = new Vector3(0, 0, 0);

        TacticalPointSlot slot = CheckSlotCreation(position, true, ETacticalPointSlotKind.Primary, ETacticalPointSlotPose.Stand);
        slot.OnEnterSlotCallback += OnEnterSlot;
        slot.OnLeaveSlotCallback += OnLeaveSlot;
        CheckBeforeAttach(slot, character1);
        CheckBeforeAttach(slot, character2);

        // Slot is empty.
        Assert.IsTrue(slot.Attach(character1));
        CheckAttached(slot, character1);

        // Already occupied.
        Assert.IsNotTrue(slot.Attach(character2));
        CheckOccupiedByAnother(slot, character2);

        // Change character state to death approaching -> character is detached 
        // due to update.
        character1.PrimaryState = BaseState.Factory.PrepareDeath;
        // After the state change, one UpdateLogic pass is expected to release the character and
        // fire the leave callback.
        slot.UpdateLogic(5);
        CheckDetached(slot, character1);

        // New character is attached.
        Assert.IsTrue(slot.Attach(character2));
        CheckAttached(slot, character2);
        Assert.IsTrue(slot.Detach(character2));

        // Same with death state.
        character1.PrimaryState = BaseState.Factory.Heal;
        // character1 was put back into the Heal state before reattaching, so the later switch to
        // Death is the change the next update pass reacts to.
        Assert.IsTrue(slot.Attach(character1));
        character1.PrimaryState = BaseState.Factory.Death;
        slot.UpdateLogic(5);
        CheckDetached(slot, character1);

        // New character is attached.
        Assert.IsTrue(slot.Attach(character2));
        CheckAttached(slot, character2);
        Assert.IsTrue(slot.Detach(character2));

        // character is attached, then will die -> detached.
        character1.PrimaryState = BaseState.Factory.Heal;
        Assert.IsTrue(slot.Attach(character1));
        // Damage equal to the character's current Hp is expected to kill it, and the next update
        // pass then detaches it.
        character1.AcceptDamage(character1.Hp, false, Vector3.zero);
        slot.UpdateLogic(5);
        CheckDetached(slot, character1);

        // New character is attached.
        Assert.IsTrue(slot.Attach(character2));
        CheckAttached(slot, character2);
    }

    [Test]
    public void CharacterAutoDetachedWhenAttachedToAnotherSlotTest()
    {
        Character character1 = TestHelper.CreateAllyCharacter("bilbo", 30, 15, 15, 10, false);
        Character character2 = TestHelper.CreateAllyCharacter("frodo", 30, 15, 15, 10, false);
        Vector3 position = new Vector3(0, 0, 0);

        TacticalPointSlot slot1 = CheckSlotCreation(position, true, ETacticalPointSlotKind.Primary, ETacticalPointSlotPose.Stand);
        slot1.OnEnterSlotCallback += OnEnterSlot;
        slot1.OnLeaveSlotCallback += OnLeaveSlot;

        position = new Vector3(0, 0, 10);
        TacticalPointSlot slot2 = CheckSlotCreation(position, true, ETacticalPointSlotKind.Primary, ETacticalPointSlotPose.Stand);
        slot2.OnEnterSlotCallback += OnEnterSlot;
        slot2.OnLeaveSlotCallback += OnLeaveSlot;

        CheckBeforeAttach(slot1, character1);
        CheckBeforeAttach(slot1, character2);
        CheckBeforeAttach(slot2, character1);
        CheckBeforeAttach(slot2, character2);

        // Slot is empty.
        Assert.IsTrue(slot1.Attach(character1));
        CheckAttached(slot1, character1);

        // Already occupied.
        Assert.IsNotTrue(slot1.Attach(character2));
        CheckOccupiedByAnother(slot1, character2);

        // The fields still hold slot1's enter event. They must be null for CheckBeforeAttach, and
        // fresh for CheckAttached to see slot2's event.
        CleanUpVariables();

        CheckBeforeAttach(slot2, character2);
        // Attach to another slot -> detach from first one.
        Assert.IsTrue(slot2.Attach(character1));
        // Attaching character1 to slot2 while it sits in slot1 succeeds and moves it. slot1 is
        // left free, as the successful attach of character2 below shows.
        CheckAttached(slot2, character1);
        Assert.AreNotEqual(slot1.SlotId, character1.SlotId);

        // Now attach character to free slot.
        Assert.IsTrue(slot1.Attach(character2));
        CheckAttached(slot1, character2);
    }

    [Test]
    public void CharacterAutoDetachedWhenSlotDestroyed()
    {
        Character character1 = TestHelper.CreateAllyCharacter("bilbo", 30, 15, 15, 10, false);
        Vector3 position = new Vector3(0, 0, 0);

        // Character was attached.
        TacticalPointSlot slot = CheckSlotCreation(position, true, ETacticalPointSlotKind.Primary, ETacticalPointSlotPose.Stand);
        slot.OnEnterSlotCallback += OnEnterSlot;
        slot.OnLeaveSlotCallback += OnLeaveSlot;
        CheckBeforeAttach(slot, character1);

        // Slot is empty.
        Assert.IsTrue(slot.Attach(character1));
        CheckAttached(slot, character1);

        // Slot is destroyed -> character is detached.
        slot.Destroy();
        // Destroy releases the occupant and fires the leave callback, and the slot is still
        // expected to report active and available afterwards.
        CheckDetached(slot, character1);
    }

    [Test]
    public void CharacterReservesTest()
    {
        Character character1 = TestHelper.CreateAllyCharacter("bilbo", 30, 15, 15, 10, false);
        Character character2 = TestHelper.CreateAllyCharacter("frodo", 30, 15, 15, 10, false);
        Vector3 position = new Vector3(0, 0, 0);

        TacticalPointSlot slot = CheckSlotCreation(position, true, ETacticalPointSlotKind.Primary, ETacticalPointSlotPose.Stand);
        // Can set reserve to this slot by character1
        CheckIfReserveFreed(slot);
        // Before any reservation, either character may reserve the slot.
        CheckIfCanReserve(slot, character1);
        CheckIfCanReserve(slot, character2);
        Assert.IsTrue(slot.Reserve(character1));
        // Once character1 holds the reservation, the slot is unavailable in general but still
        // available for character1, and character2 can neither reserve nor attach.
        CheckReserved(slot, character1);
        CheckCannotReserveAndAttach(slot, character2);

        // Cannot set another reserve
        Assert.IsNotTrue(slot.Reserve(character2));
        Assert.IsNotTrue(slot.Attach(character2));

        // The reserving character may attach, and attaching consumes the reservation, so
        // ReservedFor becomes null.
        Assert.IsTrue(slot.Attach(character1));
        CheckIfReserveFreed(slot);
        CheckCannotReserveAndAttach(slot, character2);

        // Try to set a reserve to attached slot
        Assert.IsNotTrue(slot.Reserve(character1));

        // Reserve fails on an occupied slot even for its occupant. After detaching, the slot can
        // be reserved again by either character.
        Assert.IsTrue(slot.Detach(character1));
        CheckIfCanReserve(slot, character1);
        CheckIfCanReserve(slot, character2);

        // Try to set reserve to other slot.
        TacticalPointSlot slot2 = CheckSlotCreation(new Vector3(10, 1, -2), true, ETacticalPointSlotKind.Primary, ETacticalPointSlotPose.Stand);

        CheckIfCanReserve(slot, character2);
        CheckIfCanReserve(slot2, character2);
        // Reserving slot2 leaves the first slot untouched.
        Assert.IsTrue(slot2.Reserve(character2));

        CheckReserved(slot2, character2);

        // The static FreeReservedById releases the reservation using the slot id and the reserving
        // character, after which neither slot holds a reservation.
        Assert.IsTrue(TacticalPointSlot.FreeReservedById(slot2.SlotId, character2));
        CheckIfReserveFreed(slot);
        CheckIfReserveFreed(slot2);
    }

    [Test]
    public void CharacterReserveFreeByHpTest()
    {
        Character character1 = TestHelper.CreateAllyCharacter("bilbo", 30, 15, 15, 10, false);
        Character character2 = TestHelper.CreateAllyCharacter("frodo", 30, 15, 15, 10, false);
        Vector3 position = new Vector3(0, 0, 0);

        TacticalPointSlot slot = CheckSlotCreation(position, true, ETacticalPointSlotKind.Primary, ETacticalPointSlotPose.Stand);

        Assert.IsTrue(slot.Reserve(character1));
        // A reservation is exclusive: the second character's reserve fails while the first one
        // holds it.
        Assert.IsNotTrue(slot.Reserve(character2));
        CheckCannotReserveAndAttach(slot, character2);

        // Character dies - reserve is freed.
        character1.AcceptDamage(character1.Hp, false, Vector3.zero);
        // A reserving character that has died loses its reservation on the next update pass, and
        // the slot is then free for another character.
        slot.UpdateLogic(2);
        CheckIfCanReserve(slot, character2);
        Assert.IsTrue(slot.Reserve(character2));
    }

    /// <summary>
    /// A released reservation means the slot is still active and ReservedFor is null; occupancy is
    /// not checked here.
    /// </summary>
    private static void CheckIfReserveFreed(TacticalPointSlot slot)
    {
        Assert.IsTrue(slot.IsActive);
        Assert.IsNull(slot.ReservedFor);
    }

    /// <summary>
    /// The state seen by an actor when someone else holds the slot, by reservation or by occupancy:
    /// the slot is active but unavailable to this actor and not reserved for it.
    /// </summary>
    private static void CheckCannotReserveAndAttach(TacticalPointSlot slot, IAttachable actor)
    {
        Assert.IsTrue(slot.IsActive);
        Assert.IsNotTrue(slot.IsAvailable);
        Assert.IsNotTrue(slot.IsAvailableFor(actor));
        Assert.IsNotTrue(slot.IsReservedFor(actor));
    }

    /// <summary>
    /// A fully free slot: active and available, with no occupant or reservation, and the actor
    /// attached nowhere (SlotId -1).
    /// </summary>
    private static void CheckIfCanReserve(TacticalPointSlot slot, IAttachable actor)
    {
        Assert.AreEqual(actor.SlotId, -1);
        Assert.IsNull(slot.Attached);
        Assert.IsNull(slot.ReservedFor);
        Assert.IsTrue(slot.IsActive);
        Assert.IsTrue(slot.IsAvailable);
        Assert.IsTrue(slot.IsAvailableFor(actor));
        Assert.IsNotTrue(slot.IsReservedFor(actor));
    }

    /// <summary>
    /// Reserved but not yet occupied: general availability is false, yet both IsAvailableFor and
    /// IsReservedFor are true for the reserving actor.
    /// </summary>
    private static void CheckReserved(TacticalPointSlot slot, IAttachable actor)
    {
        Assert.AreEqual(actor.SlotId, -1);
        Assert.IsNull(slot.Attached);
        Assert.AreEqual(slot.ReservedFor, actor);
        Assert.IsTrue(slot.IsActive);
        Assert.IsNotTrue(slot.IsAvailable);
        Assert.IsTrue(slot.IsAvailableFor(actor));
        Assert.IsTrue(slot.IsReservedFor(actor));
    }

    /// <summary>
    /// Another actor occupies the slot and nothing is reserved. This actor is attached nowhere and
    /// sees the slot as unavailable.
    /// </summary>
    private static void CheckOccupiedByAnother(TacticalPointSlot slot, IAttachable actor)
    {
        Assert.AreEqual(actor.SlotId, -1);
        Assert.AreNotEqual(slot.Attached, actor);
        Assert.IsNull(slot.ReservedFor);
        Assert.IsTrue(slot.IsActive);
        Assert.IsNotTrue(slot.IsAvailable);
        Assert.IsNotTrue(slot.IsAvailableFor(actor));
        Assert.IsNotTrue(slot.IsReservedFor(actor));
    }

    /// <summary>
    /// Precondition check before any attach. The callback fields must be null, so callers clear
    /// them first, and active selects whether the slot is expected to be active and available.
    /// </summary>
    private static void CheckBeforeAttach(TacticalPointSlot slot, IAttachable actor, bool active = true)
    {
        Assert.AreEqual(actor.SlotId, -1);
        Assert.IsNull(_enteredSlot);
        Assert.IsNull(_slotToEnter);
        Assert.IsNull(_leftSlot);
        Assert.IsNull(_slotToLeave);
        Assert.IsNull(slot.Attached);
        Assert.IsNull(slot.ReservedFor);
        Assert.AreEqual(slot.IsActive, active);
        Assert.AreEqual(slot.IsAvailable, active);
        Assert.AreEqual(slot.IsAvailableFor(actor), active);
        Assert.IsNotTrue(slot.IsReservedFor(actor));
        Assert.IsNotTrue(slot.IsAttached(actor));
    }

    /// <summary>
    /// Attached state: the ids match on both sides, any reservation is consumed, the enter callback
    /// saw this slot and actor, and the actor is alive. IsAvailableFor is false even for the
    /// occupant.
    /// </summary>
    private static void CheckAttached(TacticalPointSlot slot, IAttachable actor)
    {
        Assert.AreEqual(actor.SlotId, slot.SlotId);
        Assert.IsNull(slot.ReservedFor);
        Assert.AreEqual(slot.Attached, actor);
        Assert.AreEqual(_enteredSlot, actor);
        Assert.AreEqual(_slotToEnter, slot);
        Assert.IsTrue(slot.IsActive);
        Assert.IsTrue(slot.IsAttached(actor));
        Assert.IsTrue(actor.Hp > 0);
        Assert.IsNotTrue(slot.IsAvailable);
        Assert.IsNotTrue(slot.IsAvailableFor(actor));
        Assert.IsNotTrue(slot.IsReservedFor(actor));
    }

    /// <summary>
    /// Detached state: the actor's SlotId is back to -1, the leave callback saw this slot and
    /// actor, and the slot is active, free and unreserved. The enter fields are not checked, so
    /// they may still hold earlier values.
    /// </summary>
    private static void CheckDetached(TacticalPointSlot slot, IAttachable actor)
    {
        Assert.AreEqual(actor.SlotId, -1);
        Assert.AreEqual(_leftSlot, actor);
        Assert.AreEqual(_slotToLeave, slot);
        Assert.IsNull(slot.Attached);
        Assert.IsNull(slot.ReservedFor);
        Assert.IsTrue(slot.IsActive);
        Assert.IsTrue(slot.IsAvailable);
        Assert.IsTrue(slot.IsAvailableFor(actor));
        Assert.IsNotTrue(slot.IsReservedFor(actor));
    }

    /// <summary>
    /// Resets all four callback records. It is called at setup and also mid-test before any check
    /// that needs fresh callback values.
    /// </summary>
    private void CleanUpVariables()
    {
        _enteredSlot = null;
        _leftSlot = null;
        _slotToEnter = null;
        _slotToLeave = null;
    }
}
