/*
 * Fades the material's _TintColor alpha from 0.4 toward 0 over about one second, then restarts,
 * looping.
 */
using UnityEngine;

public class glow : MonoBehaviour
{
    float elapsedTime = 1f;
    void Update()
    {
        if (elapsedTime > 0f)
        {
            // Alpha is 0.4 times the time left, so 0.2 with 0.5 s left, and rgb is kept.
            Color color = new Color(GetComponent<Renderer>().material.GetColor("_TintColor").r, GetComponent<Renderer>().material.GetColor("_TintColor").g, GetComponent<Renderer>().material.GetColor("_TintColor").b, 0.4f * elapsedTime);
            GetComponent<Renderer>().material.SetColor("_TintColor", color);
            elapsedTime -= Time.deltaTime;
        }
        else 
        {
            // The reset frame writes no color, so the last alpha stays for that frame.
            elapsedTime = 1f;
        }
    }
}
