/*
 * MonoBehaviour that carries a serialized skill context on a prefab and exposes it read-only for
 * BaseSkill.GetSkillContextFromStorage.
 */
using UnityEngine;

public abstract class BaseSkillContextHolder<TContext, TModifier> : MonoBehaviour where TContext : BaseSkillContext<TModifier> where TModifier : BaseSkillLevelModifier
{
    [SerializeField] TContext context;

    public TContext Context
    {
        get { return context; }
    }
}
