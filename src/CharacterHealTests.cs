/*
 * Tests healing between characters on a test train through the GOAP planner. The cases cover a
 * successful heal, a heal that breaks off when the patient moves out of reach, a heal aimed at an
 * enemy off the train, and a heal that carries on while the healer is attacked. SetUp builds a
 * fresh train before every test. Each test damages a patient to half HP, points the healer at it,
 * plans Heal, then steps the simulation with TestHelper.Update and checks the planner's actions,
 * states and HP.
 */
using GOAP;
using NUnit.Framework;
using UnityEngine;

[TestFixture]
    internal class CharacterHealTests : BaseTest
    {
        [SetUp]
        public override void SetupTest()
        {
            base.SetupTest();
            TestHelper.CreateTrain(2000, 2, 7, 3, 1);
        }

        [Test]
        public void CharacterHealAllyCharacter()
        {
            Character healer = TestHelper.CreateAllyCharacter("healer");

            healer.HealSkill.SkillLevel = 5;
            Train.userTrain.SpawnCharacter(healer);
            
            Character patient = TestHelper.CreateAllyCharacter("patient");
            Train.userTrain.SpawnCharacter(patient);
         
            TestHelper.MoveCharacterTo(patient, 3, 0, 50, 0, 0);

            // Half the base HP is taken away so the patient is below full HP and CanHeal holds.
            patient.AcceptDamage(patient.BaseHp * 0.5f, false, new Vector3());
            
            float initialHp = patient.Hp;

            Assert.IsTrue(healer.HealSkill.CanHeal(patient));

            // Faces the healer toward the patient before the update.
            healer.Direction = (patient.Position - healer.Position).normalized;

            Singleton<Planner>.instance.Heal(healer, patient);
            // Advances just past basicHealingTime, enough to move into range and start healing.
            TestHelper.Update(SpecialModifiersCharacter.Context.basicHealingTime + 0.1f, false);
            
            float distancePatientToTrain = healer.DistanceTo(patient);
            
            // The planner is expected to have brought the healer within 1 unit of the patient.
            Assert.IsTrue(distancePatientToTrain <= 1f);
            Assert.IsTrue(healer.PrimaryState == BaseState.Factory.Heal);
            Assert.IsTrue(patient.Hp > initialHp);
        }

        [Test]
        public void NotInRangeHealingBreak()
        {
            Character healer = TestHelper.CreateAllyCharacter("healer");

            healer.HealSkill.SkillLevel = 5;
            Train.userTrain.SpawnCharacter(healer);

            Character patient = TestHelper.CreateAllyCharacter("patient");
            Train.userTrain.SpawnCharacter(patient);
            
            TestHelper.MoveCharacterTo(patient, 3, 0, 50, 0, 0);

            patient.AcceptDamage(patient.BaseHp*0.5f, false, new Vector3());

            Assert.IsTrue(healer.HealSkill.CanHeal(patient));

            float initialHp = patient.Hp;

            Singleton<Planner>.instance.Heal(healer, patient);

            healer.Direction = (patient.Position - healer.Position).normalized;
            // A short first step starts the action; its 0.1 s also counts toward healing, as the
            // expected value below adds it.
            TestHelper.Update(0.1f);
            
            Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(healer, typeof (Heal)));            
            Assert.IsTrue(healer.DistanceTo(patient) <= 1f);

            float dHp = SpecialModifiersCharacter.Context.basicHealingTime;
            healer.Direction = (patient.Position - healer.Position).normalized;
            TestHelper.Update(dHp);
                
            // While the heal goes on, the patient's state is UnderTreatment.
            Assert.AreEqual(patient.PrimaryState, BaseState.Factory.UnderTreatment);    
            
            float healingSpeed = healer.HealSkill.HealingSpeed;
            float healValue = healingSpeed * (dHp + 0.1f);
            
            // An exact float comparison: the HP gain must equal HealingSpeed times the total
            // elapsed time, basicHealingTime + 0.1.
            Assert.AreEqual(initialHp + healValue, patient.Hp);    
            // The heal must not have reached full HP yet, or the break-off check below would show
            // nothing.
            Assert.IsTrue(patient.Hp < patient.BaseHp);   
            
//мувимся точку невдоступную
            TestHelper.MoveCharacterTo(patient, 1, 0, 10, 0, 0);
            
            healer.Direction = (patient.Position - healer.Position).normalized;
            TestHelper.Update(1);
            // After the move, the Heal action is expected to be dropped and the patient released
            // from UnderTreatment.
            Assert.IsTrue(!Singleton<Planner>.instance.UnitHasAction(healer, typeof (Heal)));
            
            Assert.IsTrue(!(patient.PrimaryState == BaseState.Factory.UnderTreatment));            
        }
        
        [Test]
        public void HealEnemyOutOfTrainTest()
        {
            Character healer = TestHelper.CreateAllyCharacter("doctor");
            healer.HealSkill.SkillLevel = 4;
            
            Character patient = TestHelper.CreateEnemyCharacter("patient");

            Train.userTrain.SpawnCharacter(healer, 1, 1, 0);
            
            // The enemy is never spawned, so it has no parent (ParentId is -1).
            Assert.IsTrue(patient.ParentId == -1);

            Singleton<Planner>.instance.Heal(healer, patient);
            TestHelper.Update(1);
            
            // A heal on a target outside the train falls back to Idle.
            Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(healer, typeof (Idle)));
        }
        
        [Test]
        public void HealIsNotInterruptedByEnemyTest()
        {
            StubUnitTestPhysics physics = new StubUnitTestPhysics();
            // Stub physics takes the place of the projectile manager's collision physics, so hits
            // depend only on the positions registered below.
            Singleton<Damage.ProjectileBlocks.BlockProjectileManager>.instance.BaseCollisionPhysics = physics;
            
            Character healer = TestHelper.CreateAllyCharacter("healer");

            healer.HealSkill.SkillLevel = 5;
            Train.userTrain.SpawnCharacter(healer);

            Character patient = TestHelper.CreateAllyCharacter("patient");
            patient.RevolverSkill.SkillLevel = 5;

            // Both weapons are removed from the patient.
            patient.MeleeWeapon = null;
            patient.RangedWeapon = null;
            
            Train.userTrain.SpawnCharacter(patient);
            
            TestHelper.MoveCharacterTo(patient, 3, 0, 50, 0, 0);

            patient.AcceptDamage(patient.BaseHp * 0.5f, false, new Vector3());

            Assert.IsTrue(healer.HealSkill.CanHeal(patient));

            Singleton<Planner>.instance.Heal(healer, patient);

            healer.Direction = (patient.Position - healer.Position).normalized;
            TestHelper.Update(0.1f);
            
            Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(healer, typeof (Heal)));

			Character enemy = TestHelper.CreateEnemyCharacter("enemy");
            enemy.MeleeSkill.SkillLevel = 5;

            // The enemy is spawned in the healer's carriage, as the ParentId assertion confirms.
            Train.userTrain.SpawnCharacter(enemy, null, healer.ParentId);
            
            // Each character is registered at the other's weapon offset, so the stub reports hits
            // in both directions.
            physics.AddDamagealbeForPosition(enemy, enemy.Position, healer.WeaponOffsetPosition);
            physics.AddDamagealbeForPosition(healer, healer.Position, enemy.WeaponOffsetPosition);
            Assert.AreEqual(healer.ParentId, enemy.ParentId);

            Assert.IsTrue(patient.Hp < patient.BaseHp);
            float patientHp = patient.Hp;
            Assert.IsTrue(Mathf.Approximately(healer.Hp, healer.BaseHp));
            
            Singleton<Planner>.instance.Attack(enemy, healer);
            // Simulates 3 seconds in 0.01 steps while the enemy attacks the healer.
            TestHelper.Update(3, true, 0.01f);

            Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(enemy, typeof (MeleeAttack)));
            Assert.IsTrue(healer.Hp < healer.BaseHp);
            // The healer is damaged yet keeps its Heal action, and the patient's HP still rises.
            Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(healer, typeof (Heal)));
            Assert.IsTrue(patient.Hp > patientHp);
        }
    }
