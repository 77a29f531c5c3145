/*
 * Tests how a `Reputation`'s float value for each fraction maps to an `EAttitude` band. It uses
 * the type's `+=` and `-=` operators to step through every band. Natives are raised from the
 * bottom band to the top one, and the bandit value is lowered from the top to the bottom.
 */
using NUnit.Framework;
using UnityEngine;

[TestFixture]
public class ReputationTest : BaseTest
{
    [Test]
    public void ReputationChangedTest()
    {
        // The loop casts each index from 0 to count − 1 to `EFraction` and expects a fresh
        // reputation to be `Normal` for each of them.
        int fractionsCount = System.Enum.GetValues(typeof(EFraction)).Length;

        Reputation reputation = new Reputation();
        for (int i = 0; i < fractionsCount; i++)
        {
            EFraction fraction = (EFraction)i;
            Assert.IsTrue(reputation.Attitude(fraction) == EAttitude.Normal);
        }

        Reputation deltaRep = new Reputation();
        // Step size: starting from −1, the values after each step are −0.601, −0.202, 0.197, 0.596
        // and 0.995.
        deltaRep.natives = 0.39900002f;

        reputation.natives = -1f;

        Assert.IsTrue(reputation.Attitude(EFraction.Natives) == EAttitude.VeryBad);

        reputation += deltaRep;

        // −0.601 is still `VeryBad`. The next steps land in `Bad`, `Normal`, `Good` and `VeryGood`
        // in turn.
        Assert.IsTrue(reputation.Attitude(EFraction.Natives) == EAttitude.VeryBad);

        reputation += deltaRep;

        Assert.IsTrue(reputation.Attitude(EFraction.Natives) == EAttitude.Bad);

        reputation += deltaRep;

        Assert.IsTrue(reputation.Attitude(EFraction.Natives) == EAttitude.Normal);

        reputation += deltaRep;

        Assert.IsTrue(reputation.Attitude(EFraction.Natives) == EAttitude.Good);

        reputation += deltaRep;

        Assert.IsTrue(reputation.Attitude(EFraction.Natives) == EAttitude.VeryGood);

        reputation.bandit = 1f;
        // Lowering from 1 in steps of 0.401 gives 0.599, 0.198, −0.203 and −0.604, one band lower
        // each time.
        deltaRep.bandit = 0.401f;

        Assert.IsTrue(reputation.Attitude(EFraction.Bandit) == EAttitude.VeryGood);

        reputation -= deltaRep;

        Assert.IsTrue(reputation.Attitude(EFraction.Bandit) == EAttitude.Good);

        reputation -= deltaRep;

        Assert.IsTrue(reputation.Attitude(EFraction.Bandit) == EAttitude.Normal);

        reputation -= deltaRep;

        Assert.IsTrue(reputation.Attitude(EFraction.Bandit) == EAttitude.Bad);

        reputation -= deltaRep;

        Assert.IsTrue(reputation.Attitude(EFraction.Bandit) == EAttitude.VeryBad);
    }
}
