/*
 * Renders a horizontally mirrored view with a depth texture. The X axis of the projection is
 * flipped before culling, and backface culling is inverted during rendering because mirroring
 * reverses triangle winding.
 */
using UnityEngine;

public class DepthCam : MonoBehaviour {
	
	Camera cam;
	
	// Use this for initialization
	void Start () 
	{
		cam=GetComponent<Camera>(); 
		cam.depthTextureMode = DepthTextureMode.Depth; 
	}
	
	void Update()
	{

	}
	
	void OnPreCull()
	{
		// Resetting first keeps the flip from building up across frames.
		cam.ResetWorldToCameraMatrix(); 
		cam.ResetProjectionMatrix(); 
		cam.projectionMatrix=cam.projectionMatrix*Matrix4x4.Scale(new Vector3(-1,1,1));
	}
	
	void OnPreRender() 
	{ 
		GL.SetRevertBackfacing(true); 
	} 
	
	void OnPostRender() 
	{ 
		GL.SetRevertBackfacing(false); 
	}  
}
