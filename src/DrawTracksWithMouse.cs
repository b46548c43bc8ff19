/*
 * Paints into a 1024×1024 half-float render texture that this object's material reads as _Splat.
 * While the left button is held, a ray from the mouse through the camera finds a hit. Its texture
 * coordinate goes to drawMat, and the splat map is redrawn through that material. The right button
 * passes the hit point to db.cubeFollow.
 */
using UnityEngine;

public class DrawTracksWithMouse : MonoBehaviour
{
	Camera cam;
	public Shader drawShader;

	RenderTexture splatMap;
	Material mudMat, drawMat;
	RaycastHit hit;

	[SerializeField] 
	private float _brushSize = 8f;
	[SerializeField]
	private float _brushPressure = 1f;
	
	
	/// <summary>
	/// The setter updates drawMat only once Start has created it; before that, only the field
	/// changes, and Start passes the field on.
	/// </summary>
	public float BrushSize
	{
		get { return _brushSize; }
		set
		{
			_brushSize = value;
			if(drawMat)
			{
				drawMat.SetFloat("_BrushSize", _brushSize);
			}
		}
	}
	
	public float BrushPressure
	{
		get { return _brushPressure; }
		set
		{
			_brushPressure = value;
			if(drawMat)
			{
				drawMat.SetFloat("_Trasparency", _brushPressure);
			}
		}
	}
	
	void Start()
	{
		if(!cam) cam = Camera.main;
		//create materials
		drawMat = new Material(drawShader);
		drawMat.SetVector("_Color", Color.red);
		BrushSize = _brushSize;
		BrushPressure = _brushPressure;
		mudMat = GetComponent<MeshRenderer>().material;
		//create texture
		splatMap = new RenderTexture(1024, 1024, 0, RenderTextureFormat.ARGBHalf);
		mudMat.SetTexture("_Splat", splatMap);
	}
	
	void Update ()
	{
		if(Input.GetMouseButton(0))
		{
			// hit.textureCoord is only meaningful when the ray hits a MeshCollider.
			if(Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit))
			{
				drawMat.SetVector("_Coordinate", new Vector4(hit.textureCoord.x, hit.textureCoord.y, 0,0));
				
				// Create a temporary RenderTexture of the same size as the texture
				RenderTexture tmp = RenderTexture.GetTemporary(  
					splatMap.width,  
					splatMap.height,  
					0,                   // zero means no depth buffer
					RenderTextureFormat.ARGBHalf  
				);
				// The copy gives drawMat the previous contents as its source, since a blit can't
				// read from and write to the same texture.
				Graphics.Blit(splatMap, tmp);
				Graphics.Blit(tmp, splatMap, drawMat);
				// Release the temporary RenderTexture
				RenderTexture.ReleaseTemporary(tmp);

			}
		}

		if(Input.GetMouseButton(1))
		{
			if(Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit))
			{
				db.cubeFollow(hit.point,1,0.2f);
			}
		}
	}// onupdate

	void OnDestroy() { Destroy(splatMap); Destroy(drawMat); }
}
