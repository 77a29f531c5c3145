/*
 * Caches per-level healing speed, medkit HP and the HP fraction up to which a patient can be
 * healed, refreshing them on init and on each level change. CanHeal combines the current level
 * with that fraction. GetSkillInfo and CompareSkills turn modifiers into localized, colored
 * tooltip rows for one level or for the step between two.
 */
using System.Collections.Generic;

public class HealSkill : BaseSkill<HealSkillContext, HealSkillLevelModifier, HealSkillContextHolder, HealAbility>
{
    private const string HealingSpeedString = "HEALING SPEED";
	private const string MedKitBaseHpString = "MEDKIT BASE HP";

    public float MaxHealHpCoefficient { get; private set; }
    public float HealingSpeed { get; private set; }
    public float MedKitBaseHp { get; private set; }

    public override string UnitTestStorageUri => "HealSkillUnitTest";
    public override string StorageUri => "HealSkill";
    public override ESkillGroup SkillGroup => ESkillGroup.Intellect;
    public override ESkillKind SkillKind => ESkillKind.Heal;

	protected override void InternalSkillInit(HealSkillContext context)
    {
        UpdateVariables(SkillLevel);
    }

    protected override void InternalOnLevelChanged(int value)
    {
        UpdateVariables(value);
		base.InternalOnLevelChanged(value);
    }

    public bool CanHeal(Character patient)
    {
        // The cap is inclusive and scales the patient's base HP: with base HP 100 and a
        // coefficient of 0.8, a patient at exactly 80 HP can be healed but one at 81 cannot. At
        // level 0, healing is never allowed.
        return SkillLevel > 0 && patient.Hp <= patient.BaseHp * MaxHealHpCoefficient;
    }

    private void UpdateVariables(int skillLevel)
    {
        // skillLevel indexes Modifiers directly and must name an existing entry.
        var value = Modifiers[skillLevel];
        MaxHealHpCoefficient = value.maxHealHpCoefficient;
        HealingSpeed = value.healingSpeed;
        MedKitBaseHp = value.medkitBaseHp;
    }

    public void SetHealSpeed(float healSpeed)
    {
    }

    public void SetMedKitHP(float medKitHp)
    {
    }

    public override List<ItemInfo> GetSkillInfo(int skillLevel)
    {
        var levelModifier = Modifiers[skillLevel];
        var list = new List<ItemInfo>();

        // Healing speed is always listed, and the medkit row follows only when its HP is nonzero.
        list.Add(new ItemInfo(HealingSpeedString.Localize(ELCategory.Tooltip), UIHelper.HealSpeedToString(levelModifier.healingSpeed).SetColor(captionColor)));
        if (MathHelper.AreFloatsNotEqual(levelModifier.medkitBaseHp, 0))
        {
            list.Add(new ItemInfo(MedKitBaseHpString.Localize(ELCategory.Tooltip),
                UIHelper.HealthPointsToString(levelModifier.medkitBaseHp).SetColor(captionColor)));
        }
        
        return list;
    }

    public override List<ItemInfo> CompareSkills(int lhs, int rhs, bool forceEquals = false)
    {
        var list = new List<ItemInfo>();

        // Rows are built only for two different, non-negative levels where lhs is below
        // MaxSkillLevel and rhs is at most MaxSkillLevel.
        if (lhs >= 0 && rhs >= 0 && lhs < MaxSkillLevel && rhs <= MaxSkillLevel && lhs != rhs)
        {
            var leftLevelModifier = Modifiers[lhs];
            var rightLevelModifier = Modifiers[rhs];

            // Right minus left, so going from 3 to 3.5 gives a positive 0.5 with a plus sign.
            var compareResult = rightLevelModifier.healingSpeed - leftLevelModifier.healingSpeed;
            var isNotZero = MathHelper.AreFloatsNotEqual(compareResult);
            if (isNotZero || forceEquals)
            {
                var prefix = compareResult > 0 ? "+" : string.Empty;
                list.Add(new ItemInfo(HealingSpeedString.Localize(ELCategory.Tooltip),
                    UIHelper.HealSpeedToString(rightLevelModifier.healingSpeed).SetColor(captionColor),
                    isNotZero ? ("(" + prefix + UIHelper.HealSpeedToString(compareResult) + ")").SetColor(skillPositive)
                        : string.Empty));
            }

            var medkitBaseHp = rightLevelModifier.medkitBaseHp - leftLevelModifier.medkitBaseHp;
            var isNotZeroMedkitBaseHp = MathHelper.AreFloatsNotEqual(medkitBaseHp);
            var isNotZeroNewMedkitBaseHp = MathHelper.AreFloatsNotEqual(rightLevelModifier.medkitBaseHp);
            // A right level without medkit HP gets no medkit row at all, whatever forceEquals
            // says.
            if (isNotZeroNewMedkitBaseHp)
            {
                if (isNotZeroMedkitBaseHp || forceEquals)
                {
                    var prefix = medkitBaseHp > 0 ? "+" : string.Empty;
                    list.Add(new ItemInfo(MedKitBaseHpString.Localize(ELCategory.Tooltip),
                        UIHelper.HealthPointsToString(rightLevelModifier.medkitBaseHp).SetColor(captionColor),
                        isNotZeroMedkitBaseHp ? ("(" + prefix + UIHelper.HealthPointsToString(medkitBaseHp) + ")").SetColor(skillPositive)
                            : string.Empty));
                }
            }
        }

        return list;
    }
}
