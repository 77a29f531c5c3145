/*
 * Checks that two injured enemies put on one shelter in a hospital mini game each get a different
 * doctor. SetupTest builds the train and the mini game, takes the characters with ids 0 and 1 from
 * the CharacterManager as the first doctor and first patient, creates and adds a second doctor and
 * a second patient, and places every character on waypoint node 0. FinalizeTest undoes the mini
 * game manager and the train so nothing carries into the next test.
 */
using NUnit.Framework;

[TestFixture]
public class EnemyHealPreconditionTest : BaseTest
{
    private const string MiniGameContextUri = "Database/System/TacticalPoints/Model/UnitTestContexts/MiniGameHospitalContextUnitTest";

    /// <summary>
    /// Ids looked up in the CharacterManager once the mini game has been built; the second doctor
    /// and patient are created instead.
    /// </summary>
    private const int DoctorId = 0;
    private const int EnemyId = 1;

    private Character _patient1;
    private Character _patient2;
    private Character _doctor1;
    private Character _doctor2;

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();

        TestHelper.CreateTrain();

        GeneralHelper.InitIfFull<MiniGameManager>(Singleton<MiniGameManager>.instance);
        Singleton<MiniGameManager>.instance.IsFreeSpace = false;

        var miniGameContext = MiniGame.Factory.Instance.GetContextFromUri(MiniGameContextUri);
        var miniGame = MiniGame.Factory.Instance.CreateModel(miniGameContext);
        miniGame.Position = UnityEngine.Vector3.zero;
        miniGame.Direction = -UnityEngine.Vector3.forward;
        miniGame.GenerateMiniGameObjectsScheme();

        miniGame.CreateMiniGameObjects(false);
        miniGame.Update(100);

        WaypointNode node = miniGame.GetWaypointNode(0);

        _doctor1 = Singleton<CharacterManager>.instance.GetById(DoctorId);
        _patient1 = Singleton<CharacterManager>.instance.GetById(EnemyId);

        _doctor2 = TestHelper.CreateEnemyCharacter($"doc_{2}", 15, 10, 10, 10);
        _doctor2.EnableTrainEntering = false;
        _doctor2.HealSkill.SkillLevel = 5;
        // Added before the placement loop, so the new characters also get mini game data and the
        // start position.
        Singleton<CharacterManager>.instance.Add(_doctor2);

        _patient2 = TestHelper.CreateEnemyCharacter($"patient_{2}", 15, 10, 10, 10);
        _patient2.EnableTrainEntering = false;
        _patient2.RevolverSkill.SkillLevel = 5;
        Singleton<CharacterManager>.instance.Add(_patient2);

        var characters = Singleton<CharacterManager>.instance.Entities();
        for (int i = 0, imax = characters.Count; i < imax; i++)
        {
            var character = characters[i];
            character.MiniGameData = new MiniGameData(miniGame, miniGame.Id, node);
            character.Position = node.GetWorldPosition();
        }
    }

    [TearDown]
    public override void FinalizeTest()
    {
        GeneralHelper.FiniIfNotFull(Singleton<MiniGameManager>.instance);

        base.FinalizeTest();

        if (Train.userTrain != null)
        {
            Train.userTrain.Destroy();
            Train.userTrain = null;
        }
    }

    [Test]
    public void TwoDoctorsTest()
    {
        var shelter = Singleton<TacticalPointManager>.instance.FindFirstAvailableFor(_patient1, ETacticalPointKind.Shelter);
        // Both patients are put on the same shelter, the one found for the first patient.
        _patient1.TacticalPointId = shelter.Id;
        _patient2.TacticalPointId = shelter.Id;

        // Each patient loses half its BaseHp.
        _patient1.AcceptDamage(_patient1.BaseHp * 0.5f, false, default(UnityEngine.Vector3), null);
        _patient2.AcceptDamage(_patient2.BaseHp * 0.5f, false, default(UnityEngine.Vector3), null);

        TestHelper.Update(0.1f);

        // A single 0.1 update must pair doctor 1 with patient 1 and doctor 2 with patient 2, each
        // doctor targeting its own patient, so no patient is claimed by both doctors.
        Assert.AreEqual(_doctor1.Id, _patient1.DoctorId);
        Assert.AreEqual(_doctor1.TargetId, _patient1.Id);

        Assert.AreEqual(_doctor2.Id, _patient2.DoctorId);
        Assert.AreEqual(_doctor2.TargetId, _patient2.Id);
    }
}
