using UnityEngine;

/// <summary>
/// The tutorial focus overlay: it dims the screen but for a window over the target. The window's
/// button catches the clicks; positions are in screen pixels of an overlay canvas.
/// </summary>
public class FocusComponent : MonoBehaviour
{
    public CanvasGroup button;

    private CanvasGroup _canvasGroup;
    private RectTransform _window;

    private void Awake()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
        if (_canvasGroup == null)
        {
            _canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
        _window = button.GetComponent<RectTransform>();
    }

    public bool IsMouseOverButton()
    {
        return RectTransformUtility.RectangleContainsScreenPoint(_window, Input.mousePosition);
    }

    public void SetAlpha(float alpha)
    {
        _canvasGroup.alpha = alpha;
    }

    /// <summary>
    /// A round window of the given radius around a world position.
    /// </summary>
    public void Set(Vector3 worldPosition, float radius, float scale = 1f)
    {
        Set(worldPosition, radius * 2f, radius * 2f, scale);
    }

    /// <summary>
    /// A window of width by height pixels, times scale, around a world position.
    /// </summary>
    public void Set(Vector3 worldPosition, float width, float height, float scale)
    {
        Vector3 screen = Camera.main.WorldToScreenPoint(worldPosition);
        SetWindow(new Vector2(screen.x, screen.y), new Vector2(width, height) * scale);
    }

    /// <summary>
    /// A window over a UI element, widened by offset pixels on each side.
    /// </summary>
    public void Set(RectTransform target, float offset)
    {
        Rect rect = NUToolTip.GetScreenRect(target);
        SetWindow(rect.center, new Vector2(rect.width + offset * 2f, rect.height + offset * 2f));
    }

    /// <summary>
    /// x and y place the window's center as fractions of the screen from its lower left corner;
    /// width and height are pixels.
    /// </summary>
    public void Set(Rect rect)
    {
        SetWindow(new Vector2(rect.x * Screen.width, rect.y * Screen.height), new Vector2(rect.width, rect.height));
    }

    private void SetWindow(Vector2 center, Vector2 size)
    {
        _window.position = new Vector3(center.x, center.y, 0f);
        _window.sizeDelta = size;
    }
}
