/*
 * NUnit tests that check MiniGameDatabase and MiniGameDatabaseEditorHelper against a dedicated
 * unit-test prefab. SetUp points DbPath at that prefab before the base setup runs and resets the
 * editor helper, and TearDown restores the main path and resets the helper again. The expected
 * entries come from reading the prefab's context directly, not through the database. The
 * editor-helper tests shut the database down first, check that the helper works while the instance
 * is null, then call Init again so the instance exists for later tests.
 */
using System;
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;

[TestFixture]
public class MiniGameDatabaseTest : BaseTest
{
	[SetUp]
	public override void SetupTest()
	{
		// The path must be switched before base.SetupTest so that anything set up there sees the
		// unit-test database, not the main one.
		MiniGameDatabase.DbPath = "Database/System/Levels/MiniGameDatabase/UnitTest/MiniGameDatabaseUnitTest";
		base.SetupTest();
		MiniGameDatabaseEditorHelper.Reset();
		this._entires = MiniGameDatabaseTest.LoadDbEntries("Database/System/Levels/MiniGameDatabase/UnitTest/MiniGameDatabaseUnitTest");
	}

	[TearDown]
	public override void FinalizeTest()
	{
		base.FinalizeTest();
		MiniGameDatabase.DbPath = "Database/System/Levels/MiniGameDatabase/MiniGameDatabaseMain";
		MiniGameDatabaseEditorHelper.Reset();
	}

	/// <summary>
	/// The prefab is loaded through Resources and its holder's context is read directly, which
	/// gives an expected list that does not depend on MiniGameDatabase.
	/// </summary>
	private static MiniGameDatabaseEntry[] LoadDbEntries(string path)
	{
		GameObject original = Resources.Load<GameObject>("Database/System/Levels/MiniGameDatabase/UnitTest/MiniGameDatabaseUnitTest");
		MiniGameDatabaseContext context = original.GetComponent<MiniGameDatabaseContextHolder>().Context;
		return context.miniGameEntry;
	}

	[Test]
	public void InitTest()
	{
		Assert.IsNotNull(MiniGameDatabase.instance);
		// The prefab must hold EntriesCount entries, and the database must keep their order, since
		// entries are compared index by index.
		Assert.AreEqual((float)this._entires.Length, (float)EntriesCount);
		Assert.AreEqual((float)MiniGameDatabase.instance.Count, (float)this._entires.Length);
		int i = 0;
		int count = MiniGameDatabase.instance.Count;
		while (i < count)
		{
			MiniGameDatabaseEntry miniGameDatabaseEntry = MiniGameDatabase.instance[i];
			MiniGameDatabaseEntry miniGameDatabaseEntry2 = this._entires[i];
			Assert.AreEqual((float)miniGameDatabaseEntry.miniGameDbId, (float)miniGameDatabaseEntry2.miniGameDbId);
			Assert.AreEqual(miniGameDatabaseEntry.miniGameGuid, miniGameDatabaseEntry2.miniGameGuid);
			Assert.AreEqual(miniGameDatabaseEntry.miniGameUri, miniGameDatabaseEntry2.miniGameUri);
			i++;
		}
	}

	[Test]
	public void MiniGameUriByGuidTest()
	{
		Assert.IsNotNull(MiniGameDatabase.instance);
		Assert.AreEqual((float)MiniGameDatabase.instance.Count, (float)this._entires.Length);
		int i = 0;
		int count = MiniGameDatabase.instance.Count;
		while (i < count)
		{
			MiniGameDatabaseEntry miniGameDatabaseEntry = this._entires[i];
			Assert.AreEqual(MiniGameDatabase.instance.GetUriByGuid(miniGameDatabaseEntry.miniGameGuid), miniGameDatabaseEntry.miniGameUri);
			i++;
		}
		// An empty guid matches no entry, so the lookup returns null.
		Assert.IsTrue(MiniGameDatabase.instance.GetUriByGuid(string.Empty) == null);
	}

	[Test]
	public void EditorHelperGeneralTest()
	{
		// The database is shut down first so the helper is exercised with no instance. The null
		// check afterwards shows that reading Names and Guids does not create one.
		if (MiniGameDatabase.instance != null)
		{
			MiniGameDatabase.Fini();
		}
		Assert.IsNull(MiniGameDatabase.instance);
		string[] names = MiniGameDatabaseEditorHelper.Names;
		string[] guids = MiniGameDatabaseEditorHelper.Guids;
		int entryCount = this._entires.Length;
		Assert.AreEqual((float)entryCount, (float)EntriesCount);
		// Both arrays carry one extra slot at index 0, "None" paired with an empty guid, so entry
		// i sits at i + 1.
		Assert.AreEqual((float)names.Length, (float)(entryCount + 1));
		Assert.AreEqual((float)guids.Length, (float)(entryCount + 1));
		Assert.AreEqual(names[0], "None");
		Assert.AreEqual(guids[0], string.Empty);
		for (int i = 0; i < entryCount; i++)
		{
			int listIndex = i + 1;
			MiniGameDatabaseEntry miniGameDatabaseEntry = this._entires[i];
			string miniGameUri = miniGameDatabaseEntry.miniGameUri;
			// A name is the uri text after the last '/'. For example "a/b/Game" gives "Game", and
			// a uri with no '/' gives the whole string, because LastIndexOf returns -1 and
			// Substring(0) follows.
			Assert.AreEqual(names[listIndex], miniGameUri.Substring(miniGameUri.LastIndexOf('/') + 1));
			Assert.AreEqual(guids[listIndex], miniGameDatabaseEntry.miniGameGuid);
		}
		Assert.IsNull(MiniGameDatabase.instance);
		MiniGameDatabase.Init();
	}

	[Test]
	public void EditorHelperGetCheckTest()
	{
		if (MiniGameDatabase.instance != null)
		{
			MiniGameDatabase.Fini();
		}
		Assert.IsNull(MiniGameDatabase.instance);
		string[] names = MiniGameDatabaseEditorHelper.Names;
		string[] guids = MiniGameDatabaseEditorHelper.Guids;
		Assert.AreEqual((float)(names.Length - 1), (float)EntriesCount);
		// Unknown and empty guids both map to index 0, the "None" slot. Indices out of range, such
		// as -1 and 100, give the slot-0 values for both guid and name.
		Assert.AreEqual((float)MiniGameDatabaseEditorHelper.GetIndexByGuid("aaa"), 0f);
		Assert.AreEqual((float)MiniGameDatabaseEditorHelper.GetIndexByGuid(guids[0]), 0f);
		Assert.AreEqual((float)MiniGameDatabaseEditorHelper.GetIndexByGuid(guids[2]), 2f);
		Assert.AreEqual((float)MiniGameDatabaseEditorHelper.GetIndexByGuid(string.Empty), 0f);
		Assert.AreEqual(MiniGameDatabaseEditorHelper.GetGuidByIndex(-1), string.Empty);
		Assert.AreEqual(MiniGameDatabaseEditorHelper.GetGuidByIndex(-1), guids[0]);
		Assert.AreEqual(MiniGameDatabaseEditorHelper.GetGuidByIndex(0), guids[0]);
		Assert.AreEqual(MiniGameDatabaseEditorHelper.GetGuidByIndex(100), string.Empty);
		Assert.AreEqual(MiniGameDatabaseEditorHelper.GetGuidByIndex(1), guids[1]);
		Assert.AreEqual(MiniGameDatabaseEditorHelper.GetNameByIndex(-1), "None");
		Assert.AreEqual(MiniGameDatabaseEditorHelper.GetNameByIndex(-1), names[0]);
		Assert.AreEqual(MiniGameDatabaseEditorHelper.GetNameByIndex(0), names[0]);
		Assert.AreEqual(MiniGameDatabaseEditorHelper.GetNameByIndex(100), "None");
		Assert.AreEqual(MiniGameDatabaseEditorHelper.GetNameByIndex(1), names[1]);
		Assert.IsNull(MiniGameDatabase.instance);
		MiniGameDatabase.Init();
	}

	private const string MiniGameDbUnitTestPath = "Database/System/Levels/MiniGameDatabase/UnitTest/MiniGameDatabaseUnitTest";

	/// <summary>
	/// This must equal the number of entries in the unit-test prefab.
	/// </summary>
	private const int EntriesCount = 3;

	private MiniGameDatabaseEntry[] _entires;
}
