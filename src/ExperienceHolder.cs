/*
 * Collects contributed values per receiver and skill kind and converts them into experience. Null
 * receivers are ignored. AddValue grants experience at once when instant gain is enabled, and it
 * always accumulates the value. DistributeExperience later pays out each accumulated total once,
 * scaled by the base value and the experience cost, and then clears the list.
 */
using System.Collections.Generic;

public class ExperienceHolder
{
    private class InvolvedReceiver
    {
		public IExperienceReceiver receiver;
		public ESkillKind skillKind;
		public float value;
	}

    private readonly float _experienceCost;
    private readonly float _experiencePerValue;
    private readonly float _baseValue;
    private readonly List<InvolvedReceiver> _involvedBuddies;
    private bool _experienceDistributed;
    private readonly bool _instantGainExperience;

    public ExperienceHolder(float experienceCost, float instantExperienceCost, float baseValue, bool instanceGainExperience)
    {
        _instantGainExperience = instanceGainExperience;
        _experienceCost = experienceCost;
        _experiencePerValue = instantExperienceCost;
        _baseValue = baseValue;
        _involvedBuddies = new List<InvolvedReceiver>();
    }

    public void AddValue(IExperienceReceiver receiverData, ESkillKind skilltype, float value)
    {
        if(receiverData == null)
        {
            return;
        }

        // Instant gain is paid on top of the later distribution, not instead of it, because the
        // value is still accumulated below.
        if(_instantGainExperience)
        {
            receiverData.GainExperience(value * _experiencePerValue, skilltype, true);
        }

        // Entries are keyed by receiver and skill kind together, so one receiver can hold separate
        // totals for different skills.
        var existsBuddy = _involvedBuddies.Find(r => r.receiver == receiverData && r.skillKind == skilltype);
        if(existsBuddy != null)
        {
            existsBuddy.value += value;
        }
        else
        {
            var newInvolvedBuddy = new InvolvedReceiver
            {
                receiver = receiverData,
                skillKind = skilltype,
                value = value
            };
            _involvedBuddies.Add(newInvolvedBuddy);
        }
    }

    public void DistributeExperience()
    {
        if(!_experienceDistributed && _involvedBuddies.Count > 0)
        {
            for(int i = 0, count = _involvedBuddies.Count; i < count; i++)
            {
                var buddy = _involvedBuddies[i];
                if(buddy != null)
                {
                    // Experience is proportional to the accumulated share of the base value: a
                    // value of 50 with base 100 and cost 20 gives 10. The base value must be
                    // nonzero.
                    var gainedExp = (buddy.value / _baseValue) * _experienceCost;
                    buddy.receiver.GainExperience(gainedExp, buddy.skillKind, true);
                }
            }
            _involvedBuddies.Clear();
        }
        // The flag is set even when nothing was collected. Any later call then does nothing,
        // including for values added afterwards.
        _experienceDistributed = true;
    }
}
