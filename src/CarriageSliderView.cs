/*
 * Shows a CarriageSlider model as two clickable signs, one stepping back and one stepping forward,
 * and moves the view to follow the model's position. InitView finds each sign by child name and
 * gives it a tap controller, a hover highlight and a caption text, then subscribes to the model's
 * OnUpdate. Every model update reruns UpdateSignCaption, which sets each sign's hover, caption and
 * tint from whether its direction is available. Clicks check availability again before calling
 * Previous or Next. OnDestroyUIInternal drops the OnUpdate subscription that InitView added.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CarriageSliderView : BaseView<CarriageSlider, CarriageSliderContext>
{
    /// <summary>
    /// Serializable, so Unity can edit an array of these in the inspector; each entry pairs a scene
    /// object with the slider point type it marks.
    /// </summary>
    [Serializable]
    public struct ControllerSliderPoint
    {
        public GameObject reference;
        public ESliderPointType pointType;
    }

    private Transform _leftSign;
    private Transform _rightSign;

    private Text _leftSingText;
    private Text _rightSingText;

    /// <summary>
    /// Set in the inspector. These renderers are copied into the sign's hover highlight and
    /// recolored by UpdateSignCaption, so a renderer left out here is neither highlighted nor
    /// tinted.
    /// </summary>
    public Renderer[] leftSignRenderers;
    public Renderer[] rightSignRenderers;

    private HoverableComponent _leftHoverable;
    private HoverableComponent _rightHoverable;

    public ControllerSliderPoint[] points;

    /// <summary>
    /// Relies on base.InitView to set Model, because the subscription and UpdateSignCaption read it
    /// straight after.
    /// </summary>
    public override void InitView(CarriageSlider slider, CarriageSliderContext context)
    {
        base.InitView(slider, context);

        Shader shaderToFind = Shader.Find("Custom/Outline4");
        // Both signs share one options object: white normally, a darkened green on hover, drawn
        // with the outline shader found above at width 0.0025.
        HoverOptions hoverOptions = new HoverOptions(Color.white, Color.green * 0.8f, shaderToFind, 0.0025f);

        Model.OnUpdate += OnModelUpdate;

        // If no child has this name, the sign is skipped without error and its hoverable and
        // caption fields stay null.
        _leftSign = gameObject.transform.GetTransformInChildren("Wood_Pointer_L_view");
        if (_leftSign != null)
        {
            // One ButtonController serves as both the visit target and the select target, so
            // tapping this sign ends in OnPrevButtonClick.
            var leftTappableHolder = _leftSign.gameObject.AddComponent<TappableHolder>();
            var leftButtonController = new ButtonController(OnPrevButtonClick);
            leftTappableHolder.visitableItem = leftButtonController;
            leftTappableHolder.selectableItem = leftButtonController;

            _leftHoverable = _leftSign.gameObject.AddComponent<HoverableComponent>();
            _leftHoverable.rendererList = new List<Renderer>();
            _leftHoverable.rendererList.AddRange(leftSignRenderers);
            _leftHoverable.onHoverOptions = hoverOptions;
            _leftHoverable.Init();
            leftTappableHolder.hoverableItem = _leftHoverable;

            // Takes the first Text under the sign; a sign with no Text would make the [0] index
            // throw.
            _leftSingText = _leftSign.GetComponentsInChildren<Text>()[0];
        }

        _rightSign = gameObject.transform.GetTransformInChildren("Wood_Pointer_R_view");
        if (_rightSign != null)
        {
            var rightTappableHolder = _rightSign.gameObject.AddComponent<TappableHolder>();
            var rightButtonController = new ButtonController(OnNextButtonClick);
            rightTappableHolder.visitableItem = rightButtonController;
            rightTappableHolder.selectableItem = rightButtonController;

            _rightHoverable = _rightSign.gameObject.AddComponent<HoverableComponent>();
            _rightHoverable.rendererList = new List<Renderer>();
            _rightHoverable.rendererList.AddRange(rightSignRenderers);
            _rightHoverable.onHoverOptions = hoverOptions;
            _rightHoverable.Init();
            rightTappableHolder.hoverableItem = _rightHoverable;

            _rightSingText = _rightSign.GetComponentsInChildren<Text>()[0];
        }

        // Runs once here so the signs match the model before any OnUpdate arrives.
        UpdateSignCaption();
    }

    /// <summary>
    /// Both halves follow one rule. An available direction gets an enabled hover, a localized
    /// caption and white renderers. An unavailable direction gets a disabled hover, an empty
    /// caption and grey renderers.
    /// </summary>
    private void UpdateSignCaption()
    {
        if (Model.IsPrevAvailable())
        {
            if (!_leftHoverable.Enabled)
            {
                _leftHoverable.Enabled = true;
            }
        
            if (_leftSingText != null)
            {
                _leftSingText.text = "Previous".Localize(ELCategory.GameLogic);
            }
            
            if (leftSignRenderers != null)
            {
                for(int i = 0; i < leftSignRenderers.Length; i++)
                {
                    // Comparing first avoids writing a tint that is already right. In Unity,
                    // reading Renderer.material gives each renderer its own material instance, so
                    // the tint stays on this renderer and does not reach a shared material.
                    if (leftSignRenderers[i].material.color != Color.white)
                    {
                        leftSignRenderers[i].material.color = Color.white;                        
                    }
                }
            }
        }
        else
        {
            if (_leftHoverable.Enabled)
            {
                _leftHoverable.Enabled = false;
            }
            if (_leftSingText != null)
            {
                _leftSingText.text = string.Empty;
            }
            if (leftSignRenderers != null)
            {
                for(int i = 0; i < leftSignRenderers.Length; i++)
                {
                    if (leftSignRenderers[i].material.color != Color.grey)
                    {
                        leftSignRenderers[i].material.color = Color.grey;
                    }
                }
            }            
        }

        if (Model.IsNextAvailable())
        {
            if (!_rightHoverable.Enabled)
            {
                _rightHoverable.Enabled = true;
            }
            if (_rightSingText != null) {
                _rightSingText.text = "Next".Localize(ELCategory.GameLogic);
            }
            if (rightSignRenderers != null)
            {
                for(int i = 0; i < rightSignRenderers.Length; i++)
                {
                    if (rightSignRenderers[i].material.color != Color.white)
                    {
                        rightSignRenderers[i].material.color = Color.white;                        
                    }
                }
            }            
        }
        else
        {
            if (_rightHoverable.Enabled)
            {
                _rightHoverable.Enabled = false;
            }
            if (_rightSingText != null)
            {
                _rightSingText.text = string.Empty;
            }
            if (rightSignRenderers != null)
            {
                for(int i = 0; i < rightSignRenderers.Length; i++)
                {
                    if (rightSignRenderers[i].material.color != Color.grey)
                    {
                        rightSignRenderers[i].material.color = Color.grey;
                    }
                }
            }            
        }
    }

    private void OnModelUpdate()
    {
        UpdateSignCaption();
    }

    /// <summary>
    /// Availability is checked again at click time, so a press on a greyed sign only plays the
    /// disabled sound and leaves the model unchanged. The signs themselves are refreshed only
    /// through OnModelUpdate.
    /// </summary>
    private void OnPrevButtonClick()
    {
        if (Model.IsPrevAvailable())
        {
            Game.soundManager.PlayUISound(ESoundUI.Scroll);
            Model.Previous();
        }
        else
        {
            Game.soundManager.PlayUISound(ESoundUI.DisabledScroll);
        }
    }

    private void OnNextButtonClick()
    {
        if (Model.IsNextAvailable())
        {
            Game.soundManager.PlayUISound(ESoundUI.Scroll);
            Model.Next();
        }
        else
        {
            Game.soundManager.PlayUISound(ESoundUI.DisabledScroll);
        }
    }

    /// <summary>
    /// Snaps to Model.Position once the squared gap exceeds 0.0001, which is a distance of more
    /// than 0.01 units. For example, a 0.005 offset squares to 0.000025 and is left alone.
    /// </summary>
    void Update()
    {
        if (Model != null && (transform.position - Model.Position).sqrMagnitude > 0.0001f)
        {
            transform.position = Model.Position;
        }
    }

    protected override void OnDestroyUIInternal()
    {
        // Undoes the subscription made in InitView so the destroyed view stops receiving model
        // updates.
        Model.OnUpdate -= OnModelUpdate;

        base.OnDestroyUIInternal();
    }
}
