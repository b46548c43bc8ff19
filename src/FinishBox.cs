/*
 * Starts with five optional effect objects hidden, then shows them and plays a sound when finish
 * or activate is called. Empty slots are skipped.
 */
using UnityEngine;

public class FinishBox : MonoBehaviour {
	public AudioClip finishSnd;
	public GameObject ps1, ps2, ps3, ps4, ps5;

	void Start () {
		reset();
	}

	public void finish(){
		activate();
	}
	
	public void reset(){
		if(ps1){ ps1.SetActive(false); }
		if(ps2){ ps2.SetActive(false); }
		if(ps3){ ps3.SetActive(false); }
		if(ps4){ ps4.SetActive(false); }
		if(ps5){ ps5.SetActive(false); }
	}

	public void activate(){
		if(finishSnd != null){
			// Needs an AudioSource on this same object.
			gameObject.GetComponent<AudioSource>().PlayOneShot(finishSnd);
		}
		if(ps1){ ps1.SetActive(true); }
		if(ps2){ ps2.SetActive(true); }
		if(ps3){ ps3.SetActive(true); }
		if(ps4){ ps4.SetActive(true); }
		if(ps5){ ps5.SetActive(true); }
	}
}
