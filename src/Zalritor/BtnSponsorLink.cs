using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Button that lauches the specified URL when mouse click.
/// </summary>
namespace Zalritor{
internal class BtnSponsorLink : MonoBehaviour {
	
	string parentSiteURL = "sponsor-site.example";
	public Texture btnTexture;
	public Texture btnTextureOV;
	public string levelToLoad;
	public AudioClip soundhover;
	public AudioClip beep;
	
	public bool QuitButton=false;
	
	private bool isEnabled = true;
	
	Game g;
	
	public float br=0.5f;
	
	void Awake(){
		Game.setCursor(true);
		if (Preload.sponsor.Length>0){
			parentSiteURL = Preload.sponsor;
			if (Application.loadedLevel > Game.offsetLevelNum){
				Destroy(gameObject);
			}
		}
	}
	
	// Use this for initialization
	void Start () {
		if (btnTexture){
			GetComponent<Renderer>().material.mainTexture = btnTexture;
		}
		g = Game.s;
		

		if (!btnTextureOV &&
		    GetComponent<Renderer>() != null)
		{
			GetComponent<Renderer>().material.color = new Color(br,br,br);
		}
	
	}
	
	void OnMouseEnter(){
		if(!isEnabled) return;
		
		if(soundhover != null) 
			GetComponent<AudioSource>().PlayOneShot(soundhover);
		
		if (btnTextureOV){
			GetComponent<Renderer>().material.mainTexture = btnTextureOV;
		}else{
			GetComponent<Renderer>().material.color = new Color(1,1,1);
		}
	}
	
	/// <summary>
	/// When the mouse leaves the trigger collider...
	/// </summary>
	void OnMouseExit(){
		
		if (btnTexture){
			GetComponent<Renderer>().material.mainTexture = btnTexture;
		}
		GetComponent<Renderer>().material.color = new Color(br,br,br);
	}
	
	/// <summary>
	/// When the player clicks on the button, it lauches the sponsor site with the default browser
	/// </summary>
	void OnMouseUp(){
		if(!isEnabled) return;
		
		if(beep) 
			GetComponent<AudioSource>().PlayOneShot(beep);
		
		if (btnTexture){
			GetComponent<Renderer>().material.mainTexture = btnTexture;
		}
		
		Application.OpenURL("http://"+parentSiteURL);
	}
	
}
}
