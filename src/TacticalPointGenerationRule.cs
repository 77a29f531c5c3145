/*
 * Describes how one tactical point kind is placed: amount, percent probability, fill range,
 * difficulty range and an ordered list of zones to draw from. probabilityF holds probability
 * scaled by 0.01, so 40 becomes 0.4, and CopyFrom and SetProbability keep it in step.
 */
using System;
using UnityEngine;

[Serializable]
public class TacticalPointGenerationRule
{
    public const float ProbabilityScaleFactor = 0.01f;
    public const int DefaultZonesCount = 3;

    public ETacticalPointKind kind;

    public int maximumAmount;

    public int probability; // [0, 100]

    public int fillFrom;
    public int fillTo;

    public int levelFrom;
    public int levelTo;

    public EMiniGameZoneKind[] zonesSequence;

    [NonSerialized]
    public int index;

    [NonSerialized]
    public float probabilityF;

    [NonSerialized]
    public float probabilityGapF;

    public TacticalPointGenerationRule()
    {
        // The default constructor allocates three zone slots, while the kind-only constructor
        // leaves zonesSequence null.
        zonesSequence = new EMiniGameZoneKind[DefaultZonesCount];
    }

    public TacticalPointGenerationRule(ETacticalPointKind kind)
    {
        this.kind = kind;
    }

    public TacticalPointGenerationRule(TacticalPointGenerationRule toCopy)
    {
        CopyFrom(toCopy);
    }

    public TacticalPointGenerationRule CopyFrom(TacticalPointGenerationRule toCopy)
    {
        kind = toCopy.kind;

        maximumAmount = toCopy.maximumAmount;

        probability = toCopy.probability;

        levelFrom = toCopy.levelFrom;
        levelTo = toCopy.levelTo;

        fillFrom = toCopy.fillFrom;
        fillTo = toCopy.fillTo;

        // The copy never shares an array with the source; an existing array of the same length is
        // reused, and a null or empty source leaves null.
        CopyZones(ref zonesSequence, toCopy.zonesSequence);

        index = toCopy.index;

        // Derived from the copied probability rather than copied, so it always matches probability
        // after the copy.
        probabilityF = probability * ProbabilityScaleFactor;

        return this;
    }

    /// <summary>
    /// A null zone list and an empty one compare equal because both count as zero entries;
    /// probabilityF is compared with Mathf.Approximately.
    /// </summary>
    public bool AreEqual(TacticalPointGenerationRule with)
    {
        return kind == with.kind
            && maximumAmount == with.maximumAmount
            && probability == with.probability
            && levelFrom == with.levelFrom
            && levelTo == with.levelTo
            && fillFrom == with.fillFrom
            && fillTo == with.fillTo
            && AreZonesEqual(zonesSequence, with.zonesSequence)
            && index == with.index
            && Mathf.Approximately(probabilityF, with.probabilityF);

    }

    public void SetProbability(int newProbability)
    {
        probability = newProbability;
        probabilityF = newProbability * ProbabilityScaleFactor;
    }

    public void SetZones(EMiniGameZoneKind[] zones)
    {
        CopyZones(ref zonesSequence, zones);
    }

    private static bool AreZonesEqual(EMiniGameZoneKind[] zonesSequenceA, EMiniGameZoneKind[] zonesSequenceB)
    {
        int numSequenceA = (zonesSequenceA == null) ? 0 : zonesSequenceA.Length;

        int numSequenceB = (zonesSequenceB == null) ? 0 : zonesSequenceB.Length;

        if (numSequenceA != numSequenceB) { return false; }

        for (int i = 0; i < numSequenceA; ++i)
        {
            if (zonesSequenceA[i] != zonesSequenceB[i]) { return false; }
        }

        return true;
    }

    private static void CopyZones(ref EMiniGameZoneKind[] toZonesSequence, EMiniGameZoneKind[] fromZonesSequence)
    {
        if (fromZonesSequence == null || fromZonesSequence.Length == 0)
        {
            toZonesSequence = null;
            return;
        }

        int sequenceLength = fromZonesSequence.Length;
        if (toZonesSequence == null || sequenceLength != toZonesSequence.Length)
        {
            toZonesSequence = new EMiniGameZoneKind[sequenceLength];
        }

        Array.Copy(fromZonesSequence, toZonesSequence, sequenceLength);
    }
}
