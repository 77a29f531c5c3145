/*
 * A repair point that forwards repairs to the IFixable it is attached to, while being an IFixable
 * itself; it reads BaseHp and RelativeHp from that target. AcceptFix marks it UnderRepair, counts
 * experience for the receiver, passes the hp on and pays out experience when hp is left over.
 * ResetState returns it to Enabled, and Destroy tells the target to drop this point.
 */
using UnityEngine;

public class FixPoint : TypedModel<FixPointContext, FixPoint>, IFixable
{
    public FixPoint()
    {

    }

    public IFixable Fixable { get; set; }
    public float ExperiencePerHp { get; private set; }
    public float ExperiencePerComplete { get; private set; }

    private float _hp;
    private ExperienceHolder _experienceHolder = null;
    public bool allowPlaySoundOnCreate = false;

    public float Hp
    {
        get { return _hp; }
        set
        {
            // Every assignment of zero or less removes the point from FixManager and destroys it.
            if (value <= 0.0f)
            {
                Singleton<FixManager>.instance.Remove(this);
                Destroy();
            }

            _hp = value;
        }
    }

    public float BaseHp
    {
        get { return Fixable.BaseHp; }
    }

    protected override FixPoint InitWithContext(FixPointContext context)
    {
        Id = NextId;
        allowPlaySoundOnCreate = true;
        Position = Vector3.zero;

        ExperiencePerHp = SpecialModifiersSkills.Context.fixExperiencePerHPCost;
        ExperiencePerComplete = SpecialModifiersSkills.Context.fixExperienceCost;

        // The experience pool is sized from the context's baseHp, not from the target's BaseHp.
        _experienceHolder = new ExperienceHolder(
            ExperiencePerComplete, 
            ExperiencePerHp, 
            context.baseHp, true
                                   );
    
        return this;
    }

    public float AcceptFix(float hp, IExperienceReceiver receiver)
    {
        PrimaryState = BaseState.Factory.UnderRepair;

        _experienceHolder.AddValue(receiver, ESkillKind.Fix, hp);

        // Fixable must be set first; the receiver is not passed on to the target.
        var remaind = Fixable.AcceptFix(hp, null);

        // Experience is paid out only when the target returns a positive remainder.
        if (remaind > 0.0f)
            _experienceHolder.DistributeExperience();

        return remaind;
    }

    public void DisposeFixPoint(FixPoint fixPoint)
    {

    }

    public void ResetState()
    {
        // Only moves out of UnderRepair; any other state is kept.
        if (PrimaryState == BaseState.Factory.UnderRepair)
            PrimaryState = BaseState.Factory.Enabled;
    }

    public override void Destroy()
    {
        if (Fixable != null)
            Fixable.DisposeFixPoint(this);

        base.Destroy();
    }

    public float RelativeHp
    {
        get { return Fixable.RelativeHp; }
    }

    public class Factory :
        BaseFactory<FixPoint, FixPointView, FixPointController, FixPointContext, FixPointContextHolder, FixPoint.Factory>
    {
        public const string MainFixPointURI = "Database/System/InteractiveObj/FixPoints/Model/FixPoint_model";

        protected override FixPoint InternalCreateModel(FixPointContext context)
        {
            return new FixPoint().InitWithContextMain(context);
        }
    }
}
