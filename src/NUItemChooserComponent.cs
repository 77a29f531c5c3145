/*
 * Sizes its layout element to fit a grid of item cells and clones the cell template once to fill
 * the grid.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NUItemChooserComponent : NUBaseComponent
{
	public GridLayoutGroup grid;
	public GameObject gridItem;
	
	private LayoutElement _layout;
	private int _colCount;
	private int _rowCount;
	private readonly List<GameObject> _gridMarkItems = new List<GameObject>();
	
	public void Init(bool showPriceTags, int colCount = 5, int rowCount = 4)
	{
		_layout = transform.GetComponent<LayoutElement>();
		_colCount = colCount;
		_rowCount = rowCount;
		SpecialModifiersGUIContext context = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context;
		LayoutElement layout = _layout;
		// Width is 64 plus the cell widths plus the gaps; for 5 columns of size 50 with offset 4,
		// this gives 64 + 250 + 16 = 330. Min and preferred are both set, so the layout cannot
		// shrink below it.
		float preferredWidth = 64f + _colCount * context.itemSize.x + (_colCount - 1) * context.itemOffset;
		_layout.preferredWidth = preferredWidth;
		layout.minWidth = preferredWidth;
		LayoutElement layout2 = _layout;
		preferredWidth = 64f + _rowCount * context.itemSize.y + (_rowCount - 1) * context.itemOffset;
		_layout.preferredHeight = preferredWidth;
		layout2.minHeight = preferredWidth;
		// Clones are made only on the first Init; later calls with other counts resize the layout
		// but keep the first set of cells.
		if (_gridMarkItems.Count == 0)
		{
			// The template is parented alongside its clones, so it counts as one cell, which is
			// why one fewer than cols × rows is cloned.
			for (int i = 0; i < _colCount * _rowCount - 1; i++)
			{
				GameObject gameObject = Instantiate(gridItem);
				gameObject.transform.localScale = Vector3.one;
				gameObject.transform.position = Vector3.zero;
				gameObject.transform.SetParent(gridItem.transform.parent, false);
				_gridMarkItems.Add(gameObject);
			}
		}
	}
	
	public void AddItem(IItemable item, IItemHoldable holder)
	{
	}

	public void Rebuild()
	{
	}
}
