/*
 * NUnit tests for TacticalPointsLibrary and TacticalPointKindIndices, run against a fixed
 * unit-test tactical point database. One group checks the per-difficulty "adjacency" array that
 * TacticalPointKindIndices derives from inclusive global index ranges. Others load a fresh library
 * in each test and check counts per kind (whole and filtered by a difficulty range), that points
 * of a kind are ordered by difficulty, and direct and random URI lookups. Random lookups are
 * checked twice: against a fixed Unity seed, and against a scripted DummyRandom put into the
 * global GameRandom.random, which each test restores at its end. The last test checks that editor
 * index insertion keeps each index once per kind.
 */
#region Imports

#region .NET

using System;
using System.Linq;
using System.Collections.Generic;

#endregion .NET

#region UnityEngine

using UnityEngine;

#endregion UnityEngine

#region NUnit

using NUnit.Framework;

#endregion NUnit

#region Implementation

#region Project





#endregion Project

#endregion Implementation

#endregion Imports

[TestFixture]
public class MiniGameTacticalPointsLibraryTest : BaseTest
{
    #region Static fields

    /// <summary>
    /// Only the count of EGameLevel names is used: every per-difficulty array here holds two slots
    /// per difficulty, so its length is twice this count.
    /// </summary>
    private static readonly string[] DifficultiesNames = Enum.GetNames(typeof(EGameLevel));

    #endregion Static fields

    #region Nested

    /// <summary>
    /// Clears IsInitGame before the base setup runs, so the base setup sees it as false for every
    /// test in this fixture.
    /// </summary>
    [SetUp]
    public override void SetupTest()
    {
        IsInitGame = false;
        base.SetupTest();
    }

    [TearDown]
    public override void FinalizeTest()
    {
        base.FinalizeTest();
    }

    #endregion Nested

    /// <summary>
    /// Resource path of the unit-test library; the count assertions below are tied to the points
    /// stored there.
    /// </summary>
    private const string TacticalPointsDbUnitTestPath = "Database/System/TacticalPoints/Library/UnitTest/UnitTestTPsLibrary";

    private MiniGameDatabaseEntry[] _entires;

    #region Methods

    [Test]
    public void TacticalPointKindIndicesAdjacentDifficulties()
    {
        // The expected array has two slots per difficulty. The first slot holds 2 × the next
        // difficulty that has points; the second holds that difficulty's point count, to − from +
        // 1. Difficulties with no points, and the first slot of the last one, keep the fill
        // values.
        int stepFrom = 2;
        int[] raw = new int[DifficultiesNames.Length * stepFrom];
        // The same array is reused by each case below, so every case refills it with the -1 and 0
        // fill values first; otherwise values from the previous case would leak in.
        raw.FillByIndexMod(-1, stepOffset: 2, stepFrom: 0);
        raw.FillByIndexMod(0, stepOffset: 2, stepFrom: 1);

        // Case 1: ranges 0..5, 10..17 and 21..29 give counts 6, 8 and 9. Difficulty 0 points to
        // slot 2 (difficulty 1) and difficulty 1 to slot 4 (difficulty 2).
        raw[0 * stepFrom + 0] = 1 * stepFrom;  raw[0 * stepFrom + 1] = 6;
        raw[1 * stepFrom + 0] = 2 * stepFrom;  raw[1 * stepFrom + 1] = 8;
        // Difficulty 2 is the last one with points, so only its count is set.
        raw[2 * stepFrom + 1] = 9;
        CheckTacticalPointKindIndicesAdjacentDifficulties(raw, new []{
            new TPDifficulty(difficulty: 0, fromIndex: 0, toIndex: 5),
            new TPDifficulty(difficulty: 1, fromIndex: 10, toIndex: 17),
            new TPDifficulty(difficulty: 2, fromIndex: 21, toIndex: 29),
        });

        raw.FillByIndexMod(-1, stepOffset: 2, stepFrom: 0);
        raw.FillByIndexMod(0, stepOffset: 2, stepFrom: 1);
        // Case 2 has a gap: difficulty 0 links straight to difficulty 9 (slot 18), so this test
        // needs EGameLevel to have at least ten names.
        raw[0 * stepFrom + 0] = 9 * stepFrom;  raw[0 * stepFrom + 1] = 6;
        raw[9 * stepFrom + 1] = 8;
        CheckTacticalPointKindIndicesAdjacentDifficulties(raw, new []{
            new TPDifficulty(difficulty: 0, fromIndex: 0, toIndex: 5),
            new TPDifficulty(difficulty: 9, fromIndex: 10, toIndex: 17),
        });

        raw.FillByIndexMod(-1, stepOffset: 2, stepFrom: 0);
        raw.FillByIndexMod(0, stepOffset: 2, stepFrom: 1);
        raw[0 * stepFrom + 0] = 2 * stepFrom;  raw[0 * stepFrom + 1] = 6;
        raw[2 * stepFrom + 0] = 4 * stepFrom;  raw[2 * stepFrom + 1] = 8;
        raw[4 * stepFrom + 0] = 9 * stepFrom;  raw[4 * stepFrom + 1] = 9;
        // Case 3: range 43..156 gives 156 − 43 + 1 = 114 points at difficulty 9, the last linked
        // difficulty.
        raw[9 * stepFrom + 1] = 114;
        CheckTacticalPointKindIndicesAdjacentDifficulties(raw, new []{
            new TPDifficulty(difficulty: 0, fromIndex: 0, toIndex: 5),
            new TPDifficulty(difficulty: 2, fromIndex: 10, toIndex: 17),
            new TPDifficulty(difficulty: 4, fromIndex: 21, toIndex: 29),
            new TPDifficulty(difficulty: 9, fromIndex: 43, toIndex: 156),
        });

        // Case 4: a single difficulty with points sets only its own count, 17 − 10 + 1 = 8;
        // nothing links to it.
        raw.FillByIndexMod(-1, stepOffset: 2, stepFrom: 0);
        raw.FillByIndexMod(0, stepOffset: 2, stepFrom: 1);
        raw[2 * stepFrom + 1] = 8;
        CheckTacticalPointKindIndicesAdjacentDifficulties(raw, new []{
            new TPDifficulty(difficulty: 2, fromIndex: 10, toIndex: 17),
        });
    }

    /// <summary>
    /// Builds the input for TacticalPointKindIndices as [from, to] pairs indexed by difficulty id,
    /// with -1 for difficulties not listed. It then checks the converted difficultiesAdjacency
    /// field element by element against the expected array.
    /// </summary>
    private static void CheckTacticalPointKindIndicesAdjacentDifficulties(int[] testDifficultyAdjacency, params TPDifficulty[] difficulties)
    {
        // -1 in both slots marks a difficulty that has no points.
        int[] difficultiesAdjacency = new int[DifficultiesNames.Length * 2];
        difficultiesAdjacency.Fill(-1);
        for (int i = 0, iend = difficulties.Length; i < iend; i++)
        {
            TPDifficulty difficulty = difficulties[i];
            int id = difficulty.difficulty;
            difficultiesAdjacency[id * 2] = difficulty.fromIndex;
            difficultiesAdjacency[id * 2 + 1] = difficulty.toIndex;
        }

        // The first constructor argument is passed as null; this check reads back only the
        // converted adjacency array.
        TacticalPointKindIndices kindIndices = new TacticalPointKindIndices(null, difficultiesAdjacency);
        int expectedLength = testDifficultyAdjacency.Length;
        int[] difficultiesIndices = kindIndices.difficultiesAdjacency;
        Assert.AreEqual(expectedLength, difficultiesIndices.Length);
        // The converted array must keep the same two-slots-per-difficulty layout as its input.
        Assert.AreEqual(difficultiesIndices.Length, DifficultiesNames.Length*2);
        for (int i = 0; i < expectedLength; i++)
        {
            Assert.AreEqual(testDifficultyAdjacency[i], difficultiesIndices[i]);
        }
    }

    /// <summary>
    /// One inclusive range of global indices, fromIndex..toIndex, for one difficulty id.
    /// </summary>
    private class TPDifficulty
    {
        public int difficulty;
        public int fromIndex;
        public int toIndex;

        public TPDifficulty(int difficulty, int fromIndex, int toIndex)
        {
            this.difficulty = difficulty;
            this.fromIndex = fromIndex;
            this.toIndex = toIndex;
        }
    }

    /// <summary>
    /// Checks total and per-kind point counts with no difficulty filter.
    /// </summary>
    [Test]
    public void TacticalPointsCount()
    {
        TacticalPointsLibrary libraryInstance = new TacticalPointsLibrary(TacticalPointsDbUnitTestPath);
        // The per-kind counts below, 1 + 21 + 3 + 3 + 0 + 2 + 2 + 2, add up to this total of 34.
        Assert.AreEqual(libraryInstance.Count, 34);
        Assert.AreEqual(libraryInstance.GetTpCountByKind(ETacticalPointKind.None), 1);
        Assert.AreEqual(libraryInstance.GetTpCountByKind(ETacticalPointKind.Shelter), 21);
        Assert.AreEqual(libraryInstance.GetTpCountByKind(ETacticalPointKind.Turret), 3);
        Assert.AreEqual(libraryInstance.GetTpCountByKind(ETacticalPointKind.Hospital), 3);
        Assert.AreEqual(libraryInstance.GetTpCountByKind(ETacticalPointKind.Shed), 0);
        Assert.AreEqual(libraryInstance.GetTpCountByKind(ETacticalPointKind.ShootingPoint), 2);
        Assert.AreEqual(libraryInstance.GetTpCountByKind(ETacticalPointKind.Forge), 2);
        Assert.AreEqual(libraryInstance.GetTpCountByKind(ETacticalPointKind.BoostPoint), 2);
    }

    /// <summary>
    /// Same counts as above, limited to a difficulty range from..to.
    /// </summary>
    [Test]
    public void TacticalPointsCountByDifficulty()
    {
        TacticalPointsLibrary libraryInstance = new TacticalPointsLibrary(TacticalPointsDbUnitTestPath);

        Assert.AreEqual(libraryInstance.Count, 34);
        int from = 0;
        int to = 0;
        Assert.AreEqual(libraryInstance.GetTpCountByKind(ETacticalPointKind.None, from, to), 1);
        from = 1;
        Assert.AreEqual(libraryInstance.GetTpCountByKind(ETacticalPointKind.None, from, to), 0);

        // range from 0 to the last difficulty (must be correspondent to non difficulty query) (0 == difficulty._Low_)
        from = 0;
        // The last difficulty index is name count − 1, so this test assumes EGameLevel values run
        // 0..N−1.
        to = DifficultiesNames.Length - 1;
        Assert.AreEqual(libraryInstance.GetTpCountByKind(ETacticalPointKind.Shelter, from, to), 21);

        // range from 0 to 0 (0 == difficulty._Low_)
        from = 0;
        to = 0;
        Assert.AreEqual(libraryInstance.GetTpCountByKind(ETacticalPointKind.Shelter, from, to), 17);

        // range from 1 to 0 (1 != difficulty._Low_)
        from = 1;
        // The 17 shelters at difficulty 0 plus the 4 asserted here add up to the 21 shelters in
        // total.
        to = 0;
        Assert.AreEqual(libraryInstance.GetTpCountByKind(ETacticalPointKind.Shelter, from, to), 4);

        // range from 2 to 3 (other difficulties)
        from = 2;
        to = 3;
        Assert.AreEqual(libraryInstance.GetTpCountByKind(ETacticalPointKind.Shelter, from, to), 3);
    
        // count other difficulty kind
        from = 0;
        to = 1;
        Assert.AreEqual(libraryInstance.GetTpCountByKind(ETacticalPointKind.Turret, from, to), 3);
        Assert.AreEqual(libraryInstance.GetTpCountByKind(ETacticalPointKind.Hospital, from, to), 3);
        Assert.AreEqual(libraryInstance.GetTpCountByKind(ETacticalPointKind.Shed, from, to), 0);
        Assert.AreEqual(libraryInstance.GetTpCountByKind(ETacticalPointKind.ShootingPoint, from, to), 2);
        Assert.AreEqual(libraryInstance.GetTpCountByKind(ETacticalPointKind.Forge, from, to), 2);
        Assert.AreEqual(libraryInstance.GetTpCountByKind(ETacticalPointKind.BoostPoint, from, to), 2);

        from = 2;
        to = 3;
        Assert.AreEqual(libraryInstance.GetTpCountByKind(ETacticalPointKind.Hospital, from, to), 0);

        // Here to is still 3, so from is greater than to.
        from = 4;
        Assert.AreEqual(libraryInstance.GetTpCountByKind(ETacticalPointKind.Turret, from, to), 0);
    }

    /// <summary>
    /// For each kind, checks three rules. The library's j-th point of that kind has the j-th
    /// smallest difficulty. Its global index lies inside its difficulty's [from, to] interval.
    /// Every difficulty with no points of that kind has the interval -1, -1.
    /// </summary>
    [Test]
    public void TacticalPointsCorrectSortOderByDifficultyAndInterval()
    {
        Type type = typeof(ETacticalPointKind);
        string[] names = Enum.GetNames(type);

        TacticalPointsLibrary libraryInstance = new TacticalPointsLibrary(TacticalPointsDbUnitTestPath);
        EGameLevel[] difficulties = Enum.GetValues(typeof (EGameLevel)).Cast<EGameLevel>().ToArray();
        // The loop stops before the last kind name.
        for (int i = 0, iend = names.Length - 1; i < iend; i++)
        {
            ETacticalPointKind kind = (ETacticalPointKind) Enum.Parse(type, names[i]);
            // Reference order: the difficulties of this kind's points, sorted ascending, computed
            // from the raw URIs without using the library's sorting.
            int[] trueDifficulties = CollectDifficultiesForKind(libraryInstance, kind);

            // Two slots per difficulty, read as intervals[2 × difficulty] and intervals[2 ×
            // difficulty + 1]; the parsed difficulty value is used directly as the index.
            int[] intervals = libraryInstance.GetDifficultiesIndicesOfKind(kind);
                
            List<EGameLevel> diffList = new List<EGameLevel>(difficulties);
            int tpCount = libraryInstance.GetTpCountByKind(kind);
            for (int j = 0; j < tpCount; j++ )
            {
                string tpUri = libraryInstance.GetTpUriOfKindAt(kind, j);
                int difficulty = TacticalPoint.Factory.Instance.GetContextFromUri(tpUri).difficulty;

                int difficultyIndex = difficulty;
                int fromIndex = intervals[2*difficultyIndex];
                int toIndex = intervals[2*difficultyIndex + 1];
                    
                // Each difficulty seen among the points is crossed off, so what is left in
                // diffList are difficulties with no points of this kind.
                if (diffList.Contains((EGameLevel)difficultyIndex))
                {
                    diffList.Remove((EGameLevel)difficultyIndex);
                }

                int index = libraryInstance.GetTpGlobalIndexOfKind(kind, j);
                Assert.AreEqual(trueDifficulties[j], difficulty);
                Assert.IsTrue(fromIndex <= index && index <= toIndex);
            }

            // Leftover difficulties must report -1 for both ends.
            for (int j = 0, jend = diffList.Count; j < jend; j++)
            {
                int difficultyIndex = (int) diffList[j];
                int fromIndex = intervals[2*difficultyIndex];
                int toIndex = intervals[2*difficultyIndex + 1];

                Assert.AreEqual(fromIndex, -1);
                Assert.AreEqual(toIndex, -1);
            }
        }
    }

    /// <summary>
    /// Returns the difficulty of each point of the kind, parsed from its URI, sorted ascending.
    /// Only the difficulties are returned; the indices are not.
    /// </summary>
    private static int[] CollectDifficultiesForKind(TacticalPointsLibrary library, ETacticalPointKind kind)
    {
        string[] uris = library.GetURIs();
        int[] indices = library.GetIndicesOfKind(kind);

        // OrderBy is stable, so points with equal difficulty keep their order from
        // GetIndicesOfKind.
        return indices.Select(index => new { index, difficulty = TacticalPoint.Factory.Instance.GetContextFromUri(uris[index]).difficulty }).OrderBy(a => a.difficulty).Select(a => a.difficulty).ToArray();
    }

    /// <summary>
    /// Compares GetTpUriOfKindAt with a linear scan over all URIs.
    /// </summary>
    [Test]
    public void TacticalPointsGettingOfKind()
    {
        TacticalPointsLibrary libraryInstance = new TacticalPointsLibrary(TacticalPointsDbUnitTestPath);

        // Getting TP or null nonrandomly
        CheckUrisByKindAndIndex(libraryInstance, ETacticalPointKind.Shelter, 19);
        CheckUrisByKindAndIndex(libraryInstance, ETacticalPointKind.Shelter, 16);
        CheckUrisByKindAndIndex(libraryInstance, ETacticalPointKind.Hospital, 0);
        CheckUrisByKindAndIndex(libraryInstance, ETacticalPointKind.Turret, 2);
        // Forge has 2 points and Shed has none, so index 5 for Forge and index 0 for Shed are both
        // expected to give null.
        CheckUrisByKindAndIndex(libraryInstance, ETacticalPointKind.Forge, 5, true);
        CheckUrisByKindAndIndex(libraryInstance, ETacticalPointKind.Shed, 0, true);
    }

    /// <summary>
    /// When isNull is set, the expected value is null and the reference scan is not run.
    /// </summary>
    private static void CheckUrisByKindAndIndex(TacticalPointsLibrary library, ETacticalPointKind kind, int index, bool isNull = false)
    {
        Assert.IsTrue(library.GetTpUriOfKindAt(kind, index) == (isNull ? null : GetTPUriOfKindByIndex(library, kind, index)));
    }

    /// <summary>
    /// Finds the first URI whose model has the kind, then returns the URI index positions after it.
    /// This assumes all points of one kind sit next to each other in GetURIs order.
    /// </summary>
    private static string GetTPUriOfKindByIndex(TacticalPointsLibrary library, ETacticalPointKind kind, int index)
    {
        string[] uris = library.GetURIs();
        for (int i = 0, iend = uris.Length; i < iend; i++)
        {
            string uri = uris[i];
            TacticalPoint model = TacticalPoint.Factory.Instance.CreateModelFromUri(uri);
            if (model.Kind.Equals(kind))
            {
                return uris[i + index];
            }
        }

        // Returned when no URI has the kind.
        return string.Empty;
    }

    /// <summary>
    /// Reference lookup with a difficulty filter: the count comes from the library, and the URI is
    /// taken at offset index from the start of difficulty from's interval.
    /// </summary>
    private static string GetTPUriOfKindByIndex(TacticalPointsLibrary library, ETacticalPointKind kind, int index, int from, int to)
    {
        int[] intervals;
        int[] adjacencies;
        int count = library.GetTpCountByKind(kind, @from, to, out intervals, out adjacencies);
        string[] uris = library.GetURIs();
        
        // Example: if intervals[from × 2] is 10 and index is 1, the URI at global index 11 is
        // returned. An index at or beyond the count gives null.
        return count <= index ? null : uris[intervals[from * 2] + index];
    }

    /// <summary>
    /// Checks random picks by kind twice: first that consecutive picks differ or match as expected,
    /// then that a scripted generator selects the matching ordinal.
    /// </summary>
    [Test]
    public void TacticalPointsGettingRandomOfKind()
    {
        // The fixed seed keeps the draws behind the equality checks below the same from run to
        // run.
        UnityEngine.Random.seed = 34348390;
        TacticalPointsLibrary libraryInstance = new TacticalPointsLibrary(TacticalPointsDbUnitTestPath);
        // Getting random TPs or null

        // shelter * 1 * {-} -> {base chance}
        string tpUri = GetRandomUriAndCheckWithOld(libraryInstance, ETacticalPointKind.Shelter, string.Empty);
        // shelter * 1 * {old} -> {mix chance}
        tpUri = GetRandomUriAndCheckWithOld(libraryInstance, ETacticalPointKind.Shelter, tpUri);
        // boostpoint * 1 * {old} -> {base chanc}
        tpUri = GetRandomUriAndCheckWithOld(libraryInstance, ETacticalPointKind.BoostPoint, tpUri);
        // boostpoint * 1 * {old} -> {mix chanc}
        tpUri = GetRandomUriAndCheckWithOld(libraryInstance, ETacticalPointKind.BoostPoint, tpUri);
        // none * 1 * {old} -> {base chanc}
        tpUri = GetRandomUriAndCheckWithOld(libraryInstance, ETacticalPointKind.None, tpUri);
        // none * 1 * {old} -> {base chanc}
        tpUri = GetRandomUriAndCheckWithOld(libraryInstance, ETacticalPointKind.None, tpUri, false);
        // none (amount = 0) -> null
        tpUri = GetRandomUriAndCheckWithOld(libraryInstance, ETacticalPointKind.Shed, null, false, false);

        // replace random
        BaseRandom oldRandom = GameRandom.random;
        float firstRandom = 1f;
        float secondRandom = 2f;
        // DummyRandom supplies 1 and then 2. Each is cast to int and used as the expected ordinal
        // within the kind: Shelter #1, then Turret #2.
        GameRandom.random = new DummyRandom(new[] { firstRandom, secondRandom }, 7);

        ETacticalPointKind kind = ETacticalPointKind.Shelter;
        Assert.AreEqual(libraryInstance.GetRandomTpUriOfKind(kind), GetTPUriOfKindByIndex(libraryInstance, kind, (int)firstRandom));
        kind = ETacticalPointKind.Turret;
        Assert.AreEqual(libraryInstance.GetRandomTpUriOfKind(kind), GetTPUriOfKindByIndex(libraryInstance, kind, (int)secondRandom));

        // Restores the global generator so later tests use the original one.
        GameRandom.random = oldRandom;
    }

    /// <summary>
    /// Draws a random URI of the kind and optionally checks that its model has that kind.
    /// checkCreation must be false when a null result is expected.
    /// </summary>
    private static string GetRandomUriAndCheckWithOld(TacticalPointsLibrary library, ETacticalPointKind kind, string oldUri, bool shouldNotBeEqual = true, bool checkCreation = true)
    {
        string tpUri = library.GetRandomTpUriOfKind(kind);
        if (checkCreation)
        {
            Assert.AreEqual(TacticalPoint.Factory.Instance.CreateModelFromUri(tpUri).Kind, kind);
        }

        // == binds tighter than ^, so this reads (tpUri == oldUri) ^ shouldNotBeEqual. It requires
        // a different URI when shouldNotBeEqual is true and the same one when false. None has a
        // single point, so its second pick passes false; Shed has none, so null is compared with
        // null.
        Assert.IsTrue(tpUri == oldUri ^ shouldNotBeEqual);

        return tpUri;
    }

    /// <summary>
    /// Same sequence as the unfiltered random test, but each pick must also have a difficulty
    /// inside from..to.
    /// </summary>
    [Test]
    public void TacticalPointsGettingRandomOfKindWithDifficutlty()
    {
        UnityEngine.Random.seed = 34348390;
        TacticalPointsLibrary libraryInstance = new TacticalPointsLibrary(TacticalPointsDbUnitTestPath);

        int from = 0;
        int to = 0;
        string tpUri = GetRandomUriAndCheckWithOld(libraryInstance, ETacticalPointKind.Shelter, from, to, string.Empty);
        // shelter * 1 * {old} -> {mix chance}
        tpUri = GetRandomUriAndCheckWithOld(libraryInstance, ETacticalPointKind.Shelter, from, to, tpUri);
        // boostpoint * 1 * {old} -> {base chanc}
        tpUri = GetRandomUriAndCheckWithOld(libraryInstance, ETacticalPointKind.BoostPoint, from, to, tpUri);
        // boostpoint * 1 * {old} -> {mix chanc}
        tpUri = GetRandomUriAndCheckWithOld(libraryInstance, ETacticalPointKind.BoostPoint, from, to, tpUri);

        from = 0;
        to = 0;
        tpUri = GetRandomUriAndCheckWithOld(libraryInstance, ETacticalPointKind.Shelter, from, to, tpUri);
        // shelter * 1 * {old} -> {mix chance}
        tpUri = GetRandomUriAndCheckWithOld(libraryInstance, ETacticalPointKind.Shelter, from, to, tpUri);
        // boostpoint * 1 * {old} -> {base chanc}
        tpUri = GetRandomUriAndCheckWithOld(libraryInstance, ETacticalPointKind.BoostPoint, from, to, tpUri);
        // boostpoint * 1 * {old} -> {mix chanc}
        tpUri = GetRandomUriAndCheckWithOld(libraryInstance, ETacticalPointKind.BoostPoint, from, to, tpUri);

        // The 3 shelters in difficulties 2..3 allow two consecutive picks that differ.
        from = 2;
        to = 3;
        tpUri = GetRandomUriAndCheckWithOld(libraryInstance, ETacticalPointKind.Shelter, from, to, tpUri);
        tpUri = GetRandomUriAndCheckWithOld(libraryInstance, ETacticalPointKind.Shelter, from, to, tpUri);

        from = 0;
        to = 1;
        tpUri = GetRandomUriAndCheckWithOld(libraryInstance, ETacticalPointKind.Shelter, from, to, tpUri);
        tpUri = GetRandomUriAndCheckWithOld(libraryInstance, ETacticalPointKind.Shelter, from, to, tpUri);

        tpUri = GetRandomUriAndCheckWithOld(libraryInstance, ETacticalPointKind.BoostPoint, from, to, tpUri);
        tpUri = GetRandomUriAndCheckWithOld(libraryInstance, ETacticalPointKind.BoostPoint, from, to, tpUri);

        // none * 1 * {old} -> {mix chanc}
        tpUri = GetRandomUriAndCheckWithOld(libraryInstance, ETacticalPointKind.None, from, to, tpUri);
        // none * 1 * {old} -> {base chanc}
        tpUri = GetRandomUriAndCheckWithOld(libraryInstance, ETacticalPointKind.None, from, to, tpUri, false);
        // none (amount = 0) -> null
        tpUri = GetRandomUriAndCheckWithOld(libraryInstance, ETacticalPointKind.Shed, from, to, null, false, false);

        // replace random
        BaseRandom oldRandom = GameRandom.random;
        float firstRandom = 1f;
        float secondRandom = 2f;
        float thirdRandom = 2f;
        // Scripted draws 1, 2, 2 are used in that order by the three filtered picks below.
        GameRandom.random = new DummyRandom(new[] { firstRandom, secondRandom, thirdRandom }, 7);

        from = 2;
        to = 3;
        ETacticalPointKind kind = ETacticalPointKind.Shelter;
        Assert.AreEqual(libraryInstance.GetRandomTpUriOfKind(kind, from, to), GetTPUriOfKindByIndex(libraryInstance, kind, (int)firstRandom, from, to));
        kind = ETacticalPointKind.Turret;
        // Compared with == rather than AreEqual; both sides may be null when the kind has too few
        // points in the range.
        Assert.IsTrue(libraryInstance.GetRandomTpUriOfKind(kind, from, to) == GetTPUriOfKindByIndex(libraryInstance, kind, (int)secondRandom, from, to));

        from = 0;
        to = 0;
        Assert.AreEqual(libraryInstance.GetRandomTpUriOfKind(kind, from, to), GetTPUriOfKindByIndex(libraryInstance, kind, (int)thirdRandom, from, to));

        GameRandom.random = oldRandom;
    }

    /// <summary>
    /// Filtered version of the helper above, which also requires from &lt;= model.Difficulty &lt;=
    /// to.
    /// </summary>
    private static string GetRandomUriAndCheckWithOld(TacticalPointsLibrary library, ETacticalPointKind kind, int from, int to, string oldUri, bool shouldNotBeEqual = true, bool checkCreation = true)
    {
        string tpUri = library.GetRandomTpUriOfKind(kind, from, to);
        if (checkCreation)
        {
            TacticalPoint model = TacticalPoint.Factory.Instance.CreateModelFromUri(tpUri);
            Assert.AreEqual(model.Kind, kind);
            int difficulty = model.Difficulty;
            Assert.IsTrue(from <= difficulty && difficulty <= to);
        }

        Assert.IsTrue(tpUri == oldUri ^ shouldNotBeEqual);

        return tpUri;
    }

    /// <summary>
    /// Builds the editor's per-kind index lists through InsertIndicesForTacticalPoint. In parallel
    /// it builds the expected lists by hand, in insertion order, then compares the two.
    /// </summary>
    [Test]
    public void EditorTacticalPointsIndexationTest()
    {
        int tpTypesCount = Enum.GetNames(typeof(ETacticalPointKind)).Length;
        List<int>[] editor = new List<int>[tpTypesCount];
        List<int>[] library = new List<int>[tpTypesCount];
        TacticalPointContext tpContext;
        TacticalPoint tp;

        // Shelter without avaiable slots
        tp = TestHelper.CreateDefaultTacticalPoint(out tpContext);
        List<int> tpLibraryList = library[tp.KindIndex] = new List<int>();
        int tpKindIndexInGame = 0;
        // Inserting the same index twice must still leave a single copy in that kind's list.
        AddTpCheckIndexIsPresentOnlyOnce(tp, tpKindIndexInGame, editor);
        AddTpCheckIndexIsPresentOnlyOnce(tp, tpKindIndexInGame, editor);
        tpLibraryList.Add(tpKindIndexInGame);

        // Second shelter
        tpKindIndexInGame = 10;
        tp = TestHelper.CreateDefaultTacticalPoint(out tpContext);
        AddTpCheckIndexIsPresentOnlyOnce(tp, tpKindIndexInGame, editor);
        AddTpCheckIndexIsPresentOnlyOnce(tp, tpKindIndexInGame, editor);
        tpLibraryList.Add(tpKindIndexInGame);

        // Turret
        tp = TestHelper.CreateTurretTacticalPoint(out tpContext);
        tpKindIndexInGame = 5;
        tpLibraryList = library[tp.KindIndex] = new List<int>();
        AddTpCheckIndexIsPresentOnlyOnce(tp, tpKindIndexInGame, editor);
        tpLibraryList.Add(tpKindIndexInGame);

        // Shelter with capacity = 1
        tp = TestHelper.CreateShelterTacticalPoint(out tpContext);
        // Assigning a fresh list here replaces any expected list already stored at this kind slot.
        tpLibraryList = library[tp.KindIndex] = new List<int>();
        tpKindIndexInGame = 5;
        AddTpCheckIndexIsPresentOnlyOnce(tp, 5, editor);
        tpLibraryList.Add(tpKindIndexInGame);

        // Multiple indices for one TP
        tpKindIndexInGame = 7;
        AddTpCheckIndexIsPresentOnlyOnce(tp, 7, editor);
        tpLibraryList.Add(tpKindIndexInGame);

        // Forth TP, shelter (second slot)
        tp = TestHelper.CreateShelterTacticalPoint(out tpContext);
        tpKindIndexInGame = 10;
        AddTpCheckIndexIsPresentOnlyOnce(tp, 10, editor);
        tpLibraryList.Add(tpKindIndexInGame);

        // Fith TP, shelter(second slot)
        tp = TestHelper.CreateShelterTacticalPoint(out tpContext);
        tpKindIndexInGame = 1;
        AddTpCheckIndexIsPresentOnlyOnce(tp, 1, editor);
        tpLibraryList.Add(tpKindIndexInGame);

        // Kinds never inserted must stay null in both arrays, and every list must match in order.
        CheckLists(library, editor);
    }

    /// <summary>
    /// Slot-by-slot comparison. A null expected list requires a null actual list, and non-null
    /// lists must have equal length and equal elements in order.
    /// </summary>
    private static void CheckLists(List<int>[] src, List<int>[] dst)
    {
        int length = src.Length;
        Assert.AreEqual(length, dst.Length);
        for (int i = 0; i < length; i++)
        {
            List<int> srcList = src[i];
            List<int> dstList = dst[i];

            if (srcList == null)
            {
                Assert.IsTrue(srcList == dstList);
                continue;
            }
            
            int localLength = srcList.Count;
            Assert.AreEqual(localLength, dstList.Count);
            for (int j = 0; j < localLength; j++)
            {
                Assert.AreEqual(srcList[j], dstList[j]);
            }
        }
    }

    /// <summary>
    /// Inserts index for the point's kind, then asserts that the kind's list exists, is not empty
    /// and holds index exactly once.
    /// </summary>
    private static void AddTpCheckIndexIsPresentOnlyOnce(TacticalPoint tp, int index, List<int>[] list)
    {
        TacticalPointsLibrary.InsertIndicesForTacticalPoint(tp, index, list);
        List<int> tpKindList = list[tp.KindIndex];
        Assert.IsTrue(tpKindList != null && tpKindList.Count > 0);
        // FindAll counts every copy, so a duplicate insertion fails the count of 1.
        List<int> elements = tpKindList.FindAll(x => x == index);
        Assert.AreEqual(elements.Count, 1);
        Assert.AreEqual(elements[0], index);
    }

    #endregion Methods
}
