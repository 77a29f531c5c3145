using UnityEngine;

/// <summary>
/// Item that could be installed inside grid should implement this interface.
/// </summary>
public interface IManageableItem : ITradeable, IGridableItem, IItemable, IStackable
{
	/// <summary>
	/// Places the item in the given grid and sets its starting position and direction.
	/// </summary>
	void Init(Vector3 position, Vector3 initialDirection, Grid grid, int gridUID);
    /// <summary>
    /// Advances the item by dt.
    /// </summary>
    void Update(float dt);
}
