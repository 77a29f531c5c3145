/*
 * Checks that a character's progress survives a save and restore. A snapshot is taken as a
 * `CharacterModifiersContext`, the first character is killed, and the snapshot is applied to a
 * freshly created character with the same base stats.
 */
using NUnit.Framework;

[TestFixture]
public class CharacterSaveTests : BaseTest
{
    [Test]
    public void CharacterSaveLevelTest()
    {
        Character firstCharacter = TestHelper.CreateAllyCharacter("Josef", 30, 15, 15, 10);
        int level = firstCharacter.Level;
        // Experience needed for the next character level. Granting exactly this through the
        // revolver skill must raise the level by one.
        int expToLvl = BaseSpecialModifiers<SpecialModifiersSkills, SpecialModifiersSkillsContextHolder, SpecialModifiersSkillsContext>.Context.GetExperienceByCharacterLevel(level + 1);
        Assert.IsTrue(firstCharacter.RevolverSkill.SkillGroup == ESkillGroup.Agility);
        firstCharacter.GainExperience(expToLvl, ESkillKind.Revolver, true);
        Assert.IsTrue(firstCharacter.Level == level + 1);
        int preSaveAgility = firstCharacter.Agility;

        // The snapshot is taken before `Kill`, so it reflects the levelled-up state.
        CharacterModifiersContext firstContext = new CharacterModifiersContext(firstCharacter);
        firstCharacter.Kill();

        Character secondCharacter = TestHelper.CreateAllyCharacter("Josef_recreated", 30, 15, 15, 10);
        // Applying the snapshot must reproduce both the gained level and the agility the first
        // character had.
        secondCharacter.ApplyModifiers(firstContext);

        Assert.IsTrue(secondCharacter.Level == level + 1);
        Assert.IsTrue(secondCharacter.Agility == preSaveAgility);
    }
}
