/*
 * Keeps one GameData across scene loads, destroying later copies on Awake.
 */
using UnityEngine;

public class GameData : MonoBehaviour {

	//Singleton
	public static GameData s;
	public GameSettings settings;

	void Awake () {
		if(s){
			Destroy(gameObject);
			return;
		}
		s = this;
		DontDestroyOnLoad(gameObject);
	}
}
