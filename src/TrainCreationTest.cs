/*
 * Creates a train from a context holding only a name and checks that the model from the train
 * factory carries that name.
 */
using NUnit.Framework;


[TestFixture]
public class TrainCreationTest : BaseTest
{
    [Test]
    public void CreationTest()
    {
        var trainContext = new TrainContext() { name = "123" };

        var train = Train.Factory.Instance.CreateModel(trainContext);

        Assert.IsTrue(IsCarriadgeEqualsContext(train, trainContext));
    }

    bool IsCarriadgeEqualsContext(Train train, TrainContext context)
    {
        if (train.Name != context.name)
        {
            return false;
        }

        return true;
    }
}
