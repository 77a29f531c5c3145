/*
 * Fills a root with cloned template cells, coloring the first currentCount active and the rest
 * empty.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

public class NUProgressBar : MonoBehaviour
{
	public GameObject templateItemGo;
	public GameObject rootGo;
	public Color clrEmptyCell;
	public Color clrActiveCell;

	public void Init(int maxCount, int currentCount)
	{
		currentCount = Mathf.Clamp(currentCount, 0, maxCount);
		// maxCount 5, currentCount 3 gives 4 cells: three active, one empty.
		for (int i = 0, end = maxCount - 1; i < end; ++i)
		{
			var item = Instantiate(templateItemGo);
			Transform itemT = item.transform;
			itemT.SetParent(rootGo.transform, false);
			UnityEngine.UI.Image img = item.transform.FindChild("img").GetComponent<UnityEngine.UI.Image>();
			img.color = i < currentCount ? clrActiveCell : clrEmptyCell;
		}
	}
}
