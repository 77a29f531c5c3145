/*
 * Drives the main camera rig. On enable it caches the camera and its parent holder, records their
 * current settings as the default context, and publishes itself as the shared instance. Each
 * frame, UpdateManager toggles mouse rotation, advances the holder's locomotion, and maps F10 and
 * F2 to F9 to camera contexts. LoadCameraContext pushes a context's values into the Camera, the
 * holder's CameraLocomotion and the camera's OrbitCamera. GetContextFromCamera reads the same
 * values back. The static target and locomotion references are created or found lazily and cleared
 * when the manager is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class CameraManager : MonoBehaviour
{
    [HideInInspector]
	public CameraHolderContext currentCameraContext = null;
	[HideInInspector]
	public CameraHolderContext defaultCameraHolderContext = null;
	
	/// <summary>
	/// Contexts reached by F2 through F9: key F(n+2) selects entry n, so at most eight entries are
	/// reachable.
	/// </summary>
	public List<CameraHolderContext> trainCams = new List<CameraHolderContext>();

	[HideInInspector]
	public Transform mainCameraTransform = null;
	public Transform mainHolderTransform = null;
	
	/// <summary>
	/// Shared across instances and reset in OnDestroy so that a later scene rebuilds it.
	/// </summary>
	private static Transform _camTarget = null;
	private static CameraLocomotion _camLocomotion = null;

	public bool EnableCameraRotation { get; private set; }
	
	public static CameraManager Instance { get; private set; }

	/// <summary>
	/// Created on first access as an empty object at (50, 0, 0) and reused afterwards.
	/// </summary>
	public static Transform CameraTarget {
		get
		{
			if(_camTarget == null)
			{
				_camTarget = new GameObject("camTarget").transform;
				_camTarget.position = new Vector3(50, 0, 0);
			}
			return _camTarget;
		}		
	}
	
	/// <summary>
	/// Looked up once from the parent of the main camera, so the camera must be parented to an
	/// object with CameraLocomotion before the first call.
	/// </summary>
	public static CameraLocomotion CameraLocomotion {
		get
		{
			if(_camLocomotion == null)
			{
				_camLocomotion = Camera.main.transform.parent.GetComponent<CameraLocomotion>();
			}
			return _camLocomotion;
		}		
	}

	/// <summary>
	/// Init must run before GetContext, because reading the default context uses the camera and
	/// holder transforms that Init caches.
	/// </summary>
	public void OnEnable()
	{
		Init();
		GetContext();
		Instance = this;
        EnableCameraRotation = true;
    }
	
	public void UpdateManager(float dt)
	{
        // The toggle key comes from the special-modifiers context. Each press flips the flag, and
        // OrbitCamera checks it before applying mouse rotation.
        if (Input.GetKeyDown(BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.enableCameraRotationButton))
        {
            EnableCameraRotation = !EnableCameraRotation;
        }
        // Locomotion advances every frame, whatever the key handling below does.
        CameraLocomotion.UpdateCamera(dt);
		
		// F10 selects the default context (index 0); F2 to F9 select indices 1 to 8.
		if(Input.GetKeyDown(KeyCode.F10))
		{
			SwitchToCam(0);
		}
		if(Input.GetKeyDown(KeyCode.F2))
		{
			SwitchToCam(1);
		}
		if(Input.GetKeyDown(KeyCode.F3))
		{
			SwitchToCam(2);
		}
		if(Input.GetKeyDown(KeyCode.F4))
		{
			SwitchToCam(3);
		}
		if(Input.GetKeyDown(KeyCode.F5))
		{
			SwitchToCam(4);
		}
		if(Input.GetKeyDown(KeyCode.F6))
		{
			SwitchToCam(5);
		}
		if(Input.GetKeyDown(KeyCode.F7))
		{
			SwitchToCam(6);
		}
		if(Input.GetKeyDown(KeyCode.F8))
		{
			SwitchToCam(7);
		}
		if(Input.GetKeyDown(KeyCode.F9))
		{
			SwitchToCam(8);
		}
	}
	
	private void SwitchToCam(int cameraIndex)
	{
		// Does nothing unless switching by function keys is enabled in the special-modifiers
		// context.
		if (BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.enableSwitchCamByFNKeys)
		{
			if (cameraIndex == 0)
			{
				// The default context is loaded without changing currentCameraContext.
				LoadCameraContext(defaultCameraHolderContext);
				return;
			}
		
		   	// Index n maps to trainCams[n - 1]. For example, F4 gives index 3, which needs at
		   	// least three entries; otherwise the press is ignored.
		   	if (cameraIndex - 1 >= trainCams.Count)
		   	{
		   		return;
		   	}
        	if (trainCams.Count > 0)
        	{
        	    currentCameraContext = trainCams[cameraIndex - 1];
	    	    LoadCameraContext(currentCameraContext);
	    	}
    	}
	}
	
	public void Init()
	{
		mainCameraTransform = Camera.main.transform;
		
		// A TargetingHelper is added only when the main camera lacks one, so repeated enables
		// don't stack components.
		var targetingHelper = Camera.main.gameObject.GetComponent<TargetingHelper>();
		if (!targetingHelper)
			Camera.main.gameObject.AddComponent<TargetingHelper>();
		
		// The holder is the camera's parent; both LoadCameraContext and GetContextFromCamera read
		// CameraLocomotion from it.
		mainHolderTransform = mainCameraTransform.parent;
	}
	
	public void GetContext()
	{
		// The snapshot becomes both the current and the default context, which F10 later reloads.
		currentCameraContext = defaultCameraHolderContext = GetContextFromCamera(mainCameraTransform);
	}
	
	public void LoadCameraContext(CameraHolderContext camContext)
	{
		Camera camComponent = mainCameraTransform.GetComponent<Camera>();
		if (camComponent)
		{
		    camComponent.fieldOfView = camContext.fov;
		}
		

		CameraLocomotion locomotionComponent = mainHolderTransform.GetComponent<CameraLocomotion>();
		if (locomotionComponent)
		{
			locomotionComponent.maxHeight = camContext.maxHeight;	        
			locomotionComponent.minHeight = camContext.minHeight;	        
			locomotionComponent.maxWidth = camContext.maxWidth;
			locomotionComponent.minWidth = camContext.minWidth;
			
			// In play mode with a user locomotive, the holder's target jumps to the locomotive
			// position plus the context offset. Outside play mode, the holder is placed at the
			// offset itself below.
			if (Application.isPlaying && Train.userTrain != null && Train.userTrain.Locomotive != null)
			{
				Vector3 trainPos = Train.userTrain.Locomotive.Position;
				locomotionComponent.SetTarget(trainPos + camContext.defaultOffset);
			}
			
			locomotionComponent.defaultCameraOffsetPosition = camContext.defaultOffset;
			locomotionComponent.trainLockCam = camContext.isTrainCam;
			locomotionComponent.onLockHeightOffset = camContext.heightOffset;
            if (!Application.isPlaying)
            {
                mainHolderTransform.position = camContext.defaultOffset;
            }
        }
		
		OrbitCamera orbitComponent = mainCameraTransform.GetComponent<OrbitCamera>();
		if (orbitComponent)
		{
			// Zoom bounds are set before ZoomAmount so that its setter clamps against the new
			// range.
			orbitComponent.maxZoomAmount = camContext.maxZoom;
			orbitComponent.minZoomAmount = camContext.minZoom;
			orbitComponent.xRotationAngle = camContext.xRotationAngle;
			orbitComponent.staticYRotationAngle = camContext.yRotationAngle;
			orbitComponent.ZoomAmount = camContext.zoomAmount;
			// Clears the mouse rotation offsets so the new angles apply as given.
			orbitComponent.ResetRotation();
			
			// Snaps the camera to the context pose instead of waiting for OrbitCamera's smoothing.
			// With angles 60 and 5 and zoom 50, the camera sits 50 units back along the rotated
			// view, above and behind the holder.
			Quaternion rotation = Quaternion.Euler(orbitComponent.xRotationAngle,
			                                      orbitComponent.staticYRotationAngle, 0);
			Vector3 position = rotation * new Vector3(0, 0, -camContext.zoomAmount);
			
			mainCameraTransform.rotation = rotation;
			mainCameraTransform.localPosition = position;
		}
		
	}
	public CameraHolderContext GetContextFromCamera(Transform cameraRootTransform)
	{
		CameraHolderContext newContext = new CameraHolderContext();
		// The snapshot mirrors the fields written by LoadCameraContext, except defaultOffset,
		// which is not read back.
		newContext.name = cameraRootTransform.name + " (default)";

		Camera camComponent = mainCameraTransform.GetComponent<Camera>();
		if (camComponent)
		{
			newContext.fov = camComponent.fieldOfView;
		}
		CameraLocomotion locomotionComponent = mainHolderTransform.GetComponent<CameraLocomotion>();

		if (locomotionComponent)
		{
			newContext.maxHeight = locomotionComponent.maxHeight;	        
			newContext.minHeight = locomotionComponent.minHeight;	        
			newContext.maxWidth = locomotionComponent.maxWidth;
			newContext.minWidth = locomotionComponent.minWidth;
			
			newContext.isTrainCam = locomotionComponent.trainLockCam;
			
			newContext.heightOffset = locomotionComponent.onLockHeightOffset;
		}
		
		OrbitCamera orbitComponent = cameraRootTransform.GetComponent<OrbitCamera>();
		if (orbitComponent)
		{
			newContext.maxZoom = orbitComponent.maxZoomAmount;
			newContext.minZoom = orbitComponent.minZoomAmount;
			newContext.xRotationAngle = orbitComponent.xRotationAngle;
			newContext.yRotationAngle = orbitComponent.staticYRotationAngle;
			newContext.zoomAmount = orbitComponent.ZoomAmount;
		}
		
		
		return newContext;
	}

	/// <summary>
	/// Clears the static caches so the next access creates or finds fresh objects rather than
	/// keeping references from this scene.
	/// </summary>
	private void OnDestroy() {
		_camLocomotion = null;
		_camTarget = null;
	}
}
