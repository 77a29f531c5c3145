/*
 * Tests fix-point spawning on carriages. Before each test, SetupTest initialises the fix, slot and
 * carriage managers and builds a user train. FinalizeTest shuts those managers down, destroys the
 * train and clears Train.userTrain. It finalises CarriageManager last, after the train is
 * destroyed.
 */
using NUnit.Framework;
using UnityEngine;
using System.Collections.Generic;

[TestFixture]
public class FixPointTest : BaseTest
{
    public FixPointTest() : base()
    {
    }

    [SetUp]
    public override void SetupTest()
    {
        Singleton<FixManager>.Init();
        Singleton<SlotManager>.Init();
        Singleton<CarriageManager>.Init();

        TestHelper.CreateTrain(100.0f, 5, 3, 3, 1);
    }

    [TearDown]
    public override void FinalizeTest()
    {
        Singleton<SlotManager>.Fini();
        Singleton<FixManager>.Fini();
        Train.userTrain.Destroy();
        Train.userTrain = null;
        Singleton<CarriageManager>.Fini();
    }

    /// <summary>
    /// Спавн мастер пойнта
    /// </summary>
    [Test]
    public void SpawnTest()
    {
        Carriage mana = Train.userTrain.GetCarriage(0);
        // A point spawned at cell (0, 0) of the first carriage must occupy that cell.
        FixPoint fixPoint = mana.SpawnFixPoint(mana.Grid[0, 0].Position, null);

        Assert.IsTrue(mana.GetCellForPos(fixPoint.Position).IsOccupied(fixPoint));
    }

    [Test]
    public void SpawnAdvanced()
    {
        int width = 3;
        int length = 5;

        CarriageContext context = new CarriageContext
        {
            viewUri = null,
            name = "test",
            hp = 500f,
            width = width,
            length = length,
            armorDensity = 0.4f,
            armorThickness = 100.0f,
            wallEvasion = 0.0f,
            acceptDamageCoeff = 1f,
            durability = 0.0f,
            floorCoeff = 1f,          
            maxCrewSize = 10,
        };

        List<CellContext> grid = new List<CellContext>();
        for (int i = 0; i < length; i++)
        {
            for (int j = 0; j < width; j++)
            {
                // Here j, bounded by width 3, is the column and i, bounded by length 5, is the
                // row, so the grid is 3 columns by 5 rows of Cargo cells.
                grid.Add(new CellContext
                {
                    column = j,
                    row = i,
                    cellType = ECellType.Cargo
                });
            }
        }

        context.Cells = grid.ToArray();

        Carriage carriage = Carriage.Factory.Instance.CreateModel(context);
        // The search reaches as far as the grid's column count from the cell under the carriage
        // position, yet no cell must qualify for a fix point, and spawning there must return null.
        var freeCells = carriage.GetFreeCells(carriage.GetCellForPos(carriage.Position), Cell.IsEnabledForFix, carriage.Grid.ColumnCount);
        Assert.IsTrue(freeCells.Count == 0);
        FixPoint fixPoint = carriage.SpawnFixPoint(carriage.Position, null);
        Assert.IsTrue(fixPoint == null);
    }
}
