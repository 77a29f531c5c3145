/*
 * Tests a mini-game tactical point generator: it checks rule loading, level selection, initial
 * filtering of waypoint nodes and the tactical point items it produces. Rules come either from a
 * database asset path or from in-memory rules built by CreateDefaultRules, which packs them
 * through GenerateMiniGameRulesList. Waypoint nodes and zones come from CreateInitialData, which
 * uses a fixed table of 11 nodes and 6 zones. Each scenario calls SetInitialData on the generator
 * and then reads either the intermediate lists or GenerateTacticalPointItems. Random draws are
 * scripted by swapping the global GameRandom.random for a DummyRandom with a preset sequence, and
 * each test that swaps it puts the original back at its end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;

[TestFixture]
public class MiniGameTacticalPointsGenerationTestEx : BaseTest
{
	/// <summary>
	/// Rules asset that the generator loads by path. GeneratorStatistics and LevelSelectionRules
	/// expect it to hold 9 levels, of which levels 0, 1, 2, 3 and 8 are valid.
	/// </summary>
	private const string MiniGameRulesUnitTestPath = "Database/System/Levels/MiniGameGenerationRules/UnitTest/GenerationRulesUnitTestV02";
	/// <summary>
	/// Tactical points library asset. Generated items take their URIs from it, through
	/// GetTpUriOfKindAt or GetRandomTpUriOfKind in the expected results.
	/// </summary>
	private const string TacticalPointsDbUnitTestPath = "Database/System/TacticalPoints/Library/UnitTest/UnitTestTPsLibrary";

	private const int RulesKindOffset = 1;

	/// <summary>
	/// Describes one waypoint node to build. An empty instance becomes a node with no tactical
	/// point context, so ApplyNodesToZones leaves it out of every zone.
	/// </summary>
	private class WaypointInitData
	{
		/// <summary>
		/// Chooses between CreateEmptyNode and CreateSimpleWaypointNode in CreateSimpleListOfNodes;
		/// only the parameterless constructor sets it true.
		/// </summary>
		public bool isEmpty;
		public string uri;
		public bool isGenerated;
		/// <summary>
		/// In the filtering tests, a node is missing from the expected lists while its fromLevel is
		/// above the player level. For example, node 1 (fromLevel 1) is absent at level 0 and
		/// present at level 2.
		/// </summary>
		public int fromLevel;
		/// <summary>
		/// Index into the zones array, not a zone kind. ApplyNodesToZones looks the zone up as
		/// zones[zoneId], so it must be below the number of zones created.
		/// </summary>
		public int zoneId;
		public bool disableTPKindsEnabled;
		/// <summary>
		/// Flags indexed by MiniGameGenerationHelper.ToIndex; DisabledTpKindsArray builds them.
		/// They only take part together with disableTPKindsEnabled.
		/// </summary>
		public bool[] disabledTPKinds;

		public WaypointInitData(string uri, bool isGenerated, int fromLevel, int zoneId, 
			bool disableTPKindsEnabled = false, bool[] disabledTPKinds = null)
		{
			this.uri = uri;
			this.isGenerated = isGenerated;
			this.fromLevel = fromLevel;
			this.zoneId = zoneId;
			this.disableTPKindsEnabled = disableTPKindsEnabled;
			this.disabledTPKinds = disabledTPKinds;
			isEmpty = false;
		}

		/// <summary>
		/// Empty marker. The other fields keep their defaults and are never read, because isEmpty
		/// routes the entry to CreateEmptyNode.
		/// </summary>
		public WaypointInitData()
		{
			isEmpty = true;
		}
	}

	public MiniGameTacticalPointsGenerationTestEx()
	{
	}

	/// <summary>
	/// IsInitGame is cleared before base.SetupTest is called, so anything the base setup checks
	/// against it already sees false.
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

	[Test]
	public void GeneratorStatistics()
	{
		// Use:
		// level: 0
		// shelter generated: 13 + 14 = 27
		// turret generated: 7 + 8 = 15
		// hospital generated: 3 + 0 = 3
		int[] lev0GenVals = { 27, 15, 3 };
		// level: 1
		int[] lev1GenVals = { 52, 28, 7, 4 };
		// level: 2
		// s 26+26+5+4=61, t 12+6+9+7=34, h 3+3+3+1=10, b 0+0+1+10=11
		int[] lev2GenVals = { 61, 34, 10, 11 };
		// level: 3
		// s 25+26+9+9=69, t 5+5+9+13=32, h 4+6+4+3=17, b 0+0+6+18=24, f 0+0+0+17=17
		int[] lev3GenVals = { 69, 32, 17, 24, 17 };
		// The per-level totals are joined in order: level 0's three values, then level 1's four,
		// level 2's four and level 3's five. The DummyRandom hands them out as the generator's
		// random draws. The assertions below expect level 0's fills to equal lev0GenVals, level
		// 1's to equal lev1GenVals and so on.
		float[] generationSequence = 
		{
			lev0GenVals[0], lev0GenVals[1], lev0GenVals[2],
			lev1GenVals[0], lev1GenVals[1], lev1GenVals[2], lev1GenVals[3],
			lev2GenVals[0], lev2GenVals[1], lev2GenVals[2], lev2GenVals[3],
			lev3GenVals[0], lev3GenVals[1], lev3GenVals[2], lev3GenVals[3], lev3GenVals[4]
		};
		// The global random source is replaced, so it is saved first and restored at the end of
		// the test.
		BaseRandom originalRandom = GameRandom.random;
		GameRandom.random = new DummyRandom(generationSequence);
		
		// Test GeneratorManager initialization
		var generator = new MiniGameTacticalPointsGeneratorEx(MiniGameRulesUnitTestPath);
		// expected results: 5 of 9 tested successfully
		Assert.AreEqual(generator.ValidLevelsCount, 5);
		// Of the 9 levels in the asset, 5 pass validation; ValidLevelsIndices must list them in
		// ascending order, compared element by element.
		Assert.AreEqual(generator.TotalLevelsCount, 9);
		int[] levelsToCheck = { 0, 1, 2, 3, 8 }; // {0, 1, 2, 3, 8} for test data
		Assert.IsTrue(ArrayHelper.IsEqualTo(levelsToCheck, generator.ValidLevelsIndices));
		
		// Test initial generation statistics
		{
			ETacticalPointKind[] kinds = { ETacticalPointKind.Shelter, ETacticalPointKind.Turret, ETacticalPointKind.Hospital };
			// Holds from/to pairs, one per kind in kinds order: Shelter 25..30, Turret 10..20,
			// Hospital 0..5. minMaxDifficultyLevels is laid out the same way, and setLevelZones
			// holds three zones per kind.
			int[] initialPercentages = { 25, 30, 10, 20, 0, 5 };
			int[] minMaxDifficultyLevels = { 0, 1, 0, 0, 0, 0 };
			EMiniGameZoneKind[] setLevelZones = 
			{
				EMiniGameZoneKind.Close, EMiniGameZoneKind.Middle, EMiniGameZoneKind.None,
				EMiniGameZoneKind.Middle, EMiniGameZoneKind.None, EMiniGameZoneKind.None,
				EMiniGameZoneKind.Distant, EMiniGameZoneKind.None, EMiniGameZoneKind.None
			};
			CheckGenerationStatistics(generator, 0, kinds, lev0GenVals, initialPercentages, minMaxDifficultyLevels, setLevelZones);
		}
		{
			ETacticalPointKind[] kinds = 
			{
				ETacticalPointKind.Shelter, ETacticalPointKind.Turret, ETacticalPointKind.Hospital, ETacticalPointKind.BoostPoint
			};
			// Level 1 pairs: Shelter 50..60, Turret 20..30, Hospital 5..10, BoostPoint 0..10. The
			// difficulty pairs are 2..3, 1..2, 0..0 and 0..1.
			int[] initialPercentages = { 50, 60, 20, 30, 5, 10, 0, 10 };
			int[] minMaxDifficultyLevels = { 2, 3, 1, 2, 0, 0, 0, 1 };
			EMiniGameZoneKind[] setLevelZones = 
			{
				EMiniGameZoneKind.Close, EMiniGameZoneKind.Middle, EMiniGameZoneKind.None,
				EMiniGameZoneKind.Middle, EMiniGameZoneKind.Distant, EMiniGameZoneKind.None,
				EMiniGameZoneKind.Distant, EMiniGameZoneKind.None, EMiniGameZoneKind.None,
				EMiniGameZoneKind.Close, EMiniGameZoneKind.Middle, EMiniGameZoneKind.None
			};
			CheckGenerationStatistics(generator, 1, kinds, lev1GenVals, initialPercentages, minMaxDifficultyLevels, setLevelZones);
		}
		{
			ETacticalPointKind[] kinds =
			{
				ETacticalPointKind.Shelter, ETacticalPointKind.Turret, ETacticalPointKind.BoostPoint, ETacticalPointKind.Forge
			};
			// Level 2 uses Shelter, Turret, BoostPoint and Forge. Hospital is not listed here, so
			// the checker expects all of its values to be zero with None zones on this level.
			int[] initialPercentages = { 55, 65, 25, 35, 10, 15, 5, 15 };
			int[] minMaxDifficultyLevels = { 3, 5, 2, 3, 1, 2, 0, 1 };
			EMiniGameZoneKind[] setLevelZones = 
			{
				EMiniGameZoneKind.Close, EMiniGameZoneKind.Middle, EMiniGameZoneKind.None,
				EMiniGameZoneKind.Middle, EMiniGameZoneKind.Distant, EMiniGameZoneKind.None,
				EMiniGameZoneKind.Close, EMiniGameZoneKind.Middle, EMiniGameZoneKind.None,
				EMiniGameZoneKind.Distant, EMiniGameZoneKind.Middle, EMiniGameZoneKind.Close
			};
			CheckGenerationStatistics(generator, 2, kinds, lev2GenVals, initialPercentages, minMaxDifficultyLevels, setLevelZones);
		}
		{
			// empty level
			CheckGenerationStatistics(generator, 3, null, null, null, null, null);
		}

		// Builds one level (level 0) holding a zero-filled rule for each kind. Only the Shelter
		// rule is then set to fill 100..100 across all three zones.
		MiniGameGenerationRule[] miniGameRules = CreateDefaultRules(1); // one level
		Assert.AreEqual(miniGameRules.Length, 1); // +/- internal check for the length
		MiniGameGenerationRule lev0DefRule = miniGameRules[0];
		Assert.AreEqual(lev0DefRule.level, 0);
		TacticalPointGenerationRule lev0DefRuleShelter = lev0DefRule.tacticalPointRules[0];
		Assert.AreEqual(lev0DefRuleShelter.kind, ETacticalPointKind.Shelter);
		lev0DefRuleShelter.fillFrom = 100;
		lev0DefRuleShelter.fillTo = 100;
		lev0DefRuleShelter.SetZones(CreateZonesSequence(EMiniGameZoneKind.Close, EMiniGameZoneKind.Middle, EMiniGameZoneKind.Distant));
		
		// Tac. points library to be set on the generator
		TacticalPointsLibrary tacticalPointsLibrary = new TacticalPointsLibrary(TacticalPointsDbUnitTestPath);
		
		// Test generator initialization
		generator = new MiniGameTacticalPointsGeneratorEx(miniGameRules);
		// A generator built from in-memory rules starts with Exact selection and no library until
		// one is assigned.
		Assert.AreEqual(generator.LevelSelectionKind, ELevelSelectionKind.Exact);
		Assert.IsTrue(generator.Library == null);
		generator.Library = tacticalPointsLibrary;
		Assert.AreEqual(generator.Library, tacticalPointsLibrary);
		
		// Let's do some generation . . .

		CheckGenerationStatistics(generator, 0, 
			new[] { ETacticalPointKind.Shelter }, 
			new[] { 100 }, 
			new[] { 100, 100 }, 
			new[] { 0, 0 }, 
			new[] { EMiniGameZoneKind.Close, EMiniGameZoneKind.Middle, EMiniGameZoneKind.Distant }
		);
		
		// Restore current random object
		GameRandom.random = originalRandom;
	}

	/// <summary>
	/// Checks each listed kind against parallel arrays with strides 1, 2 and 3. For i = 1, it reads
	/// generatedFill[1], fillFromTo[2] and [3], levelFromTo[2] and [3], and zonesFromTo[3..5].
	/// Every kind not listed must report zero values and None zones. A null kinds array checks that
	/// all kinds are empty.
	/// </summary>
	private static void CheckGenerationStatistics(MiniGameTacticalPointsGeneratorEx generator, 
			int level, ETacticalPointKind[] kinds, int[] generatedFill, 
			int[] fillFromTo, int[] levelFromTo, EMiniGameZoneKind[] zonesFromTo)
		{
			// The cast to int[] requires ETacticalPointKind to have int as its underlying type.
			// The list starts with every member value, sorted by value, and each listed kind is
			// removed from it.
			List<int> tpKindsList = new List<int>((int[])Enum.GetValues(typeof(ETacticalPointKind)));
			int numOfKinds = kinds == null ? 0 : kinds.Length;
			for (int i = 0; i < numOfKinds; ++i)
			{
				ETacticalPointKind currKind = kinds[i];
				// List.Remove drops only the first match. If a kind is listed twice, it is still
				// asserted twice but removed once.
				tpKindsList.Remove((int) currKind);
				Assert.AreEqual(generator.GetGeneratedFill(level, currKind), generatedFill[i]);
				Assert.AreEqual(generator.GetInitialFillFrom(level, currKind), fillFromTo[2 * i]);
				Assert.AreEqual(generator.GetInitialFillTo(level, currKind), fillFromTo[2 * i + 1]);
				Assert.AreEqual(generator.GetDifficultyLevelFrom(level, currKind), levelFromTo[2 * i]);
				Assert.AreEqual(generator.GetDifficultyLevelTo(level, currKind), levelFromTo[2 * i + 1]);
				Assert.AreEqual(generator.GetFillZone(level, currKind, 0), zonesFromTo[3 * i]);
				Assert.AreEqual(generator.GetFillZone(level, currKind, 1), zonesFromTo[3 * i + 1]);
				Assert.AreEqual(generator.GetFillZone(level, currKind, 2), zonesFromTo[3 * i + 2]);
			}
			// All other (missing rules result in initFrom = initTo = 0, zones: None)
			int othersCount = tpKindsList.Count - 1; // -1 to exclude k_size
			for (int i = 0; i < othersCount; ++i)
			{
				ETacticalPointKind currKind = (ETacticalPointKind) tpKindsList[i];
				Assert.AreEqual(generator.GetGeneratedFill(level, currKind), 0);
				Assert.AreEqual(generator.GetInitialFillFrom(level, currKind), 0);
				Assert.AreEqual(generator.GetInitialFillTo(level, currKind), 0);
				Assert.AreEqual(generator.GetDifficultyLevelFrom(level, currKind), 0);
				Assert.AreEqual(generator.GetDifficultyLevelTo(level, currKind), 0);
				Assert.AreEqual(generator.GetFillZone(level, currKind, 0), EMiniGameZoneKind.None);
				Assert.AreEqual(generator.GetFillZone(level, currKind, 1), EMiniGameZoneKind.None);
				Assert.AreEqual(generator.GetFillZone(level, currKind, 2), EMiniGameZoneKind.None);
			}
		}

		/// <summary>
		/// Covers the ways a library and a selection kind can be supplied: through the property,
		/// through the constructor, or both. Without a selection kind the generator uses Exact, and
		/// LevelSelectionKind can be changed after construction.
		/// </summary>
		[Test]
		public void GeneratorLibrarySetUp()
		{
			// Tac. points library to be set on the generator
			TacticalPointsLibrary tacticalPointsLibrary = new TacticalPointsLibrary(TacticalPointsDbUnitTestPath);
			
			// Test generator initialization
			var generator = new MiniGameTacticalPointsGeneratorEx(MiniGameRulesUnitTestPath);
			Assert.AreEqual(generator.LevelSelectionKind, ELevelSelectionKind.Exact);
			Assert.IsTrue(generator.Library == null);
			generator.Library = tacticalPointsLibrary;
			Assert.AreEqual(generator.Library, tacticalPointsLibrary);
			generator = new MiniGameTacticalPointsGeneratorEx(MiniGameRulesUnitTestPath, tacticalPointsLibrary);
			Assert.AreEqual(generator.Library, tacticalPointsLibrary);
			Assert.AreEqual(generator.LevelSelectionKind, ELevelSelectionKind.Exact);
			ELevelSelectionKind selectionKind = ELevelSelectionKind.ToNearest;
			generator = new MiniGameTacticalPointsGeneratorEx(MiniGameRulesUnitTestPath, tacticalPointsLibrary, selectionKind);
			Assert.AreEqual(generator.LevelSelectionKind, selectionKind);
			selectionKind = ELevelSelectionKind.ToLower;
			generator = new MiniGameTacticalPointsGeneratorEx(MiniGameRulesUnitTestPath, tacticalPointsLibrary, selectionKind);
			Assert.AreEqual(generator.LevelSelectionKind, selectionKind);
			selectionKind = ELevelSelectionKind.ToHigher;
			generator.LevelSelectionKind = selectionKind;
			Assert.AreEqual(generator.LevelSelectionKind, selectionKind);
		}

		/// <summary>
		/// Valid levels here are 0, 1, 2, 3 and 8. Level 6 has no exact match, so Exact gives -1.
		/// ToNearest gives 8, because 8 is 2 away while 3 is 3 away. ToLower gives 3 and ToHigher
		/// gives 8.
		/// </summary>
		[Test]
		public void LevelSelectionRules()
		{
			// Test GeneratorManager initialization
			var generator = new MiniGameTacticalPointsGeneratorEx(MiniGameRulesUnitTestPath);
			// expected results: 5 of 9 tested successfully
			// Test GetValidLevel
			// exact
			CheckLevel(generator, 0, 0);
			CheckLevel(generator, 1, 1);
			CheckLevel(generator, 2, 2);
			CheckLevel(generator, 3, 3);
			CheckLevel(generator, 8, 8);
			CheckLevel(generator, 6, -1);
			// no exact, towards higher
			CheckLevel(generator, 6, 8, ELevelSelectionKind.ToNearest);
			CheckLevel(generator, 6, 3, ELevelSelectionKind.ToLower);
			CheckLevel(generator, 6, 8, ELevelSelectionKind.ToHigher);
			// wrong levels
			CheckLevel(generator, 100, -1);
			CheckLevel(generator, 100, 8, ELevelSelectionKind.ToNearest);
			CheckLevel(generator, 100, 8, ELevelSelectionKind.ToLower);
			CheckLevel(generator, 100, 8, ELevelSelectionKind.ToHigher);
			CheckLevel(generator, -1, -1);
			CheckLevel(generator, -1, 0, ELevelSelectionKind.ToNearest);
			CheckLevel(generator, -1, 0, ELevelSelectionKind.ToLower);
			CheckLevel(generator, -1, 0, ELevelSelectionKind.ToHigher);
		}
		
		/// <summary>
		/// Checks each case twice: against the shared generator's GetValidLevel, and against a
		/// fresh generator that is given the level at construction and reports it through
		/// GetSelectedLevel.
		/// </summary>
		private static void CheckLevel(MiniGameTacticalPointsGeneratorEx generator, int level, int result, 
			ELevelSelectionKind kind = ELevelSelectionKind.Exact)
		{
			Assert.AreEqual(generator.GetValidLevel(level, kind), result);
			CheckNewGeneratorLevel(level, result, kind);
		}

		private static void CheckNewGeneratorLevel(int level, int result, ELevelSelectionKind kind)
		{
			var generator = new MiniGameTacticalPointsGeneratorEx(MiniGameRulesUnitTestPath, kind, level);
			Assert.AreEqual(generator.GetSelectedLevel(), result);
		}

		/// <summary>
		/// Zones 1 and 4 are both Close, so their nodes share one Close list in the expected
		/// results. At player level 4, the available lists are: None [10], Close [1, 4], Middle
		/// [8], Distant [5, 7]. Non-generated nodes 0, 2 and 6 become intermediate items carrying
		/// their own URIs, with ids equal to their node indices.
		/// </summary>
		[Test]
		public void PointsInitialFiltering()
		{
			// Tac. points library to be set on the generator
			TacticalPointsLibrary tacticalPointsLibrary = new TacticalPointsLibrary(TacticalPointsDbUnitTestPath);
			
			// Test generator initialization
			var generator = new MiniGameTacticalPointsGeneratorEx(MiniGameRulesUnitTestPath);
			Assert.AreEqual(generator.LevelSelectionKind, ELevelSelectionKind.Exact);
			Assert.IsTrue(generator.Library == null);
			generator.Library = tacticalPointsLibrary;
			Assert.AreEqual(generator.Library, tacticalPointsLibrary);
			
			// create initial data
			MiniGameZone[] zones;
			WaypointNode[] nodes;
			CreateInitialData(out zones, out nodes);

			// do checks
			CheckInitialSetData(generator, zones, nodes, 
				4, new[] { nodes[10] },
				new[] { nodes[1], nodes[4] }, 
				new[] { nodes[8] }, 
				new[] { nodes[5], nodes[7] },
				new TacticalPointItem[] { 
					CreateTPItem(0, nodes[0]), 
					CreateTPItem(2, nodes[2]), 
					CreateTPItem(6, nodes[6])
				});
			// At player level 0, nodes 1, 5, 7 and 8 (fromLevel 1 to 3) drop out of the available
			// lists. Node 6 (non-generated, fromLevel 1) also drops out of the intermediate items.
			CheckInitialSetData(generator, zones, nodes, 
				0, new[] { nodes[10] },
				new[] { nodes[4] }, 
				null, 
				null,
				new TacticalPointItem[] 
				{ 
					CreateTPItem(0, nodes[0]), 
					CreateTPItem(2, nodes[2])
				});
			// At player level 2, nodes 1 and 5 return, while nodes 7 and 8 (fromLevel 3) stay out.
			// Node 6 comes back as an intermediate item.
			CheckInitialSetData(generator, zones, nodes, 
				2, new[] { nodes[10] },
				new[] { nodes[1], nodes[4] }, 
				null, 
				new[] { nodes[5] },
				new TacticalPointItem[] 
				{ 
					CreateTPItem(0, nodes[0]), 
					CreateTPItem(2, nodes[2]), 
					CreateTPItem(6, nodes[6])
				});
		}

		/// <summary>
		/// The offsets shift fromLevel for generated nodes, non-generated nodes, or both, so that
		/// at player level 0 one side of the data, or all of it, falls outside the level.
		/// </summary>
		[Test]
		public void PointsInitialFilteringEmpty()
		{
			// Tac. points library to be set on the generator
			TacticalPointsLibrary tacticalPointsLibrary = new TacticalPointsLibrary(TacticalPointsDbUnitTestPath);
			
			// Test generator initialization
			var generator = new MiniGameTacticalPointsGeneratorEx(MiniGameRulesUnitTestPath);
			Assert.AreEqual(generator.LevelSelectionKind, ELevelSelectionKind.Exact);
			Assert.IsTrue(generator.Library == null);
			generator.Library = tacticalPointsLibrary;
			Assert.AreEqual(generator.Library, tacticalPointsLibrary);
			
			// create initial data
			MiniGameZone[] zones;
			WaypointNode[] nodes;
			// With generated nodes shifted up by one, nodes 4 and 10 now need level 1, so nothing
			// is available. Non-generated nodes 0 and 2 still become intermediate items.
			CreateInitialData(out zones, out nodes, 1);

			// do checks
			CheckInitialSetData(generator, zones, nodes,
				0, null, null, null, null,
				new TacticalPointItem[] 
				{
					CreateTPItem(0, nodes[0]), 
					CreateTPItem(2, nodes[2])
				});
			// With only non-generated nodes shifted, the intermediate list is empty, while
			// generated nodes 10 and 4 stay available.
			CreateInitialData(out zones, out nodes, 0, 1);

			// do checks
			CheckInitialSetData(generator, zones, nodes,
				0, new[] { nodes[10] },
				new[] { nodes[4] },
				null,
				null,
				null);
			CreateInitialData(out zones, out nodes, 1, 1);

			// do checks
			CheckInitialSetData(generator, zones, nodes,
				0, null, null, null, null, null);
		}

		/// <summary>
		/// Loads the scenario into the generator, then compares the intermediate items in order
		/// with AreEqualUnitTest and each zone kind's available nodes in order. A null expected
		/// array stands for no items; elements are only indexed when ArrayHelper.Count reports more
		/// than zero.
		/// </summary>
		private static void CheckInitialSetData(MiniGameTacticalPointsGeneratorEx generator, MiniGameZone[] zones, WaypointNode[] nodes,
			int playerLevel, 
			WaypointNode[] noneZone, 
			WaypointNode[] closeZone, 
			WaypointNode[] middleZone, 
			WaypointNode[] distantZone, 
			TacticalPointItem[] intermediateItems)
		{
			// Set   . . .
			generator.SetInitialData(zones, nodes, playerLevel);
			// Check . . .
			List<TacticalPointItem> generatedItems = generator.GetIntermediateGeneratedItems();
			Assert.IsNotNull(generatedItems);
			int intermediateLength = ArrayHelper.Count(intermediateItems);
			Assert.AreEqual(generatedItems.Count, intermediateLength);
			if (intermediateLength > 0)
			{
				for (int i = 0; i < intermediateLength; ++i)
				{
					Assert.IsTrue(intermediateItems[i].AreEqualUnitTest(generatedItems[i]));
				}
			}
			// Rows 0 to 3 map to None, Close, Middle and Distant through the cast
			// (EMiniGameZoneKind)i. Any further enum names leave their rows null, which expects an
			// empty list.
			int zonesCount = Enum.GetNames(typeof(EMiniGameZoneKind)).Length;
			WaypointNode[][] zonesNodes = new WaypointNode[zonesCount][];
			zonesNodes[0] = noneZone;
			zonesNodes[1] = closeZone;
			zonesNodes[2] = middleZone;
			zonesNodes[3] = distantZone;
			for (int i = 0; i < zonesCount; ++i)
			{
				var availableNodes = generator.GetAvailablePointsByZones((EMiniGameZoneKind) i);
				WaypointNode[] expectedNodes = zonesNodes[i];
				int expectedLength = ArrayHelper.Count(expectedNodes);
				Assert.AreEqual(availableNodes.Count, expectedLength);
				if (expectedLength > 0)
				{
					for (int j = 0; j < expectedLength; ++j) {
						Assert.AreEqual(expectedNodes[j], availableNodes[j]);
					}
				}
			}
		}

		/// <summary>
		/// Adds each node's position in nodes to the waypointsIndices of the zone at its zoneId,
		/// creating the list on first use. With the table in CreateInitialData, zone 0 gets [0,
		/// 10], zone 1 gets [1, 2], zone 2 gets [6, 8], zone 3 gets [5, 7], zone 4 gets [4], and
		/// zone 5 gets nothing.
		/// </summary>
		private static void ApplyNodesToZones(MiniGameZone[] zones, WaypointNode[] nodes)
		{
			for (int i = 0, count = nodes.Length; i < count; ++i)
			{
				WaypointNode node = nodes[i];
				if (node.tacticalPointEditorContext != null)
				{
					MiniGameZone zone = zones[node.tacticalPointEditorContext.zoneId];
					if (zone.waypointsIndices == null)
					{
						zone.waypointsIndices = new List<int>();
					}
					zone.waypointsIndices.Add(i);
				}
			}
		}

		/// <summary>
		/// Creates one zone per kind, in the given order. The array position is the zoneId that
		/// nodes refer to.
		/// </summary>
		private static MiniGameZone[] CreateZonesList(EMiniGameZoneKind[] zonesKinds)
		{
			int count = zonesKinds.Length;
			MiniGameZone[] zonesList = new MiniGameZone[count];
			for (int i = 0; i < count; ++i)
			{
				zonesList[i] = new MiniGameZone {kind = zonesKinds[i]};
			}
			return zonesList;
		}

		private static WaypointNode[] CreateSimpleListOfNodes(WaypointInitData[] wpData)
		{
			int count = wpData.Length;
			WaypointNode[] nodesList = new WaypointNode[count];
			for (int i = 0; i < count; ++i)
			{
				// Empty entries still take a slot, so array indices stay aligned with the table
				// comments in CreateInitialData and with the ids in the expected items.
				nodesList[i] = wpData[i].isEmpty ? 
					CreateEmptyNode() 
					: 
					CreateSimpleWaypointNode(wpData[i].uri, wpData[i].isGenerated, 
						wpData[i].fromLevel, wpData[i].zoneId, wpData[i].disableTPKindsEnabled, wpData[i].disabledTPKinds);
			}
			return nodesList;
		}

		private static WaypointNode CreateEmptyNode()
		{
			return new WaypointNode();
		}

		/// <summary>
		/// Puts the tactical point data in tacticalPointEditorContext. A non-null context is what
		/// makes ApplyNodesToZones and CreateTPItem treat the node as a point.
		/// </summary>
		private static WaypointNode CreateSimpleWaypointNode(string uri, bool isGenerated, int fromLevel, int zoneId, 
			bool disableTPKindsEnabled = false, bool[] disabledTPKinds = null)
		{
			WaypointNode node = new WaypointNode();
			node.tacticalPointEditorContext = new WaypointEditorTacticalPoint
			{
				tacticalPointUri = uri,
				isGenerated = isGenerated,
				fromLevel = fromLevel,
				zoneId = zoneId,
				disableTPKindsEnabled = disableTPKindsEnabled,
				disabledTPKinds = disabledTPKinds
			};
			return node;
		}

		/// <summary>
		/// Builds an expected item. A non-empty externalTpUri replaces the node's own URI to model
		/// a generated point. The node must have a context, since its URI is read whenever no
		/// external URI is given.
		/// </summary>
		private static TacticalPointItem CreateTPItem(int id, WaypointNode node,
			string externalTpUri = null)
		{
			return new TacticalPointItem
			{
				nodeMiniGameId = id,
				tacticalPointUri = string.IsNullOrEmpty(externalTpUri) ? node.tacticalPointEditorContext.tacticalPointUri : externalTpUri
			};
		}

		/// <summary>
		/// Builds the fixed scenario of 6 zones and 11 nodes. levelGenOffset and levelNGenOffset
		/// add to fromLevel for generated and non-generated nodes respectively. isGenOverride and
		/// isTpKindsDisabled are applied only when their length is exactly 11; otherwise they are
		/// ignored. The zones are filled only after all per-node edits are made.
		/// </summary>
		private static void CreateInitialData(out MiniGameZone[] zones, out WaypointNode[] nodes, 
			int levelGenOffset=0, int levelNGenOffset=0, bool[] isGenOverride = null, 
			ETacticalPointKind[][] isTpKindsDisabled = null)
		{
			// Create zones
			EMiniGameZoneKind[] kinds =
			{
				EMiniGameZoneKind.None, EMiniGameZoneKind.Close, EMiniGameZoneKind.Middle,
				EMiniGameZoneKind.Distant, EMiniGameZoneKind.Close, EMiniGameZoneKind.Middle
			};
			zones = CreateZonesList(kinds);
			// Create nodes
			WaypointInitData[] wpData =
			{
				new WaypointInitData("aaaa", false, levelNGenOffset + 0, 0), // 0. none, empty, filtered out by non-generated
				new WaypointInitData("bbbb", true, levelGenOffset + 1, 1), // 1. close, not empty, selectable
				new WaypointInitData("cccc", false, levelNGenOffset + 0, 1), // 2. close, empty, filtered out by non-generated
				new WaypointInitData(),									   // 3. none, empty
				new WaypointInitData("dddd", true, levelGenOffset + 0, 4), // 4. close, not empty, selectable
				new WaypointInitData("eeee", true, levelGenOffset + 2, 3), // 5. distant, not empty, filtered out by level
				new WaypointInitData("xxxx", false, levelNGenOffset + 1, 2), // 6. middle, empty, filtered out by non-generated
				new WaypointInitData("ffff", true, levelGenOffset + 3, 3), // 7. distant, not empty, filtered out by level
				new WaypointInitData("zzzz", true, levelGenOffset + 3, 2), // 8. middle, not empty, filtered out by level
				new WaypointInitData(),                                    // 9. none, empty
				new WaypointInitData("rrr", true, levelGenOffset + 0, 0)   // 10. none, not empty, selectable
			};
			int count = wpData.Length;
			if (isGenOverride != null && count == isGenOverride.Length)
			{
				for (int i = 0; i < count; ++i)
				{
					wpData[i].isGenerated = isGenOverride[i];
				}
			}
			if (isTpKindsDisabled != null && isTpKindsDisabled.Length == count)
			{
				for (int i = 0; i < count; ++i)
				{
					var kindsDisabled = isTpKindsDisabled[i];
					if (kindsDisabled != null)
					{
						// An empty inner array leaves the node unchanged because this body never
						// runs. For a non-empty array, each pass writes the same values.
						for (int j = 0, max = kindsDisabled.Length; j < max; ++j)
						{
							wpData[i].disableTPKindsEnabled = true;
							wpData[i].disabledTPKinds = DisabledTpKindsArray(kindsDisabled);
						}
					}
				}
			}
			nodes = CreateSimpleListOfNodes(wpData);
			ApplyNodesToZones(zones, nodes);
		}

		/// <summary>
		/// Packs one kind's fill range, difficulty range and zone sequence into a rule; zones go
		/// through SetZones rather than a field.
		/// </summary>
		public static TacticalPointGenerationRule CreateTPGenRule(ETacticalPointKind kind,
			int fillFrom, int fillTo, int levelFrom, int levelTo, 
			EMiniGameZoneKind[] zonesSequence)
		{
			TacticalPointGenerationRule rule = new TacticalPointGenerationRule
			{
				kind = kind,
				fillFrom = fillFrom,
				fillTo = fillTo,
				levelFrom = levelFrom,
				levelTo = levelTo
			};
			rule.SetZones(zonesSequence);
			return rule;
		}

		/// <summary>
		/// Expects tpRules to hold consecutive blocks of perLevelRulesCount rules, one block per
		/// entry of levels. It returns null for an empty levels array. Array.Copy throws if tpRules
		/// is too short, and it copies references, so each level holds the same rule objects as
		/// tpRules.
		/// </summary>
		public static MiniGameGenerationRule[] GenerateMiniGameRulesList(int[] levels, TacticalPointGenerationRule[] tpRules,
			int perLevelRulesCount)
		{
			if (levels.Length <= 0)
			{
				return null;
			}

			List<MiniGameGenerationRule> mgRulesList = new List<MiniGameGenerationRule>();
			// following the pattern: tp1 tp2 tp3 per level of mini game
			for (int i = 0, max = levels.Length; i < max; ++i)
			{
				MiniGameGenerationRule mgRule = new MiniGameGenerationRule
				{
					level = levels[i],
					tacticalPointRules = new TacticalPointGenerationRule[perLevelRulesCount]
				};
				Array.Copy(tpRules, i * perLevelRulesCount, mgRule.tacticalPointRules, 0, perLevelRulesCount);
				mgRulesList.Add(mgRule);
			}
			var rulesArray = mgRulesList.ToArray();
			// Sorts ascending by level. For example, levels {2, 0} with 3 rules per level give
			// level 2 the rules at 0..2 and level 0 the rules at 3..5, and level 0 comes first.
			// Array.Sort is not stable, so equal levels have no fixed order.
			Array.Sort(rulesArray, (MiniGameGenerationRule x, MiniGameGenerationRule y) => { return x.level - y.level; });
			return rulesArray;
		}

		private static EMiniGameZoneKind[] CreateZonesSequence(EMiniGameZoneKind z1, EMiniGameZoneKind z2, EMiniGameZoneKind z3)
		{
			return new [] { z1, z2, z3 };
		}

		/// <summary>
		/// Builds levelsCount consecutive levels starting at fromLevel, for example 3 and 0 give
		/// levels 0, 1 and 2. Each level gets a freshly created set from CreateDefaultRules(), so
		/// editing one level's Shelter rule in a test leaves the other levels untouched.
		/// </summary>
		private static MiniGameGenerationRule[] CreateDefaultRules(int levelsCount, int fromLevel = 0)
		{
			int[] levelsList = new int[levelsCount];
			for (int i = 0; i < levelsCount; ++i)
			{
				levelsList[i] = fromLevel + i;
			}
			int rulesCount = GetRulesCount();
			int overallRulesCount = rulesCount * levelsCount;
			TacticalPointGenerationRule[] defaultRules = new TacticalPointGenerationRule[overallRulesCount];
			for (int i = 0; i < levelsCount; ++i)
			{
				Array.Copy(CreateDefaultRules(), 0, defaultRules, i * rulesCount, rulesCount);
			}
			for (int i = 0; i < overallRulesCount; ++i)
			{
				// Checks that rule j of every block has kind FromIndexToTPKind(j + 1). The tests
				// depend on this, because they treat tacticalPointRules[0] as Shelter and use
				// GetIndex(kind) - 1 as a rule position.
				Assert.AreEqual(defaultRules[i].kind, MiniGameGenerationHelper.FromIndexToTPKind((i % rulesCount) + 1));
			}
			var rulesArray = GenerateMiniGameRulesList(levelsList, defaultRules, rulesCount);
			for (int i = 0; i < levelsCount; ++i)
			{
				MiniGameGenerationRule currMgRule = rulesArray[i];
				Assert.AreEqual(currMgRule.level, i + fromLevel);
				TacticalPointGenerationRule[] currTpRules = currMgRule.tacticalPointRules;
				Assert.AreEqual(currTpRules.Length, rulesCount);
				for (int j = 0; j < rulesCount; ++j)
				{
					Assert.AreEqual(currTpRules[j].kind, MiniGameGenerationHelper.FromIndexToTPKind(j + 1));
				}
			}
			return rulesArray;
		}

		/// <summary>
		/// Two fewer than the enum's member count. Rule kinds come from helper indices 1 through
		/// this count.
		/// </summary>
		private static int GetRulesCount()
		{
			return Enum.GetNames(typeof(ETacticalPointKind)).Length - 2;
		}

		/// <summary>
		/// Every rule has fill 0..0, difficulty 0..0 and None in all three zones, so every kind
		/// starts as generating nothing.
		/// </summary>
		private static TacticalPointGenerationRule[] CreateDefaultRules()
		{
			int count = GetRulesCount();
			TacticalPointGenerationRule[] rulesArray = new TacticalPointGenerationRule[count];
			EMiniGameZoneKind[] defaultZonesSequence = 
				CreateZonesSequence(EMiniGameZoneKind.None, EMiniGameZoneKind.None, EMiniGameZoneKind.None);
			for (int i = 0; i < count; ++i)
			{
				rulesArray[i] = 
					CreateTPGenRule(MiniGameGenerationHelper.FromIndexToTPKind(i + 1), 0, 0, 0, 0, defaultZonesSequence);
			}
			return rulesArray;
		}

		/// <summary>
		/// Shelter is set to fill 100% of candidates in the Close, Middle and Distant zones; all
		/// other kinds stay at zero. The same generator is loaded again with new data for each
		/// scenario below, and each result shows nothing carried over from the earlier call.
		/// </summary>
		[Test]
		public void TPsSimpleGenerationPercentage()
		{
			// Create rules
			MiniGameGenerationRule[] miniGameRules = CreateDefaultRules(1); // one level
			Assert.AreEqual(miniGameRules.Length, 1); // +/- internal check for the length
			MiniGameGenerationRule lev0DefRule = miniGameRules[0];
			Assert.AreEqual(lev0DefRule.level, 0);
			TacticalPointGenerationRule lev0DefRuleShelter = lev0DefRule.tacticalPointRules[0];
			Assert.AreEqual(lev0DefRuleShelter.kind, ETacticalPointKind.Shelter);
			lev0DefRuleShelter.fillFrom = 100;
			lev0DefRuleShelter.fillTo = 100;
			lev0DefRuleShelter.SetZones(CreateZonesSequence(EMiniGameZoneKind.Close, EMiniGameZoneKind.Middle, EMiniGameZoneKind.Distant));
			
			// Tac. points library to be set on the generator
			TacticalPointsLibrary tacticalPointsLibrary = new TacticalPointsLibrary(TacticalPointsDbUnitTestPath);
			
			// Test generator initialization
			var generator = new MiniGameTacticalPointsGeneratorEx(miniGameRules, ELevelSelectionKind.Exact, 0, false, true);
			Assert.AreEqual(generator.LevelSelectionKind, ELevelSelectionKind.Exact);
			Assert.IsTrue(generator.Library == null);
			generator.Library = tacticalPointsLibrary;
			Assert.AreEqual(generator.Library, tacticalPointsLibrary);
			
			// create initial data
			MiniGameZone[] zones;
			WaypointNode[] nodes;

			// With every node non-generated, nodes with fromLevel 0 (0, 2, 4 and 10) become items
			// with their own URIs, and no library point is placed.
			CreateInitialData(out zones, out nodes, 0, 0, new []
				{
					false, false, false, false, false,
					false, false, false, false, false, false
				});
			CheckGeneration(	generator, 0, zones, nodes,
				new TacticalPointItem[] {
					CreateTPItem(0, nodes[0]),
					CreateTPItem(2, nodes[2]),
					CreateTPItem(4, nodes[4]),
					CreateTPItem(10, nodes[10])
				});
			
			// with randomness
			CreateInitialData(out zones, out nodes);
			// At player level 0, nodes 4 (Close) and 10 (None) are the generated candidates.
			// Shelter zones exclude None, so only node 4 gets a shelter, taking library shelter
			// index 1 from the second scripted value.
			float[] generationSequence = { 0f, 1, 1, 2 };
			BaseRandom originalRandom = GameRandom.random;
			GameRandom.random = new DummyRandom(generationSequence);
			CheckGeneration(	generator, 0, zones, nodes,
				new TacticalPointItem[] {
					CreateTPItem(0, nodes[0]),
					CreateTPItem(2, nodes[2]),
					CreateTPItem(4, nodes[4], tacticalPointsLibrary.GetTpUriOfKindAt(ETacticalPointKind.Shelter, 
						(int)generationSequence[1]))
				});
			// same, but with all shelters fully generated
			{
				// At player level 1, node 1 also qualifies, and nodes 1 and 4 both get shelters,
				// with library indices 2 and 3 from the script. Node 6 joins the non-generated
				// items.
				float[] generationSequence1 = { 0f, 2, 0, 3 };
				GameRandom.random = new DummyRandom(generationSequence1);
				CheckGeneration(generator, 1, zones, nodes,
					new TacticalPointItem[]
					{
						CreateTPItem(0, nodes[0]),
						CreateTPItem(1, nodes[1],
							tacticalPointsLibrary.GetTpUriOfKindAt(ETacticalPointKind.Shelter, (int) generationSequence1[1])),
						CreateTPItem(2, nodes[2]),
						CreateTPItem(4, nodes[4],
							tacticalPointsLibrary.GetTpUriOfKindAt(ETacticalPointKind.Shelter, (int) generationSequence1[3])),
						CreateTPItem(6, nodes[6])
					});
			}
			// same, but with disabled shelters
			CreateInitialData(out zones, out nodes, 0, 0, null, 
				new[]
				{
					null, null, null, null, new[] { ETacticalPointKind.Shelter }, null, null, null, null, null, null
				});
			{
				// Shelter is disabled on node 4, so only node 1 receives one. Node 4 is left out
				// of the result entirely.
				float[] generationSequence2 = { 0f, 2, 0, 3 };
				GameRandom.random = new DummyRandom(generationSequence2);
				CheckGeneration(generator, 1, zones, nodes,
					new TacticalPointItem[]
					{
						CreateTPItem(0, nodes[0]),
						CreateTPItem(1, nodes[1],
							tacticalPointsLibrary.GetTpUriOfKindAt(ETacticalPointKind.Shelter, (int) generationSequence2[1])),
						CreateTPItem(2, nodes[2]),
						CreateTPItem(6, nodes[6])
					});
			}
			// Restore random
			GameRandom.random = originalRandom;
		}

		[Test]
		public void TPsFullGenerationPercentage()
		{
			// Create rules
			float[] generationSequence = { 50, 17, 34, 0 , 1, 0 , 0 , 0 , 1 , 0, 1 };
			BaseRandom originalRandom = GameRandom.random;
			GameRandom.random = new DummyRandom(generationSequence);
			int plLevel = 3;
			MiniGameGenerationRule[] miniGameRules = CreateDefaultRules(plLevel, 0);
			
			// Test:
			Assert.AreEqual(miniGameRules.Length, plLevel); // +/- internal check for the length
			// Level 2 is edited: Shelter fill 40..51 in Close with levelFrom 3 above levelTo 2,
			// Turret 10..20 in Middle, and Hospital 5..35 in Distant.
			MiniGameGenerationRule tstLevel = miniGameRules[2];
			int tstLevelIndex = 2;
			Assert.AreEqual(tstLevel.level, tstLevelIndex);
			TacticalPointGenerationRule tstTPShelter = tstLevel.tacticalPointRules[MiniGameGenerationHelper.GetIndex(ETacticalPointKind.Shelter) - 1];
			Assert.AreEqual(tstTPShelter.kind, ETacticalPointKind.Shelter);
			tstTPShelter.fillFrom = 40;
			tstTPShelter.fillTo = 51;
			tstTPShelter.levelFrom = 3;
			tstTPShelter.levelTo = 2;
			tstTPShelter.SetZones(CreateZonesSequence(EMiniGameZoneKind.Close, EMiniGameZoneKind.None, EMiniGameZoneKind.None));
			tstTPShelter = tstLevel.tacticalPointRules[MiniGameGenerationHelper.GetIndex(ETacticalPointKind.Turret) - 1];
			Assert.AreEqual(tstTPShelter.kind, ETacticalPointKind.Turret);
			tstTPShelter.fillFrom = 10;
			tstTPShelter.fillTo = 20;
			tstTPShelter.SetZones(CreateZonesSequence(EMiniGameZoneKind.Middle, EMiniGameZoneKind.None, EMiniGameZoneKind.None));
			tstTPShelter = tstLevel.tacticalPointRules[MiniGameGenerationHelper.GetIndex(ETacticalPointKind.Hospital) - 1];
			Assert.AreEqual(tstTPShelter.kind, ETacticalPointKind.Hospital);
			tstTPShelter.fillFrom = 5;
			tstTPShelter.fillTo = 35;
			tstTPShelter.SetZones(CreateZonesSequence(EMiniGameZoneKind.Distant, EMiniGameZoneKind.None, EMiniGameZoneKind.None));

			// Tac. points library to be set on the generator
			TacticalPointsLibrary tacticalPointsLibrary = new TacticalPointsLibrary(TacticalPointsDbUnitTestPath);
			
			// Test generator initialization
			var generator = new MiniGameTacticalPointsGeneratorEx(miniGameRules, ELevelSelectionKind.Exact, tstLevelIndex, true, true);
			Assert.AreEqual(generator.LevelSelectionKind, ELevelSelectionKind.Exact);
			Assert.AreEqual(generator.GetSelectedLevel(), tstLevelIndex);
			Assert.IsTrue(generator.Library == null);
			generator.Library = tacticalPointsLibrary;
			Assert.AreEqual(generator.Library, tacticalPointsLibrary);
			
			// create initial data
			MiniGameZone[] zones;
			WaypointNode[] nodes;

			CreateInitialData(out zones, out nodes);
			// At player level 2, shelters land on Close nodes 1 and 4, and a hospital lands on
			// Distant node 5. No turret is expected: the only generated Middle node, 8, needs
			// level 3. These expected URIs are evaluated as arguments, so any draw they make from
			// GameRandom.random happens before CheckGeneration runs.
			CheckGeneration(generator, 2, zones, nodes,
				new TacticalPointItem[]
				{
					CreateTPItem(0, nodes[0]),
					CreateTPItem(1, nodes[1], 
						tacticalPointsLibrary.GetRandomTpUriOfKind(ETacticalPointKind.Shelter, 3, 3)),
					CreateTPItem(2, nodes[2]),
					CreateTPItem(4, nodes[4], 
						tacticalPointsLibrary.GetRandomTpUriOfKind(ETacticalPointKind.Shelter, 3, 3)),
					CreateTPItem(5, nodes[5],
						tacticalPointsLibrary.GetTpUriOfKindAt(ETacticalPointKind.Hospital, (int) generationSequence[8])),
					CreateTPItem(6, nodes[6])
				});
			
			// Restore random
			GameRandom.random = originalRandom;
		}

		[Test]
		public void TPsDefaultGenerationPercentage()
		{
			// Create rules
			float[] generationSequence = { 50, 0, 0 };
			BaseRandom originalRandom = GameRandom.random;
			GameRandom.random = new DummyRandom(generationSequence);
			int plLevel = 3;
			MiniGameGenerationRule[] miniGameRules = CreateDefaultRules(plLevel, 0);
			
			// Test:
			Assert.AreEqual(miniGameRules.Length, plLevel); // +/- internal check for the length
			MiniGameGenerationRule tstLevel = miniGameRules[2];
			Assert.AreEqual(tstLevel.level, 2);
			TacticalPointGenerationRule tstTPShelter = tstLevel.tacticalPointRules[MiniGameGenerationHelper.GetIndex(ETacticalPointKind.Shelter) - 1];
			Assert.AreEqual(tstTPShelter.kind, ETacticalPointKind.Shelter);
			tstTPShelter.fillFrom = 40;
			tstTPShelter.fillTo = 51;
			// The shelter difficulty is set to 9..9. The expected items below give nodes 1 and 4
			// the fixed model URI literal instead of a library lookup.
			tstTPShelter.levelFrom = 9;
			tstTPShelter.levelTo = 9;
			tstTPShelter.SetZones(CreateZonesSequence(EMiniGameZoneKind.Close, EMiniGameZoneKind.None, EMiniGameZoneKind.None));

			// Tac. points library to be set on the generator
			TacticalPointsLibrary tacticalPointsLibrary = new TacticalPointsLibrary(TacticalPointsDbUnitTestPath);
			
			// Test generator initialization
			var generator = new MiniGameTacticalPointsGeneratorEx(miniGameRules, ELevelSelectionKind.Exact, 2, true, true);
			Assert.AreEqual(generator.LevelSelectionKind, ELevelSelectionKind.Exact);
			Assert.IsTrue(generator.Library == null);
			generator.Library = tacticalPointsLibrary;
			Assert.AreEqual(generator.Library, tacticalPointsLibrary);
			
			// create initial data
			MiniGameZone[] zones;
			WaypointNode[] nodes;

			CreateInitialData(out zones, out nodes);
			CheckGeneration(generator, 2, zones, nodes,
				new TacticalPointItem[]
				{
					CreateTPItem(0, nodes[0]),
					CreateTPItem(1, nodes[1],
						"Database/System/TacticalPoints/Model/ShootingPointContext"),
					CreateTPItem(2, nodes[2]),
					CreateTPItem(4, nodes[4],
						"Database/System/TacticalPoints/Model/ShootingPointContext"),
					CreateTPItem(6, nodes[6])
				});
			
			// Restore random
			GameRandom.random = originalRandom;
		}

		/// <summary>
		/// Loads the scenario, generates the items and compares them in order with
		/// AreEqualUnitTest.
		/// </summary>
		private static void CheckGeneration(MiniGameTacticalPointsGeneratorEx generator,
			int playerLevel, MiniGameZone[] zones, WaypointNode[] nodes, TacticalPointItem[] generatedCheck)
		{
			// Set   . . .
			generator.SetInitialData(zones, nodes, playerLevel);
			TacticalPointItem[] tpItems = generator.GenerateTacticalPointItems();
			// n.b.!
			Array.Sort(tpItems, (x, y) => x.nodeMiniGameId > y.nodeMiniGameId ? 1 : 
				x.nodeMiniGameId < y.nodeMiniGameId ? -1 : 0);
			// Check . . .
			int count = ArrayHelper.Count(tpItems);
			Assert.AreEqual(count, ArrayHelper.Count(generatedCheck));
			for (int i = 0; i < count; ++i)
			{
				Assert.IsTrue(tpItems[i].AreEqualUnitTest(generatedCheck[i]));
			}
		}

		/// <summary>
		/// The array is one shorter than the enum's member count and is indexed by ToIndex. For
		/// example, {Shelter} sets only position ToIndex(Shelter).
		/// </summary>
		private static bool[] DisabledTpKindsArray(ETacticalPointKind[] kindsToDisable)
		{
			int kindsCount = System.Enum.GetNames(typeof(ETacticalPointKind)).Length - 1;
			bool[] disabledArray = new bool[kindsCount];
			for (int i = 0, max = kindsToDisable.Length; i < max; ++i)
			{
				disabledArray[MiniGameGenerationHelper.ToIndex(kindsToDisable[i])] = true;
			}
			return disabledArray;
		}

		/// <summary>
		/// Same scenarios as TPsSimpleGenerationPercentage, but the Shelter fill is 5..5 and the
		/// generator uses the plain rules constructor. The expected items are the same, since at
		/// most two shelter candidates ever qualify here.
		/// </summary>
		[Test]
		public void TPsSimpleGenerationAmount()
		{
			// Create rules
			MiniGameGenerationRule[] miniGameRules = CreateDefaultRules(1); // one level
			Assert.AreEqual(miniGameRules.Length, 1); // +/- internal check for the length
			MiniGameGenerationRule lev0DefRule = miniGameRules[0];
			Assert.AreEqual(lev0DefRule.level, 0);
			TacticalPointGenerationRule lev0DefRuleShelter = lev0DefRule.tacticalPointRules[0];
			Assert.AreEqual(lev0DefRuleShelter.kind, ETacticalPointKind.Shelter);
			lev0DefRuleShelter.fillFrom = 5;
			lev0DefRuleShelter.fillTo = 5;
			lev0DefRuleShelter.SetZones(CreateZonesSequence(EMiniGameZoneKind.Close, EMiniGameZoneKind.Middle, EMiniGameZoneKind.Distant));
			
			// Tac. points library to be set on the generator
			TacticalPointsLibrary tacticalPointsLibrary = new TacticalPointsLibrary(TacticalPointsDbUnitTestPath);
			
			// Test generator initialization
			var generator = new MiniGameTacticalPointsGeneratorEx(miniGameRules);
			Assert.AreEqual(generator.LevelSelectionKind, ELevelSelectionKind.Exact);
			Assert.IsTrue(generator.Library == null);
			generator.Library = tacticalPointsLibrary;
			Assert.AreEqual(generator.Library, tacticalPointsLibrary);
			
			// create initial data
			MiniGameZone[] zones;
			WaypointNode[] nodes;
			
			CreateInitialData(out zones, out nodes, 0, 0, new []
			{
				false, false, false, false, false,
				false, false, false, false, false, false
			});
			CheckGeneration(	generator, 0, zones, nodes,
				new TacticalPointItem[] {
					CreateTPItem(0, nodes[0]),
					CreateTPItem(2, nodes[2]),
					CreateTPItem(4, nodes[4]),
					CreateTPItem(10, nodes[10])
				});
				
			// with randomness
			CreateInitialData(out zones, out nodes);
			float[] generationSequence = { 0f, 1, 1, 2 };
			BaseRandom originalRandom = GameRandom.random;
			GameRandom.random = new DummyRandom(generationSequence);
			CheckGeneration(	generator, 0, zones, nodes,
				new TacticalPointItem[] {
					CreateTPItem(0, nodes[0]),
					CreateTPItem(2, nodes[2]),
					CreateTPItem(4, nodes[4], tacticalPointsLibrary.GetTpUriOfKindAt(ETacticalPointKind.Shelter, 
						(int)generationSequence[1]))
				});
			// same, but with all shelters fully generated
			{
				float[] generationSequence1 = { 0f, 2, 0, 3 };
				GameRandom.random = new DummyRandom(generationSequence1);
				CheckGeneration(generator, 1, zones, nodes,
					new TacticalPointItem[]
					{
						CreateTPItem(0, nodes[0]),
						CreateTPItem(1, nodes[1],
							tacticalPointsLibrary.GetTpUriOfKindAt(ETacticalPointKind.Shelter, (int) generationSequence1[1])),
						CreateTPItem(2, nodes[2]),
						CreateTPItem(4, nodes[4],
							tacticalPointsLibrary.GetTpUriOfKindAt(ETacticalPointKind.Shelter, (int) generationSequence1[3])),
						CreateTPItem(6, nodes[6])
					});
			}
			// same, but with disabled shelters
			CreateInitialData(out zones, out nodes, 0, 0, null, 
				new[]
				{
					null, null, null, null, new[] { ETacticalPointKind.Shelter }, null, null, null, null, null, null
				});
			{
				float[] generationSequence2 = { 0f, 2, 0, 3 };
				GameRandom.random = new DummyRandom(generationSequence2);
				CheckGeneration(generator, 1, zones, nodes,
					new TacticalPointItem[]
					{
						CreateTPItem(0, nodes[0]),
						CreateTPItem(1, nodes[1],
							tacticalPointsLibrary.GetTpUriOfKindAt(ETacticalPointKind.Shelter, (int) generationSequence2[1])),
						CreateTPItem(2, nodes[2]),
						CreateTPItem(6, nodes[6])
					});
			}
			// Restore random
			GameRandom.random = originalRandom;
		}

		/// <summary>
		/// Shelter fill is 1..1, so at most one shelter is placed per generation, even when two
		/// Close candidates qualify.
		/// </summary>
		[Test]
		public void TPsSimpleGenerationSingleAmount()
		{
			// Create rules
			MiniGameGenerationRule[] miniGameRules = CreateDefaultRules(1); // one level
			Assert.AreEqual(miniGameRules.Length, 1); // +/- internal check for the length
			MiniGameGenerationRule lev0DefRule = miniGameRules[0];
			Assert.AreEqual(lev0DefRule.level, 0);
			TacticalPointGenerationRule lev0DefRuleShelter = lev0DefRule.tacticalPointRules[0];
			Assert.AreEqual(lev0DefRuleShelter.kind, ETacticalPointKind.Shelter);
			lev0DefRuleShelter.fillFrom = 1;
			lev0DefRuleShelter.fillTo = 1;
			lev0DefRuleShelter.SetZones(CreateZonesSequence(EMiniGameZoneKind.Close, EMiniGameZoneKind.Middle, EMiniGameZoneKind.Distant));
			
			// Tac. points library to be set on the generator
			TacticalPointsLibrary tacticalPointsLibrary = new TacticalPointsLibrary(TacticalPointsDbUnitTestPath);
			
			// Test generator initialization
			var generator = new MiniGameTacticalPointsGeneratorEx(miniGameRules);
			Assert.AreEqual(generator.LevelSelectionKind, ELevelSelectionKind.Exact);
			Assert.IsTrue(generator.Library == null);
			generator.Library = tacticalPointsLibrary;
			Assert.AreEqual(generator.Library, tacticalPointsLibrary);
			
			// create initial data
			MiniGameZone[] zones;
			WaypointNode[] nodes;
			
			CreateInitialData(out zones, out nodes, 0, 0, new []
			{
				false, false, false, false, false,
				false, false, false, false, false, false
			});
			CheckGeneration(	generator, 0, zones, nodes,
				new TacticalPointItem[] {
					CreateTPItem(0, nodes[0]),
					CreateTPItem(2, nodes[2]),
					CreateTPItem(4, nodes[4]),
					CreateTPItem(10, nodes[10])
				});
				
			// with randomness
			CreateInitialData(out zones, out nodes);
			float[] generationSequence = { 0f, 1, 1, 2 };
			BaseRandom originalRandom = GameRandom.random;
			GameRandom.random = new DummyRandom(generationSequence);
			CheckGeneration(	generator, 0, zones, nodes,
				new TacticalPointItem[] {
					CreateTPItem(0, nodes[0]),
					CreateTPItem(2, nodes[2]),
					CreateTPItem(4, nodes[4], tacticalPointsLibrary.GetTpUriOfKindAt(ETacticalPointKind.Shelter, 
						(int)generationSequence[1]))
				});
			// same, but with all shelters fully generated
			{
				// At player level 1, only node 1 gets a shelter (library index 2), although node 4
				// also qualifies. The script has only two values.
				float[] generationSequence1 = { 0f, 2 };
				GameRandom.random = new DummyRandom(generationSequence1);
				CheckGeneration(generator, 1, zones, nodes,
					new TacticalPointItem[]
					{
						CreateTPItem(0, nodes[0]),
						CreateTPItem(1, nodes[1],
							tacticalPointsLibrary.GetTpUriOfKindAt(ETacticalPointKind.Shelter, (int) generationSequence1[1])),
						CreateTPItem(2, nodes[2]),
						CreateTPItem(6, nodes[6])
					});
			}
			// same, but with disabled shelters
			CreateInitialData(out zones, out nodes, 0, 0, null, 
				new[]
				{
					null, null, null, null, new[] { ETacticalPointKind.Shelter }, null, null, null, null, null, null
				});
			{
				// With node 4's shelter disabled, node 1 still gets the single shelter, now at
				// library index 3 from the script.
				float[] generationSequence2 = { 0f, 3 };
				GameRandom.random = new DummyRandom(generationSequence2);
				CheckGeneration(generator, 1, zones, nodes,
					new TacticalPointItem[]
					{
						CreateTPItem(0, nodes[0]),
						CreateTPItem(1, nodes[1],
							tacticalPointsLibrary.GetTpUriOfKindAt(ETacticalPointKind.Shelter, (int) generationSequence2[1])),
						CreateTPItem(2, nodes[2]),
						CreateTPItem(6, nodes[6])
					});
			}
			// Restore random
			GameRandom.random = originalRandom;
		}
}
