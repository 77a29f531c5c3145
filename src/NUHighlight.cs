/*
 * Pulses a UI highlight by blending from baseColor to hightlightColor along an animation curve,
 * sampled at a timer's progress each frame. When synchronize is set, the timer comes from the
 * shared UITimerManager for that period. Otherwise the component creates its own Timer and
 * advances it itself. With useCanvasGroup the pulse drives a CanvasGroup's alpha instead of the
 * image color. OnEnable captures the image's color and enabled state, and OnDisable restores them.
 */
using UnityEngine;
using UnityEngine.UI;

public class NUHighlight : MonoBehaviour
{
    public bool synchronize;
    public bool useCanvasGroup;
    public Image image;
    public AnimationCurve curve = new AnimationCurve();
    public Color baseColor = Color.gray;
    public Color hightlightColor = Color.white;
    /// <summary>
    /// Pulse period in milliseconds. CheckSynchronize divides it by 1000, so 1000 gives a 1-second
    /// timer period. OnEnable clamps negative values to 0.
    /// </summary>
    public float periodMilliSeconsd = 1000;

    private Timer _timer;
    /// <summary>
    /// Last synchronize value acted on. OnEnable sets it to the opposite value, so the next
    /// CheckSynchronize always creates a timer.
    /// </summary>
    private bool _cachedSynchroneze;
    public CanvasGroup canvasGroup;

    private bool _imageWasEnabled;

    public void CheckSynchronize()
    {
        // Called every Update, but only does work when synchronize has changed since the last
        // call.
        if (_cachedSynchroneze == synchronize)
            return;

        _cachedSynchroneze = synchronize;
        float period = periodMilliSeconsd/1000;
        if (synchronize)
        {
            _timer = UIManager.instance.UITimerManager.Add(period);
        }
        else
        {
            // Leaving synchronized mode releases the shared timer for this period and replaces it
            // with a private one.
            UIManager.instance.UITimerManager.Remove(period);
            _timer = new Timer(period, true) { Enable = true };
        }
    }

    void Awake()
    {
        // The default curve ramps to full highlight in the first 5% of the period, holds until
        // 45%, and falls back to the base color at 50%.
        if (curve.length == 0)
        {
            
            curve.AddKey(new Keyframe(0.0f, 0.0f));
            curve.AddKey(new Keyframe(0.05f, 1.0f));
            curve.AddKey(new Keyframe(0.45f, 1.0f));
            curve.AddKey(new Keyframe(0.5f, 0.0f));
        }
    }

    private void _checkAndCreateCanvasGroup()
    {
        if (useCanvasGroup && canvasGroup == null)
        {
            canvasGroup = gameObject.GetComponent<CanvasGroup>();
            if (canvasGroup == null)
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            // The added group neither takes input nor blocks raycasts, so controls under the
            // highlight stay clickable.
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
        }
    }

    public void OnEnable()
    {
        _checkAndCreateCanvasGroup();
        if (image == null)
        {
            image = transform.gameObject.GetComponent<Image>();
        }

        if (image != null)
        {
            // baseColor is overwritten with the image's current color on every enable, replacing
            // the inspector value.
            baseColor = image.color;
            image.color = hightlightColor;

            if (useCanvasGroup)
            {
                canvasGroup.alpha = image.color.a;
            }

            _imageWasEnabled = image.enabled;
            image.enabled = true;
        }

        _cachedSynchroneze = !synchronize;
        // Negative periods become 0. Positive ones are unchanged, because the upper bound is their
        // own absolute value.
        periodMilliSeconsd = Mathf.Clamp(periodMilliSeconsd, 0, Mathf.Abs(periodMilliSeconsd));
    }

    public void OnDisable()
    {
        if (image == null)
            return;

        if (!synchronize && _timer != null)
        {
            _timer.Enable = false;
        }
        image.color = baseColor;
        
        if (useCanvasGroup)
        {
            canvasGroup.alpha = baseColor.a;
        }
        
        image.enabled = _imageWasEnabled;
    }

    void Update()
    {
        if (image == null)
            return;

        CheckSynchronize();

        // A synchronized timer is not advanced here.
        if (!synchronize)
        {
            _timer.Update(Game.RealDeltaTime);
        }
        
        if (useCanvasGroup)
        {
            _checkAndCreateCanvasGroup();
            canvasGroup.alpha = Mathf.Lerp(baseColor.a, hightlightColor.a, curve.Evaluate(_timer.Progress));
        }
        else
        {
            image.color = Color.Lerp(baseColor, hightlightColor, curve.Evaluate(_timer.Progress));
        }
    }
}
