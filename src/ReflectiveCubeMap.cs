using UnityEngine;

public class ReflectiveCubeMap : MonoBehaviour {
	public bool oneFacePerFrame;
	public int cubemapSize = 128;
	public bool optimizedFaces = true;
	public CubemapFace renderFace = CubemapFace.PositiveY;
	
	public Transform mirrorObject;
	public int reflectiveMaterialIndex;
	
	Camera lastCam = null;
	Camera cam;
	RenderTexture rtex;
	
	public void Start ()
	{	 
		// 63 sets all six face bits, so the map starts complete before any partial updates.
		UpdateCubemap(63);
		lastCam = Camera.main;
	}

	public void LateUpdate ()
	{
		// When set, this mode takes precedence over oneFacePerFrame.
		if (optimizedFaces) {
			// optimized face rendering: top face every frame,
			// one of the four side faces per frame in turn,
			// with down face updating every six frames.
			
			int faceMask = 1 << 2; // Top
			
			switch (Time.frameCount % 4)
			{
				case 0:
					faceMask |= 1; // Right
					break;
				case 1:
					faceMask |= 1 << 4; // Front
					break;
				case 2:
					faceMask |= 1 << 1; // Left
					break;
				case 3:
					faceMask |= 1 << 5; // Back
					break;
			}
			
			// Frames divisible by 12 meet both rules. Frame 12 renders top, right and bottom.
			if ((Time.frameCount % 6) == 0)
				faceMask |= 1 << 3; // Bottom (need it less often)
		
			UpdateCubemap (faceMask);
			return;
		}
		
		if (oneFacePerFrame) {
			int faceToRender = Time.frameCount % 6;
			int faceMask = 1 << faceToRender;
			UpdateCubemap (faceMask); // Update one face
		} else {
			UpdateCubemap (63); // All six faces
		}
	}
	
	public void UpdateCubemap (int faceMask)
	{
		if (cam == null || lastCam != Camera.main) {
			
			lastCam = Camera.main;
			if (lastCam == null)
				return; // Cannot make cube map. No main camera.
			
			if (cam != null)
				Object.DestroyImmediate (cam.gameObject);
			GameObject go = new GameObject("CubemapCamera", typeof(Camera));
			// Use current main cam to override property values.
			if (lastCam != null)
				go.camera.CopyFrom(lastCam);
			
			// Hidden, unsaved objects must be destroyed explicitly, as OnDisable does.
			go.hideFlags = HideFlags.HideAndDontSave;
			go.transform.position = transform.position;
			go.transform.rotation = Quaternion.identity;
			cam = go.camera;
			cam.farClipPlane = 1000f;
			// Disabled, so it renders only through RenderToCubemap calls.
			cam.enabled = false;
		} 
		
		if (rtex == null) {
			rtex = new RenderTexture (cubemapSize, cubemapSize, 16);
			rtex.isPowerOfTwo = true;
			rtex.isCubemap = true;
			rtex.hideFlags = HideFlags.HideAndDontSave;
			// The texture is set on the shared material, so every renderer using that material
			// shows this cubemap.
			mirrorObject.renderer.sharedMaterials [reflectiveMaterialIndex].SetTexture("_Cube", rtex);
		}
		
		cam.transform.position = transform.position;
		cam.RenderToCubemap (rtex, faceMask);
	}

	public void OnDisable ()
	{
		if (cam != null)
			Object.DestroyImmediate(cam.gameObject);
		Object.DestroyImmediate(rtex);
	}
	
}
