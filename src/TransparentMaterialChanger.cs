/*
 * Sets the render queue of this renderer's own material instance at Start and again every frame,
 * so changes to renderQueue apply at once. The default of 3050 sorts after Unity's Transparent
 * queue of 3000.
 */
using UnityEngine;

public class TransparentMaterialChanger : MonoBehaviour
{
    public int renderQueue = 3050;

    private Material _mainMaterial;

	void Start()
	{
        Renderer _renderer = gameObject.GetComponent<Renderer>();
        Material mainMaterial = _mainMaterial = _renderer.material;
        
        mainMaterial.renderQueue = renderQueue;
	}

	void Update()
	{
        _mainMaterial.renderQueue = renderQueue;
	}
	
}
