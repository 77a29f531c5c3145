/*
 * Moves a knob toward the last horizontal touch position and scrolls a lens texture to match. The
 * knob's x is mapped between two fixed margins into the texture's horizontal offset; outside them,
 * the offset resets to zero.
 */
using UnityEngine;

public class IconSlider : MonoBehaviour {
	public Transform knob;
	public GameObject lens;
	
	Vector3 targetPos;
	
	float marginLeft = 0.4549f;
	float marginRight = 1.0088f;
	
	// Use this for initialization
	private void Start () {
		lens.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0, 0.5f);
		targetPos = knob.position;
		knob.position = targetPos;
	}
	
	// Update is called once per frame
	private void Update () {
		if(knob.position.x >= marginLeft && knob.position.x <= marginRight)
		{
			// The offset runs from 0 at marginLeft to -1 at marginRight; a knob halfway between
			// them, at about 0.732, gives -0.5.
			lens.GetComponent<Renderer>().material.mainTextureOffset = new Vector2((marginLeft - knob.position.x)/(marginRight - marginLeft), 0.5f);
		}
		else
		{
			lens.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0, 0.5f);
		}
		
		// Each frame the knob covers deltaTime * 10 of the remaining distance, so it eases in and
		// never overshoots the touch point.
		knob.position = Vector3.Lerp(knob.position, targetPos, Time.deltaTime * 10);
	}
	
	private void OnTouchStay(Vector3 point){
		targetPos = new Vector3(point.x, targetPos.y, targetPos.z);
	}
}
