/*
 * Plays a 1.5-second lever animation when the object is touched. OnTouchDown starts the moveDown
 * coroutine, and IsEnable blocks further touches until it ends. The coroutine rotates the lamp and
 * levers and slides the pointer by values read from two animation curves.
 */
using UnityEngine;
using System.Collections;

public class Intersection1 : MonoBehaviour
{
    public bool IsEnable { get; set; }
    public Transform lamp;
    public Transform lever01;
    public Transform lever02;
    public Transform pointer;
    public GameObject buttonTop;
    public GameObject buttonBottom;
    public AnimationCurve ACwide;
    public AnimationCurve ACnarrow;

    public bool useAnimation = true;
	void Start()
    {
        IsEnable = true;
    }

    public void OnTouchDown()
    {
         if (IsEnable) 
        {
            // The coroutine is started by name, so this string must match the method name.
            StartCoroutine("moveDown");
        }
    }
	void Update()
    {

	}

    IEnumerator moveDown()
    {
        IsEnable = false;
        // With useAnimation off, starting at 1.49 leaves a single frame before the 1.5 limit, so
        // the pose jumps almost straight to its end.
        float elapsedTime = useAnimation ? 0f : 1.49f;
        while (elapsedTime < 1.5f)
        {
            // Curves are sampled at elapsedTime / 1.5, from 0 up to just under 1. For example, at
            // 0.75 s t is 0.5 and lever01's z angle is 315 + 90 * ACnarrow(0.5).
            lamp.localEulerAngles = new Vector3(0f, ACnarrow.Evaluate(elapsedTime / 1.5f) * -90f, 0f);
            lever01.localEulerAngles = new Vector3(0f, 0f, 315f + 90f * ACnarrow.Evaluate(elapsedTime / 1.5f));
            lever02.localEulerAngles = new Vector3(0f, 180f * ACwide.Evaluate(elapsedTime / 1.5f), 0f);
            pointer.localPosition = new Vector3(2.742980f, 5.080986f - 5.65f * ACnarrow.Evaluate(elapsedTime / 1.5f), 3.749999f);


            yield return null;
            elapsedTime += Time.deltaTime;
            if (elapsedTime >= 1.5f)
            {
                IsEnable = true;
            }
            
        }
    }
}
