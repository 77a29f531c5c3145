/*
 * Tests that enemy doctors in a hospital mini-game find injured enemy patients and heal them back
 * to full health. CheckPatientsHealing installs a special-modifiers context built from the
 * options, then creates doctors, patients, a train and a mini-game. It places every managed
 * character on the mini-game's first waypoint, steps the simulation, damages the patients, steps
 * again and checks each patient is healed. The options struct carries counts, tuning values and
 * timings; each test calls Reset before overriding a few of them, so every run starts from the
 * same defaults.
 */
using System.Collections.Generic;
using NUnit.Framework;
using UnityEngine;

    [TestFixture]
    public class EnemyHealTests : BaseTest
    {
        /// <summary>
        /// Settings for one healing scenario; the two-element arrays hold one value per doctor,
        /// with index 0 used when there is only one doctor.
        /// </summary>
        private struct CheckPatientsHealingOptions
        {
            public bool twoPatients;
            public bool twoDoctors;
            public bool twoHospitals;
            public bool destroyHospitals;

            public float basicHealingTime;
            public float minMedkitToReload;
            public float medkitReloadSpeed;
            public float minDistanceToHeal;

            public float[] doctorsHealSpeedCoefficient;
            public float[] doctorsMedkitHp;

            public float timeBeforeDamage;
            public float timeToHeal;
            public float relativeDamageAmount;

            /// <summary>
            /// Must be called before use, since a default struct leaves the arrays null and the
            /// timings zero.
            /// </summary>
            public void Reset()
            {
                twoPatients = false;
                twoDoctors = false;
                twoHospitals = false;
                destroyHospitals = false;

                // Fini is called before the defaults are read from Context, the same call
                // CheckPatientsHealing makes at its end.
                SpecialModifiersCharacter.Fini();

                basicHealingTime = SpecialModifiersCharacter.Context.basicHealingTime;
                minMedkitToReload = SpecialModifiersCharacter.Context.minMedkitToReload;
                medkitReloadSpeed = SpecialModifiersCharacter.Context.medkitReloadSpeed;
                minDistanceToHeal = SpecialModifiersCharacter.Context.minDistanceToHeal;

                // Fresh arrays on every Reset, because copies of this struct share array
                // references and the tests write into these arrays.
                doctorsHealSpeedCoefficient = new[] {30.0f, 30.0f};
                doctorsMedkitHp = new[] {100.0f, 100.0f};

                // Default timeline: 10 units before damage, then 35 for healing, with each patient
                // losing half its current HP.
                timeBeforeDamage = 10.0f;
                timeToHeal = 35.0f;
                relativeDamageAmount = 0.5f;
            }
        }


        /// <summary>
        /// Resource paths of the mini-game contexts with one hospital and with two.
        /// </summary>
        private const string MiniGameContextUri = "Database/System/TacticalPoints/Model/UnitTestContexts/MiniGameHospitalContextUnitTest";
        private const string MiniGame2HospitalsContextUri = "Database/System/TacticalPoints/Model/UnitTestContexts/MiniGame2HospitalsContextUnitTest";

        private static void CheckPatientsHealing(CheckPatientsHealingOptions options)
        {
            // Tactical point priorities are carried over from the current context, so the test
            // context differs in the four healing values set from the options.
            SkillTacticalPointPriorities[] skillsTacticalPointsPriorities =
                SpecialModifiersCharacter.Context.skillsTacticalPointsPriorities;

            SpecialModifiersCharacterContext specialModifiersCharacterContext = new SpecialModifiersCharacterContext();
            specialModifiersCharacterContext.basicHealingTime = options.basicHealingTime;
            specialModifiersCharacterContext.minMedkitToReload = options.minMedkitToReload;
            specialModifiersCharacterContext.medkitReloadSpeed = options.medkitReloadSpeed;
            specialModifiersCharacterContext.minDistanceToHeal = options.minDistanceToHeal;

            specialModifiersCharacterContext.skillsTacticalPointsPriorities = skillsTacticalPointsPriorities;

            // Init here is paired with the Fini at the end of the method.
            specialModifiersCharacterContext.Init();
            SpecialModifiersCharacter.SetUnitTestContext(specialModifiersCharacterContext);


            int docsCount = options.twoDoctors ? 2 : 1;

            Character[] doctors = new Character[docsCount];

            for (int i = 0; i < docsCount; i++)
            {
                Character character = TestHelper.CreateEnemyCharacter("doc_" + i, 15, 10, 10, 10);
                doctors[i] = character;
                character.EnableTrainEntering = false;

                character.HealSkill.SkillLevel = 12;

                Assert.IsTrue(character.MaxWalkSpeed > 0);
                // Heal speed and kit size come from this doctor's slot in the option arrays;
                // MedkitHp is then set to MedkitBaseHp so the doctor starts with its kit at base
                // level.
                character.HealSkill.SetHealSpeed(options.doctorsHealSpeedCoefficient[i]);
                character.HealSkill.SetMedKitHP(options.doctorsMedkitHp[i]);
                character.MedkitHp = character.MedkitBaseHp;

                CharacterManager.instance.Add(character);
            }

            int patientsCount = options.twoPatients ? 2 : 1;

            Character[] patients = new Character[patientsCount];

            for (int i = 0; i < patientsCount; i++)
            {
                Character character = TestHelper.CreateEnemyCharacter("patient_" + i, 15, 10, 10, 10);
                patients[i] = character;
                character.EnableTrainEntering = false;

                character.RevolverSkill.SkillLevel = 5;

                CharacterManager.instance.Add(character);
            }


            TestHelper.CreateTrain(100, 5, 3, 3, 1);
            MiniGameContext context =
                (options.twoHospitals)
                    ? MiniGame.Factory.Instance.GetContextFromUri(MiniGame2HospitalsContextUri)
                    : MiniGame.Factory.Instance.GetContextFromUri(MiniGameContextUri);
            // The mini-game sits at the origin facing -Z, and its object scheme is generated
            // before the objects are created from it.
            MiniGame miniGame = MiniGame.Factory.Instance.CreateModel(context);
            miniGame.Position = Vector3.zero;
            miniGame.Direction = -Vector3.forward;


            miniGame.GenerateMiniGameObjectsScheme();
            miniGame.CreateMiniGameObjects(false);

            WaypointNode waypointNode = miniGame.GetWaypointNode(0);

            // Every character in CharacterManager, not only doctors and patients, gets the
            // mini-game data and starts at waypoint 0, so all start positions are the same point.
            List<Character> characters = CharacterManager.instance.Entities();

            Vector3[] characterStartPositions = new Vector3[characters.Count];

            for (int i = 0, iMax = characters.Count; i < iMax; i++)
            {
                Character character = characters[i];

                character.MiniGameData = new MiniGameData(miniGame, miniGame.Id, waypointNode);
                character.Position = characterStartPositions[i] = waypointNode.GetWorldPosition();
            }


            // The first run lets the scenario settle before any damage is dealt.
            TestHelper.Update(options.timeBeforeDamage);

            float damageRelativeAmount = options.relativeDamageAmount;

            float[] damage = new float[patientsCount];

            for (int i = 0; i < patientsCount; i++)
            {
                Character character = patients[i];
                // Damage is a fraction of current HP: with 100 HP and 0.5, 50 is dealt. The
                // expected HP is BaseHp minus 50 times the survive skill's damage coefficient,
                // which relies on HP still equaling BaseHp before the hit.
                float damageToCharacter = damage[i] = character.Hp*damageRelativeAmount;
                character.AcceptDamage(damageToCharacter);

                Assert.IsTrue(
                    Mathf.Approximately(character.Hp,
                        character.BaseHp - damageToCharacter*character.SurviveSkill.AcceptDamageCoefficient)
                );
            }


            TestHelper.Update(options.timeToHeal);

            for (int i = 0; i < patientsCount; i++)
            {
                Character patient = patients[i];

                // Patient i is paired with doctor i, or with the last doctor when there are fewer
                // doctors; with one doctor and two patients, patient 1 uses doctors[0].
                Character doctor = (doctors.Length - 1 < i) ? doctors[doctors.Length - 1] : doctors[i];

                Assert.IsTrue(doctor.HealSkill.CanHeal(patient));
                // Healed means back to BaseHp. Since every start position is the same waypoint,
                // the position check shows the patient has moved off it.
                Assert.IsTrue(Mathf.Approximately(patient.Hp, patient.BaseHp));

                Assert.IsTrue(patient.Position != characterStartPositions[i]);

                Assert.IsTrue(patient.Hp > patient.BaseHp - damage[i]*patient.SurviveSkill.AcceptDamageCoefficient);
            }

            // Finalizes the test context and the global one, undoing the setup done at the start
            // of the method.
            specialModifiersCharacterContext.Fini();
            SpecialModifiersCharacter.Fini();
        }

        [Test]
        public void EnemyFindPatientAndHealTest()
        {
            // One doctor, one patient and one hospital, with fixed healing time, reload threshold
            // and reload speed.
            CheckPatientsHealingOptions patientHealingTestOptions = new CheckPatientsHealingOptions();
            patientHealingTestOptions.Reset();

            patientHealingTestOptions.basicHealingTime = 1f;
            patientHealingTestOptions.minMedkitToReload = 0.4f;
            patientHealingTestOptions.medkitReloadSpeed = 2f;

            CheckPatientsHealing(patientHealingTestOptions);
        }


        [Test]
        public void EnemyFindPatientAndHeal2HosptialsTest()
        {
            // Two hospitals, the doctor's heal speed halved to 15, a tighter healing distance of
            // 0.05, and 40 units allowed for healing.
            CheckPatientsHealingOptions patientHealingTestOptions = new CheckPatientsHealingOptions();
            patientHealingTestOptions.Reset();

            patientHealingTestOptions.basicHealingTime = 1f;
            patientHealingTestOptions.minMedkitToReload = 0.4f;
            patientHealingTestOptions.medkitReloadSpeed = 2f;
            patientHealingTestOptions.minDistanceToHeal = 0.05f;

            patientHealingTestOptions.doctorsHealSpeedCoefficient[0] = 15f;

            patientHealingTestOptions.twoHospitals = true;

            patientHealingTestOptions.timeToHeal = 40;

            CheckPatientsHealing(patientHealingTestOptions);
        }

        [Test]
        public void EnemyFind2PatientsAndHealTest()
        {
            // Two patients for one doctor, who gets a heal speed of 180; damage comes after 15
            // units and healing gets 90.
            CheckPatientsHealingOptions patientHealingTestOptions = new CheckPatientsHealingOptions();
            patientHealingTestOptions.Reset();

            patientHealingTestOptions.basicHealingTime = 0.8f;
            patientHealingTestOptions.minMedkitToReload = 0.4f;
            patientHealingTestOptions.doctorsHealSpeedCoefficient[0] = 180f;

            patientHealingTestOptions.timeBeforeDamage = 15;
            patientHealingTestOptions.timeToHeal = 90;

            patientHealingTestOptions.twoPatients = true;

            CheckPatientsHealing(patientHealingTestOptions);
        }

        [Test]
        public void EnemyFind2PatientsAndHeal2HosptialsTest()
        {
            // The two-patient case again, in the two-hospital mini-game.
            CheckPatientsHealingOptions patientHealingTestOptions = new CheckPatientsHealingOptions();
            patientHealingTestOptions.Reset();

            patientHealingTestOptions.basicHealingTime = 0.8f;
            patientHealingTestOptions.minMedkitToReload = 0.4f;
            patientHealingTestOptions.doctorsHealSpeedCoefficient[0] = 180f;

            patientHealingTestOptions.timeBeforeDamage = 15;
            patientHealingTestOptions.timeToHeal = 90;

            patientHealingTestOptions.twoPatients = true;
            patientHealingTestOptions.twoHospitals = true;

            CheckPatientsHealing(patientHealingTestOptions);
        }

        [Test]
        public void EnemyFindPatientAndHeal2DoctorsTest()
        {
            // Two doctors with kits of 40 and 20 HP and one patient, who is paired with doctor 0
            // and given 60 units to heal.
            CheckPatientsHealingOptions patientHealingTestOptions = new CheckPatientsHealingOptions();
            patientHealingTestOptions.Reset();

            patientHealingTestOptions.basicHealingTime = 1f;
            patientHealingTestOptions.minMedkitToReload = 0.4f;
            patientHealingTestOptions.medkitReloadSpeed = 2f;

            patientHealingTestOptions.twoDoctors = true;

            patientHealingTestOptions.timeToHeal = 60;

            patientHealingTestOptions.doctorsMedkitHp[0] = 40;
            patientHealingTestOptions.doctorsMedkitHp[1] = 20;

            CheckPatientsHealing(patientHealingTestOptions);
        }

        [Test]
        public void EnemyFind2PatientsAndHeal2DoctorsTest()
        {
            // Two doctors and two patients, each patient paired with the doctor of the same index,
            // with 80 units to heal.
            CheckPatientsHealingOptions patientHealingTestOptions = new CheckPatientsHealingOptions();
            patientHealingTestOptions.Reset();

            patientHealingTestOptions.basicHealingTime = 1f;
            patientHealingTestOptions.minMedkitToReload = 0.4f;
            patientHealingTestOptions.medkitReloadSpeed = 2f;

            patientHealingTestOptions.twoDoctors = true;
            patientHealingTestOptions.twoPatients = true;

            patientHealingTestOptions.timeToHeal = 80;

            patientHealingTestOptions.doctorsMedkitHp[0] = 40;
            patientHealingTestOptions.doctorsMedkitHp[1] = 20;

            CheckPatientsHealing(patientHealingTestOptions);
        }

        [Test]
        public void EnemyFind2PatientsAndHeal2Doctors2HosptialsTest()
        {
            // The two-doctor, two-patient case in the two-hospital mini-game, with 60 units to
            // heal.
            CheckPatientsHealingOptions patientHealingTestOptions = new CheckPatientsHealingOptions();
            patientHealingTestOptions.Reset();

            patientHealingTestOptions.basicHealingTime = 1f;
            patientHealingTestOptions.minMedkitToReload = 0.4f;
            patientHealingTestOptions.medkitReloadSpeed = 2f;

            patientHealingTestOptions.twoDoctors = true;
            patientHealingTestOptions.twoPatients = true;
            patientHealingTestOptions.twoHospitals = true;

            patientHealingTestOptions.timeToHeal = 60;

            patientHealingTestOptions.doctorsMedkitHp[0] = 40;
            patientHealingTestOptions.doctorsMedkitHp[1] = 20;

            CheckPatientsHealing(patientHealingTestOptions);
        }
    }
