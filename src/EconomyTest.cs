/*
 * Test fixture for economy features whose test bodies are empty, so only the base setup and
 * teardown run.
 */
using UnityEngine;
using NUnit.Framework;

[TestFixture]
public class EconomyTest : BaseTest
{
    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
    }

    [TearDown]
    public override void FinalizeTest()
    {
        base.FinalizeTest();
    }

    [Test]
    public void BankBaseTest()
    {
    }

    [Test]
    public void GoodsTransfer()
    {
    }

    [Test]
    public void GetDealQuality()
    {

    }

    [Test]
    public void CheckPosibleTransaction()
    {
    }
}
