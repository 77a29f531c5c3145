/// <summary>
/// Names the skill kinds that skills and experience gains are keyed by, with None as the zero
/// value.
/// </summary>
public enum ESkillKind
{
    None,
    Revolver,
    Rifle,
    Melee,
    Tnt,
    Turret,
    Fix,
    Extinguish,
    Heal,
    Survive,
    Driving,
    Bow,
    Lead,
    Trade,
}
