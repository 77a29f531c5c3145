/// <summary>
/// Holds a fixed grid and the cell last picked on it.
/// </summary>
public class CarriageCellInfo
{
	public Cell cell;
	public Grid grid;

	public CarriageCellInfo(Grid grid)
	{
		this.grid = grid;
	}
}
