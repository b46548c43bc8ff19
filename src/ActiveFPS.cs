/*
 * Removes this object on Awake when a Game exists and its average FPS is below minFPS.
 */
using UnityEngine;

//PURPOSE: To destroy an object if the average FPS is below the minimum
public class ActiveFPS : MonoBehaviour {
	public int minFPS = 40;
	
	void Awake () {
		if(Zalritor.Game.s != null && Zalritor.Game.s.fpsAvg < minFPS){
			Destroy(this.gameObject);
		}
	}
}
