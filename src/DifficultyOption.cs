/*
 * Drives one row of a new-game difficulty dialog: a toggle, a name, a description and a slider
 * bound to a DifficultyOptionContext. Init copies the context into the widgets and the Difficulty
 * the row edits. Toggle and slider events go through _calcKoeff, which snaps the value to the
 * slider step, derives the score modifier and reports the row to the dialog that owns it. Update
 * keeps full-range options switched on and shows the slider only while the row is on and has a
 * range. It also writes the snapped value back into the slider.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class DifficultyOption : MonoBehaviour {
    public Toggle optionEnabled;
    public Text optionName;
    public Text desc;

    public Text sliderAmount;
    public Slider slider;

    public Difficulty difficulty;

    [HideInInspector] public NUNewGameDialog2 dialog;
    [HideInInspector] public NUNewGameDialog3 dialog3;
    [HideInInspector] public DifficultyOptionContext context;
    [HideInInspector] public bool alwaysOn;

    /// <summary>
    /// Here, as in the other Init, sliderValue is a 0..1 fraction scaled into the slider range.
    /// </summary>
    public void Init( NUNewGameDialog2 _dialog, DifficultyOptionContext oc ) {
        context = oc;
        dialog = _dialog;
        dialog3 = null;
        optionEnabled.isOn = false;
        optionName.text = oc.name.Localize( ELCategory.UGUI );
        desc.text = oc.description.Localize( ELCategory.UGUI );
        difficulty.flag = oc.flag;

        slider.minValue = oc.sliderMin;
        slider.maxValue = oc.sliderMax;
        slider.value = oc.sliderMin + ( oc.sliderMax - oc.sliderMin ) * oc.sliderValue;
        // When the score modifier falls as the value rises, the slider runs right to left, so
        // dragging right still raises the modifier.
        if (oc.scoreModifierMin > oc.scoreModifierMax) {
            slider.direction = Slider.Direction.RightToLeft;
        }

        // An option whose activeLevels span the whole 0..4 range is always on, and its toggle
        // shows the ClearBkg child instead of IconBkg.
        alwaysOn = MathHelper.IsZero( oc.activeLevels.min ) && MathHelper.IsZero( oc.activeLevels.max - 4 );
        if ( alwaysOn ) {
            optionEnabled.isOn = true;
            GameObject clear = optionEnabled.transform.FindChild( "ClearBkg" ).gameObject;
            GameObject icon = optionEnabled.transform.FindChild( "IconBkg" ).gameObject;
            clear.SetActive( true );
            icon.SetActive( false );
        }
    }

    public void Init( NUNewGameDialog3 _dialog3, DifficultyOptionContext oc ) {
        context = oc;
        dialog = null;
        dialog3 = _dialog3;
        optionEnabled.isOn = false;
        optionName.text = oc.name.Localize( ELCategory.UGUI );
        desc.text = oc.description.Localize( ELCategory.UGUI );
        // In the NUNewGameDialog3 layout the description is hidden and its localized text is shown
        // as a tooltip on the row instead.
        desc.gameObject.SetActive( false ); // desc to tooltip
        NUToolTip tt = gameObject.AddComponent<NUToolTip>();
        tt.isLocalized = true;
        tt.text = desc.text; // already localized, set to tooltip

        difficulty.flag = oc.flag;

        slider.minValue = oc.sliderMin;
        slider.maxValue = oc.sliderMax;
        slider.value = oc.sliderMin + ( oc.sliderMax - oc.sliderMin ) * oc.sliderValue;
        if ( oc.scoreModifierMin > oc.scoreModifierMax ) {
            slider.direction = Slider.Direction.RightToLeft;
        }

        _updateAlwaysOn();

        optionEnabled.interactable = true;
        slider.interactable = true;
    }

    [UsedImplicitly]
    private void Start() {
        // Hidden until Update decides whether the row has a usable slider.
        slider.gameObject.SetActive( false );
        sliderAmount.gameObject.SetActive( false );
    }

    public bool HasSlider {
        get { return optionEnabled.isOn && Math.Abs( context.sliderMin - context.sliderMax ) > 0.0001f; }
    }

    [UsedImplicitly]
    public void Update() {
        if ( alwaysOn ) {
            optionEnabled.isOn = true;
        }
        bool hasSlider = HasSlider;
        slider.gameObject.SetActive( hasSlider );
        sliderAmount.gameObject.SetActive( hasSlider );
        // Pulling the slider back to difficulty.value makes it jump to the step-snapped value
        // computed in _calcKoeff.
        if ( hasSlider && Math.Abs( slider.value - difficulty.value ) > 0.00001f ) {
            slider.value = difficulty.value;
        }
    }

    public void OnEnableToggled( bool newValue ) {
        _calcKoeff();
    }

    public void OnSliderChanged( float newValue ) {
        _calcKoeff();
        sliderAmount.text = context.sliderPrefix.Localize( ELCategory.UGUI ) + difficulty.value + context.sliderSuffix.Localize( ELCategory.UGUI );

        float value01 = _value01();
        // Example: five value names and value01 0.6 pick index Convert.ToInt32(2.4) = 2. With no
        // names the index is -1 or 0, both fail the range check, and the prefix, value and suffix
        // text stays.
        int strId = Convert.ToInt32( ( context.valueNames.Length - 1 ) * value01 );
        if ( strId >= 0 && strId < context.valueNames.Length ) {
            sliderAmount.text = context.valueNames[strId].Localize( ELCategory.UGUI );
        }
    }

    private void _calcKoeff() {
        // Example: step 2, range 0..10 and slider 5.3 give RoundToInt(2.65) = 3, so value 6.
        // value01 is then 0.6, and with modifiers 0..0.5 koeff becomes 0.3.
        difficulty.value = Mathf.RoundToInt( slider.value / context.sliderStep ) * context.sliderStep;
        difficulty.koeff = context.scoreModifierMin + (context.scoreModifierMax - context.scoreModifierMin) * _value01();
        if (dialog != null) {
            dialog.OnOptionChanged( this );
        }
        if (dialog3 != null) {
            dialog3.OnOptionChanged( this );
        }
    }

    private float _value01() {
        float value01 = 0f;
        // A zero-width slider range yields 0 rather than dividing by zero.
        if ( context.sliderMax - context.sliderMin > 0.00001f ) {
            value01 = ( difficulty.value - context.sliderMin ) / ( context.sliderMax - context.sliderMin );
        }
        return value01;
    }

    private void _updateAlwaysOn() {
        alwaysOn = MathHelper.IsZero( context.activeLevels.min ) && MathHelper.IsZero( context.activeLevels.max - 4 );
        if(alwaysOn) {
            optionEnabled.isOn = true;
            GameObject clear = optionEnabled.transform.FindChild( "ClearBkg" ).gameObject;
            GameObject icon = optionEnabled.transform.FindChild( "IconBkg" ).gameObject;
            clear.SetActive( true );
            icon.SetActive( false );
        } else {
            // Rows that can be switched off have their toggle and name aligned to the left.
            HorizontalLayoutGroup hlg = transform.FindChild( "Row/Toggle" ).GetComponent<HorizontalLayoutGroup>();
            hlg.childAlignment = TextAnchor.MiddleLeft;
            optionName.alignment = TextAnchor.MiddleLeft;
        }
    }

    public bool IsLevel04( int level ) {
        if ( alwaysOn ) {
            // An always-on option maps its slider position to a level: value01 0.75 gives 3, or 1
            // when the modifier falls as the value rises.
            int from04 = Mathf.RoundToInt( _value01() / 0.25f );
            if ( context.scoreModifierMin > context.scoreModifierMax ) {
                from04 = 4 - from04;
            }
            return from04 == level;
        }
        
        bool inLevel04 = ( level >= Mathf.RoundToInt( context.activeLevels.min ) && level <= Mathf.RoundToInt( context.activeLevels.max ) );

        // Otherwise the row matches a level when the toggle agrees with whether that level lies in
        // activeLevels. For example, range 2..4, level 1 and the toggle off give true.
        if ( optionEnabled.isOn && inLevel04 || !optionEnabled.isOn && !inLevel04 ) {
            return true;
        }
        return false;
    }

    public void SetSandbox( bool sandBox ) {
        // Rows not allowed in the chosen mode are hidden. Allowed rows rerun OnSliderChanged,
        // which also recomputes koeff and notifies the dialog.
        bool enabled = sandBox ? context.gameUsage.CanBeUsedInSandbox : context.gameUsage.CanBeUsedInStoryline;
        gameObject.SetActive( enabled );
        slider.interactable = enabled;
        if ( enabled ) {
            OnSliderChanged( slider.value );
        } else {
            sliderAmount.text = string.Empty;
        }
    }
}
