/*
 * On Start, makes the banner's BoxCollider tappable through a ButtonController on the "Clickable"
 * layer. Each click toggles between zooming the station camera near the banner and zooming back
 * out.
 */
using UnityEngine;

public class BannerView : MonoBehaviour
{
	private ButtonController _button;
	private bool isZoomed = false;

	private void Start()
	{
		_button = new ButtonController(OnButtonClick);

		BoxCollider collider = transform.GetComponent<BoxCollider>();
		if (collider != null)
		{
			collider.gameObject.layer = LayerMask.NameToLayer("Clickable");
			TappableHolder tappableItemHolder = collider.gameObject.AddComponent<TappableHolder>();
			tappableItemHolder.visitableItem = _button;
			tappableItemHolder.selectableItem = _button;
		}
	}

	private void OnButtonClick()
	{
		isZoomed = !isZoomed;
		if (isZoomed)
		{
			// The target point is the banner position moved 7 forward, 1 down and 1 right.
			StationCameraController.ZoomInForManagement(transform.position + Vector3.forward * 7 +
			                                              Vector3.down + Vector3.right, 10.0f);
		}
		else
		{
			StationCameraController.ZoomOut();
		}
	}
}
