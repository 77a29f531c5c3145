/*
 * A world-space progress bar for an obstacle. It appears for showTime seconds after each UpdateBar
 * call and hides when no update arrives. Visible hides it regardless of updates and also makes
 * UpdateBar do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObstacleProgressBar : MonoBehaviour
{
    private const string
        PrefabPath = "Database/System/DialogSystem/NewGUI/HPBars/ObstacleProgressBar";

    public Vector3 offsetPosition;

    public Image fillSprite;
    public Text durationValue;
    public Image hpFillSprite;
	public CanvasGroup mainCanvas;

	/// <summary>
	/// Seconds left before the bar hides; each UpdateBar call refills it.
	/// </summary>
	private float _timeOffset;

    public static ObstacleProgressBar Create(Transform parent)
    {
        GameObject prefab = Preloader.LoadPrefab(PrefabPath);
        if (prefab != null)
        {
            GameObject go = Instantiate(prefab);
            if (go != null)
            {
                if (parent != null)
                {
                    go.transform.SetParent(parent, false);
                }
                return go.GetComponent<ObstacleProgressBar>();
            }
        }
        return null;
    }

    public bool Visible { get; set; }

    private void Start()
    {
        Visible = true;
    }

    private void Update()
    {
		if (Visible)
		{
			// Example: UpdateBar with the default showTime of 1 keeps the bar visible for about
			// one second of frames after the last call.
			mainCanvas.alpha = (_timeOffset > 0) ? 1 : 0;
			if (_timeOffset > 0) _timeOffset -= Time.deltaTime;
		} else {
			mainCanvas.alpha = 0;
		}
    }

    public void UpdateBar(float fillAmount, string value, float showTime = 1)
    {
        if (Visible)
        {
            if (Camera.main != null)
            {
                // The canvas is placed at this object's position plus offsetPosition transformed
                // by the camera's flat forward, then turned to face the same way as the camera.
                mainCanvas.transform.position = gameObject.transform.position + BaseInputManager.CameraFlatForward*offsetPosition;

                mainCanvas.transform.forward = Camera.main.transform.forward;
            }

			// The same fill goes to both images.
			hpFillSprite.fillAmount = fillAmount;
			_timeOffset = showTime;
            fillSprite.fillAmount = fillAmount;
			durationValue.text = value;
        }
    }
}
