/*
 * Plays the emergency brake animation and applies handle braking on the user train for a fixed
 * four seconds. Run ignores presses while an animation is running or when the train is not moving.
 * From 0.8 seconds on, the coroutine zeroes the slider and holds IsHandleBraking; at four seconds
 * it releases the brake and accepts presses again.
 */
using System.Collections;

using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class NUBrakeButton : MonoBehaviour
{
    public AnimationCurve ACBrakeLever;
    public AnimationCurve ACBrakeHandle;
    public AnimationCurve ACGUITremble;
    public AnimationCurve ACHornInertia;

    public Transform BrakeLever;
    public Transform BrakeHandle;
    public Transform BrakeRedArrow;
    public Transform GUIBottomRight;
    public Transform Horn;
    public Slider slider;
    public RectTransform rectTransformBase;

    private bool _clickable = true;

    public void Run()
    {
        if (_clickable && Train.userTrain.Speed > 0)
        {
            // The coroutine is started by name, which also lets it be stopped by that name.
            StartCoroutine("HandleBrake");
        }
    }

    private IEnumerator HandleBrake()
    {
        _clickable = false;

        float startPosX = rectTransformBase.position.x;
        float elapsedBrakeTime = 0f;
        var tempPos = rectTransformBase.position;

        while (elapsedBrakeTime < 4f)
        {
            Horn.localEulerAngles = new Vector3(0, 0, -ACHornInertia.Evaluate(elapsedBrakeTime / 4f) * 300f);
            // The panel shifts left by up to 150 units at curve value 1 and returns as the curve
            // falls, measured from its x at the start.
            tempPos.x = startPosX - ACGUITremble.Evaluate(elapsedBrakeTime / 4f) * 150f;
            rectTransformBase.position = tempPos;
            BrakeLever.localEulerAngles = new Vector3(0, 0, 320 + ACBrakeLever.Evaluate(elapsedBrakeTime / 4f) * 45);
            BrakeHandle.localEulerAngles = new Vector3(0, 0, 25 - ACBrakeHandle.Evaluate(elapsedBrakeTime / 4f) * 25);

            // The red arrow copies the lever's angle each frame.
            BrakeRedArrow.localEulerAngles = BrakeLever.localEulerAngles;

            yield return null;

            elapsedBrakeTime += Time.deltaTime;
            // From 0.8 s until the end, every frame sets the slider to zero and keeps handle
            // braking on.
            if (elapsedBrakeTime >= 0.8f)
            {
                slider.value = 0f;
                Train.userTrain.IsHandleBraking = true;
            }

            if (elapsedBrakeTime >= 4f)
            {
                Train.userTrain.IsHandleBraking = false;
                _clickable = true;
            }
        }
    }
}
