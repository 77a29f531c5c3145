/*
 * Builds a carriage model from a hand-filled CarriageContext through the carriage factory. It
 * checks that the model's name, size, hit points, wall armor and wall damage coefficient come from
 * that context, and that a carriage made this way has ParentId -1.
 */
using NUnit.Framework;


[TestFixture]
public class CarriageCreationTest : BaseTest
{
    const float Tollerance = 0.0001f;

    [Test]
    public void CreationTest()
    {
        var carriageContext = new CarriageContext() { name = "qweqwe", width = 23, length = 112, hp = 200, armorDensity = 23f, armorThickness = 0.4f, wallEvasion = 1.5f, acceptDamageCoeff = 0.001f };

        var carriage = Carriage.Factory.Instance.CreateModel(carriageContext);

        Assert.IsTrue(IsCarriadgeEqualsContext(carriage, carriageContext));
        Assert.AreEqual(carriage.ParentId, -1);
    }

    bool IsCarriadgeEqualsContext(Carriage carriage, CarriageContext context)
    {
        if (carriage.Name != context.name)
        {
            return false;
        }

        if (carriage.Width != context.width)
        {
            return false;
        }

        if (carriage.Length != context.length)
        {
            return false;
        }

        if (carriage.Hp != context.hp)
        {
            return false;
        }

        // Armor is expected to be thickness times density, here 0.4 × 23 = 9.2, so it is compared
        // within Tollerance rather than exactly.
        if(System.Math.Abs(carriage.Wall.Armor - context.armorThickness * context.armorDensity) > Tollerance)
        {
            return false;
        }

        if (carriage.Wall.StructureDamageCoeff != context.acceptDamageCoeff)
        {
            return false;
        }

        return true;
    }
}
