/*
 * Fades an Image between a normal and a highlighted colour while the pointer is over it, using a
 * timer that runs up to duration on hover and back toward zero after. The timer measures real
 * time, and the fade can optionally follow a curve or tint the normal colour multiplicatively.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NUHoverHighlighter : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

  public Image target;
  public Color highlightedColor = Color.white;
  public Color normalColor;
  public float duration = 0.5f;
  public bool noramlColorFromTarget, multiplicateColor;
  public bool useCurve;
  public AnimationCurve hoverCurve;

  float _timer;
  bool _isHovered;

  void Start () {
    // Caches the target's starting colour as the normal colour when asked.
    if (noramlColorFromTarget && target != null)
      normalColor = target.color;
  }
  
	void Update () {
    if (_isHovered)
    {
      // The timer can pass duration or fall below zero by up to one frame's delta.
      if(_timer < duration)
        _timer += Game.RealDeltaTime;
    }
    else
    {
      if (_timer > 0)
        _timer -= Game.RealDeltaTime;
    }

    // With duration 0.5 and timer 0.25, eval is 0.5, halfway between the colours unless the curve
    // reshapes it.
    float eval = useCurve ? hoverCurve.Evaluate(_timer / duration) : (_timer / duration);
    // In multiplicative mode the highlight is the normal colour tinted by highlightedColor.
    target.color = Color.Lerp(normalColor, multiplicateColor? normalColor * highlightedColor : highlightedColor, eval);
	}

  public void OnPointerEnter(PointerEventData eventData)
  {
    _isHovered = true;
  }

  public void OnPointerExit(PointerEventData eventData)
  {
    _isHovered = false;
  }
}
