/*
 * Removes this object on Awake when Game's average FPS is below minFPS.
 */
using UnityEngine;

//PURPOSE: To destroy an object if the average FPS is below the minimum
public class ActiveFPS : MonoBehaviour {
	public int minFPS = 40;
	
	void Awake () {
		if(Zalritor.Game.s.fpsAvg < minFPS){
			Destroy(this.gameObject);
		}
	}
}
