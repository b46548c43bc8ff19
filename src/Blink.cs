using UnityEngine;

/// <summary>
/// Every 20 physics steps, with a 20% chance, shows both blink objects, then hides them after 0.1
/// to 0.35 seconds.
/// </summary>
public class Blink : MonoBehaviour {
	public GameObject[] blinkObjs;
	private int cFrame;
	
	private void FixedUpdate(){
		cFrame ++;
		if(cFrame % 20 == 0){
			if (Random.value > 0.8f){
				blinkObjs[0].SetActive(true);
				blinkObjs[1].SetActive(true);
				Invoke("openEyes", 0.1f+Random.value*0.25f);
			}
		}
	}
	void openEyes(){
			blinkObjs[0].SetActive(false);
			blinkObjs[1].SetActive(false);		
	}
}
