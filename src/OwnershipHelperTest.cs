/*
 * Checks that OwnershipHelper.GridHaveEmptySpace returns no cell flagged as cargo, disabled,
 * turret or device point.
 */
using System.Collections.Generic;
using NUnit.Framework;

[TestFixture]
public class OwnershipHelperTest : BaseTest
{
	[SetUp]
	public override void SetupTest() {
		Singleton<CharacterManager>.Init();
	}

	[TearDown]
	public override void FinalizeTest() {
		Singleton<CharacterManager>.Fini();
	}

	[Test]
	public void CheckEmptyCellsForSpawn() {
		// Builds 3 rows of 15 columns. Column 3 is cargo; columns 4, 8 and 9 are disabled; 5 and 6
		// are turrets; 7 and 10 are device points. Columns 0 to 2 and 11 to 14 keep cellType 0.
		const int rows = 3;
		const int columns = 15;
		var cells = new List<CellContext>();
		for(var row = 0; row < rows; row++) {
			for(var col = 0; col < columns; col++) {
				var cellContext = new CellContext {column = col, row = row, cellType = 0};
				var cell = cellContext;
				if(col == 3) {
					cell.cellType |= ECellType.Cargo;
				}
				if(col == 4 || col == 8 || col == 9) {
					cell.cellType |= ECellType.Disabled;
				}
				if(col == 5 || col == 6) {
					cell.cellType |= ECellType.Turret;
				}
				if(col == 7 || col == 10) {
					cell.cellType |= ECellType.DevicePoint;
				}
				cells.Add(cell);
			}
		}

		var grid = new Grid(cells.ToArray(), columns, rows, -1, 0f, 1f);
		// Confirms that the Grid kept the given size before its cells are searched.
		Assert.IsTrue(grid.ColumnCount == columns);
		Assert.IsTrue(grid.RowCount == rows);
		Assert.IsTrue(grid.Cells.Length == columns * rows);

		List<Cell> emptyCells;
		OwnershipHelper.GridHaveEmptySpace(grid, out emptyCells);

		for(var i = 0; i < emptyCells.Count; i++) {
			Assert.IsTrue((emptyCells[i].cellType & ECellType.Cargo) == 0);
			Assert.IsTrue((emptyCells[i].cellType & ECellType.Disabled) == 0);
			Assert.IsTrue((emptyCells[i].cellType & ECellType.Turret) == 0);
			Assert.IsTrue((emptyCells[i].cellType & ECellType.DevicePoint) == 0);
		}
	}
}
