/*
 * NUnit tests for how a `Character` derives its stats and morale. `SetUp` rebuilds a shared
 * `CharacterContext` before every test. Each test builds a character through the generic
 * `BaseFactory` and checks its properties against values recomputed from the coefficients in
 * `BaseSpecialModifiers`. The morale tests first call `SurviveSkill.InitWithContext` with a custom
 * `SurviveSkillContext`, since `BaseMorale` and the decline and growth rates come from that skill.
 * Most float checks use `Tollerance` or `Mathf.Approximately` rather than exact equality.
 */
using UnityEngine;
using NUnit.Framework;
using System;

[TestFixture]
public class CharacterPropertiesTest : BaseTest
{
    CharacterContext _context;
    /// <summary>
    /// Absolute error allowed when a recomputed stat is compared with the character's value, so
    /// float rounding does not fail the asserts.
    /// </summary>
    readonly float Tollerance = 1E-05f;

    [SetUp]
    public void SetUp()
    {
        base.SetupTest();

		// Fresh context per test, so stat or morale changes made by one test never reach the next.
		// Strength 5, agility 1 and will 4 are the inputs the morale tests build on.
		_context = new CharacterContext
				{ 
					agility = 1,
				isAIControlled = false,
					meleeWeaponUri = string.Empty,
					viewUri = null,
					name = "asdasd",
					parentId = 3, 
					strength = 5,
				will = 4
				};
    }


    [Test]
    public void CreationTest()
    {
		// Uses its own context rather than `_context` because this test needs a `walkSpeed` and a
		// skill context for extinguishing.
		CharacterContext characterContext = new CharacterContext
				{
					agility = 1,
				isAIControlled = false,
					meleeWeaponUri = string.Empty,
					viewUri = null,
					name = "asdasd",
					parentId = 3, 
					strength = 5,
					walkSpeed = 4,
				};
		characterContext.skillContext = new CharacterSkillContext
				{ 
					extinguishSkillContext = new SkillCreationContext { experience = 0, level = 0}
				};

        Character character = BaseFactory<Character, CharacterView, PersonController, CharacterContext, CharacterHolder, Character.Factory>.Instance.CreateModel(characterContext);

        // Expected values: HP is `hpCoefficient` × strength, run speed is
        // `characterRunSpeedCoefficient` × walk speed, and evasion is `evasionCoefficient` ×
        // agility.
        float hp = BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.hpCoefficient * characterContext.strength;
        float walkSpeed = characterContext.walkSpeed;
        float runSpeed = BaseSpecialModifiers <SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.characterRunSpeedCoefficient * walkSpeed;
        float evasion = BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.evasionCoefficient * characterContext.agility;

        Assert.IsTrue(Math.Abs(hp - character.Hp) < Tollerance);
        Assert.IsTrue(Math.Abs(walkSpeed - character.MaxWalkSpeed) < Tollerance);
        Assert.IsTrue(Math.Abs(runSpeed - character.MaxRunSpeed) < Tollerance);
        Assert.IsTrue(Math.Abs(evasion - character.Evasion) < Tollerance);

        // Strength goes from 5 to 15 and agility from 1 to 9. The asserts below check that HP and
        // evasion follow the new values while walk and run speed stay as before.
        character.Strength += 10;
        character.Agility += 8;
       
        hp = BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.hpCoefficient * character.Strength;
        walkSpeed = characterContext.walkSpeed;
        runSpeed = BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.characterRunSpeedCoefficient * walkSpeed;
        evasion =  BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.evasionCoefficient * character.Agility;

        Assert.IsTrue(Math.Abs(hp - character.Hp) < Tollerance);
        Assert.IsTrue(Math.Abs(walkSpeed - character.MaxWalkSpeed) < Tollerance);
        Assert.IsTrue(Math.Abs(runSpeed - character.MaxRunSpeed) < Tollerance);
        Assert.IsTrue(Math.Abs(evasion - character.Evasion) < Tollerance);
    }

    [Test]
    public void CharacterMoraleDirectDamageTest()
    {
        // Morale decline and base morale both depend on the survive skill, so it is re-initialised
        // here with known coefficients before anything is measured.
        SurviveSkillContext skillContext = new SurviveSkillContext { moraleDeclineCoefficient = 10, moraleCoefficient = 1 };
        Character character = BaseFactory<Character, CharacterView, PersonController, CharacterContext, CharacterHolder, Character.Factory>.Instance.CreateModel(_context);
        character.SurviveSkill.InitWithContext(skillContext);
        character.WillPower = _context.will;

        // Base morale is will × `MoraleCoefficient`, here 4 × 1 = 4, and a new character starts at
        // full morale.
        Assert.IsTrue(Mathf.Approximately(character.BaseMorale, character.WillPower * character.SurviveSkill.MoraleCoefficient));
        Assert.IsTrue(Mathf.Approximately(character.BaseMorale, character.Morale));

        float m = character.Morale;
        // A direct hit of 35% of current morale is 1.4 of 4. The expected loss is that amount ×
        // `MoraleDeclineRate`, clamped to [0, current morale] so morale never goes below zero.
        float dMoraleDirect = character.Morale * 0.35f;
        character.AcceptMoraleDamage(dMoraleDirect);
        float mUD = m -= Mathf.Clamp(dMoraleDirect * character.MoraleDeclineRate, 0, m);

        Assert.IsTrue(Mathf.Approximately(mUD, character.Morale));
        Assert.IsTrue(character.BaseMorale > character.Morale);

        m = character.Morale;
        // A negative amount clamps to a zero loss, so morale must stay as it was and must not
        // rise.
        dMoraleDirect = -15;
        character.AcceptMoraleDamage(dMoraleDirect);
        Assert.IsTrue(Mathf.Approximately(m, character.Morale));
        Assert.IsTrue(character.BaseMorale > character.Morale);
    }

    [Test]
    public void CharacterMoraleHpDamageTest()
    {   
        // `WillPower` is not set here, so base morale is whatever will × coefficient the factory
        // produced.
        SurviveSkillContext skillContext = new SurviveSkillContext { moraleCoefficient = 10 };
        Character character = BaseFactory<Character, CharacterView, PersonController, CharacterContext, CharacterHolder, Character.Factory>.Instance.CreateModel(_context);
        character.SurviveSkill.InitWithContext(skillContext);

        Assert.IsTrue(Mathf.Approximately(character.BaseMorale, character.WillPower * character.SurviveSkill.MoraleCoefficient));
        Assert.IsTrue(Mathf.Approximately(character.BaseMorale, character.Morale));

        float m = character.Morale;
        float hp = character.Hp;
        float damage = hp * 0.55f;

        character.AcceptMoraleDamageFromHp(hp, damage);
        // HP-based loss uses the fraction of HP taken, for example 0.55, times
        // `MoraleDeclineRate`, clamped to [0, current morale].
        float mUD = m -= Mathf.Clamp(damage / hp * character.MoraleDeclineRate, 0, m);

        Assert.IsTrue(Mathf.Approximately(mUD, character.Morale));
        Assert.IsTrue(character.BaseMorale > character.Morale);

        // Negative damage must leave morale at the value reached after the first hit.
        damage = -121;
        character.AcceptMoraleDamageFromHp(hp, damage);
        Assert.IsTrue(Mathf.Approximately(mUD, character.Morale));
        Assert.IsTrue(character.BaseMorale > character.Morale);

        float bM = character.BaseMorale;
        // `ResetMorale` restores morale to the unchanged base value.
        character.ResetMorale();

        Assert.IsTrue(Mathf.Approximately(character.BaseMorale, bM));
        Assert.IsTrue(Mathf.Approximately(character.BaseMorale, character.Morale));

        m = bM;
        hp = character.Hp;
        damage = hp * 0.25f;
        character.AcceptDamage(damage);

        // `AcceptDamage` scales the HP fraction by `SurviveSkill.AcceptDamageCoefficient` before
        // applying the decline rate.
        mUD = m -= Mathf.Clamp((damage * character.SurviveSkill.AcceptDamageCoefficient / hp) * character.MoraleDeclineRate, 0, m);
        Assert.IsTrue(Mathf.Approximately(mUD, character.Morale));

        character.ResetMorale();
        // The second hit takes 40% of the remaining HP against 20% for the first, so it must cost
        // more morale than the first did.
        character.AcceptDamage(character.Hp * 0.2f);
        float mTemp = character.Morale;
        float diff = character.BaseMorale - mTemp;
        character.AcceptDamage(character.Hp * 0.4f);
        Assert.IsTrue((mTemp - character.Morale) > diff);
    }

    [Test]
    public void CharacterMoraleUpdateTest()
    {
        SurviveSkillContext skillContext = new SurviveSkillContext { moraleDeclineCoefficient = 100, moraleCoefficient = 30 };
        // Raises the restore amplifier of the first level modifier so the regeneration term is
        // clearly nonzero.
        skillContext.levelModifiers[0].moraleRestoreRateApmlifier = 10;
        Character character = BaseFactory<Character, CharacterView, PersonController, CharacterContext, CharacterHolder, Character.Factory>.Instance.CreateModel(_context);
        character.SurviveSkill.InitWithContext(skillContext);
        character.WillPower = _context.will;

        Assert.IsTrue(Mathf.Approximately(character.BaseMorale, character.WillPower * character.SurviveSkill.MoraleCoefficient));
        Assert.IsTrue(Mathf.Approximately(character.BaseMorale, character.Morale));
        float hp = character.Hp;

        float damage = hp * 0.5f;
        character.AcceptDamage(damage);
        
        float m = character.Morale;

        //пропуск без регенерации
        float dt = 0.1f;
        character.UpdateMorale(dt);
        float baseMorale = character.BaseMorale;
        float moraleRestoreRate = (character.IsEnemy ? character.SurviveSkill.MoraleGrowCoefficientEnemy : character.SurviveSkill.MoraleGrowCoefficient) * character.WillPower;
        // Expected growth: morale + dt × ((morale + 1) / base) × (grow speed + restore rate),
        // clamped to [0, base]. The rate grows with current morale, and the +1 keeps it above zero
        // when morale is 0. Restore rate is the enemy or ally grow coefficient × will power.
        float er = Mathf.Clamp(m + dt * ((m + 1) / character.BaseMorale) * (character.SurviveSkill.MoraleGrowSpeed + moraleRestoreRate), 0, baseMorale);
        Assert.IsTrue(Mathf.Approximately(er, character.Morale));
        Assert.IsTrue(character.Morale > m);

        m = character.Morale;
        // A step 10 s longer than the time the base grow speed alone needs to close the gap, so
        // morale must saturate exactly at base.
        dt = (baseMorale - m) / character.SurviveSkill.MoraleGrowSpeed + 10;
        character.UpdateMorale(dt);
        Assert.IsTrue(Mathf.Approximately(baseMorale, character.Morale));
        Assert.IsTrue(character.Morale > m);

        //пропуск с регенерацией
        character.AcceptDamage(character.Hp);
        m = character.Morale;
        Assert.IsTrue(m < baseMorale);
        dt = (baseMorale - m) / character.SurviveSkill.MoraleGrowSpeed + 10;
        // The same check through the full `Update` rather than `UpdateMorale`, after a hit that
        // empties HP.
        character.Update(dt);
        Assert.IsTrue(Mathf.Approximately(baseMorale, character.Morale));
        Assert.IsTrue(character.Morale > m);


        // From zero morale, one 0.1 s step must give a small positive morale still below base.
        character.SetMorale(0);
        dt = 0.1f;
        character.Update(dt);
        er = Mathf.Clamp(dt * (1 / character.BaseMorale) * character.SurviveSkill.MoraleGrowSpeed, 0, baseMorale);
        Assert.IsTrue((character.Morale > 0) && (character.Morale < character.BaseMorale));
    }
}
