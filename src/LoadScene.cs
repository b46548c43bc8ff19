/*
 * Shows a loading object, hides another if one is assigned, then loads a scene half a second later
 * by name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadScene : MonoBehaviour {

	public GameObject loadingObj;
	public GameObject hideObj;

	private string fullSceneName;
	public static LoadScene s;

	void Start(){
		s = this;
	}

	/// <summary>
	/// The id is appended to the base name when present: ("Farm", 3) loads "Farm3", and no id loads
	/// "Farm".
	/// </summary>
	public void loadSceneName(string baseSceneName = "Splash", int? id = null){
		fullSceneName = id.HasValue ? baseSceneName+id : baseSceneName;

		if(hideObj){
			hideObj.SetActive(false);
		}
			
		loadingObj.SetActive(true);
		Invoke("doDelayedLoadScene",0.5f);
	}

	void doDelayedLoadScene(){
		SceneManager.LoadScene(fullSceneName);
	}
}
