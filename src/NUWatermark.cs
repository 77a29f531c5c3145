/*
 * A singleton closed-beta watermark. Show does nothing unless the closed-beta flag is set; it
 * creates the instance under the UI root once, sets the text and restarts the fade at alpha 0.
 * Hide destroys the instance and clears it, so the next Show creates a new one. Update pulses the
 * alpha between 0 and 0.5.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NUWatermark : NUBaseComponent
{
    public Text watermark;
    public CanvasGroup mainGroup;

    private static NUWatermark _instance;

    /// <summary>
    /// Alpha change per second; its sign flips at each bound to reverse the fade.
    /// </summary>
    private float _step = 0.025f;

    public static bool IsActive
    {
        get
        {
            return _instance != null;
        }
    }
    
    public static void Show()
    {
        var specialModifiersContext = SpecialModifiers.Context;

        if(!specialModifiersContext.enableClosedBeta)
            return;
        
        if (_instance == null)
        {
           GameObject go = Instantiate(SpecialModifiersGUI.Context.PrefWatermark);
            go.transform.SetParent(UIManager.instance.NURoot, false);
            _instance = go.GetComponent<NUWatermark>();
        }

        _instance.watermark.text = specialModifiersContext.txtClosedBeta;
        _instance.gameObject.SetActive(true);
        _instance.mainGroup.alpha = 0;
    }

    public static void Hide()
    {
        if (_instance != null)
        {
            Destroy(_instance.gameObject);
            _instance = null;
        }
    }

    [UsedImplicitly]
    void Update()
    {
        float dt = Time.deltaTime;
        float alpha = mainGroup.alpha;

        // At 0.025 per second, one sweep from 0 to 0.5 takes 20 seconds.
        alpha += dt * _step;
        // When alpha overshoots either bound, the direction flips and alpha is clamped back into
        // 0..0.5.
        if (alpha < 0 || alpha > 0.5f)
        {    
            _step = -_step;
            alpha = Mathf.Clamp(alpha, 0, 0.5f);
        }

        mainGroup.alpha = alpha;
    }
}
