/*
 * Runs in edit mode as well. Each LateUpdate copies the width, height and world position of
 * canvasRoot, and the scale factor of the scaler, onto this RectTransform, writing each value only
 * when it differs.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class NUWorldCanvas : MonoBehaviour
{
	public RectTransform canvasRoot;
	public CanvasScaler scaler;
	
	private RectTransform _root;

	private void Awake()
	{
		_root = GetComponent<RectTransform>();
	}
	private void LateUpdate()
	{	
		if(canvasRoot!=null && _root!=null)
		{
			if(MathHelper.AreFloatsNotEqual(_root.rect.width, canvasRoot.rect.width))
				_root.SetWidth(canvasRoot.rect.width);
			if(MathHelper.AreFloatsNotEqual(_root.rect.height, canvasRoot.rect.height))
				_root.SetHeight(canvasRoot.rect.height);

			// Positions count as equal within a squared distance of 0.0001, which is 0.01 units.
			if((_root.position - canvasRoot.position).sqrMagnitude > 0.0001f)
				_root.position = canvasRoot.position;
		}
		
		if(_root!=null  && scaler!=null)
		{
			// Only the x scale is compared, and the scale factor is applied uniformly on all axes.
			if(MathHelper.AreFloatsNotEqual(_root.localScale.x, scaler.scaleFactor))
				_root.localScale = Vector3.one * scaler.scaleFactor;
		}
	}
	
	
}
