/*
 * Plays the mirror of Intersection1's moveDown animation over 1.5 seconds when touched, and
 * IsEnable blocks new touches while it runs. SetDefaultPosition snaps the same transforms to the
 * pose that moveDown gives when both curves read 0: lamp 0, lever01 at 315, lever02 0 and pointer
 * y 5.080986.
 */
using UnityEngine;
using System.Collections;

public class Intersection2 : MonoBehaviour
{
    /// <summary>
    /// Only this class can change IsEnable, unlike Intersection1, where the setter is public.
    /// </summary>
    public bool IsEnable { get; private set; }
    public Transform lamp;
    public Transform lever01;
    public Transform lever02;
    public Transform pointer;
    public GameObject buttonTop;
    public GameObject buttonBottom;
    public AnimationCurve ACwide;
    public AnimationCurve ACnarrow;

	void Start()
    {
        IsEnable = true;
    }

    public void OnTouchDown()
    {
         if (IsEnable) 
        {
            StartCoroutine("moveUp");
        }
    }
	void Update()
    {

	}

    IEnumerator moveUp()
    {
        IsEnable = false;
        float elapsedTime = 0f;
        while (elapsedTime < 1.5f)
        {
            // Each value is moveDown's full-curve value minus the same curve term. For example,
            // with ACnarrow at 0.5 the lamp sits at -90 + 45 = -45 degrees.
            lamp.localEulerAngles = new Vector3(0f, -90f + ACnarrow.Evaluate(elapsedTime / 1.5f) * 90f, 0f);
            lever01.localEulerAngles = new Vector3(0f, 0f, 315f + 90f - 90f * ACnarrow.Evaluate(elapsedTime / 1.5f));
            lever02.localEulerAngles = new Vector3(0f, 180f - 180f * ACwide.Evaluate(elapsedTime / 1.5f), 0f);
            // The pointer samples ACnarrow at 1 - t, running the curve backwards, instead of
            // subtracting the curve value as the lines above do.
            pointer.localPosition = new Vector3(2.742980f, 5.080986f - 5.65f * ACnarrow.Evaluate(1f - elapsedTime / 1.5f), 3.749999f);
            

            yield return null;
            elapsedTime += Time.deltaTime;
            if (elapsedTime >= 1.5f)
            {
                IsEnable = true;
            }
        }
    }
    /// <summary>
    /// Writes the pose at once and leaves IsEnable and any running moveUp alone.
    /// </summary>
    public void SetDefaultPosition()
    {
        lamp.localEulerAngles = new Vector3(0f,0f,0f);
        lever01.localEulerAngles = new Vector3(0f, 0f, 315f);
        lever02.localEulerAngles = new Vector3(0f, 0f, 0f);
        pointer.localPosition = new Vector3(2.742980f, 5.080986f, 3.749999f);
    }
	
}
