/*
 * Unity component exposing three serialized arrays of SkillToCharContext entries.
 */
using System;
using UnityEngine;


[Serializable]
public class SkillToCharContextHolder : MonoBehaviour
{
    public SkillToCharContext[] skills;
    public SkillToCharContext[] wantedSkills;
    public SkillToCharContext[] mercSkills;
}
