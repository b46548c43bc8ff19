/*
 * At Start, goes fullscreen at the last, highest listed mode in Screen.resolutions, and echoes it
 * to SplashUI's debug text when that is present.
 */
using UnityEngine;

public class ForceNativeScreenRes : MonoBehaviour { 
	void Start () {
		Resolution [] res = Screen.resolutions;
		if (res.Length > 0) {
			Screen.SetResolution(res[res.Length-1].width,res[res.Length-1].height,true);
			if (Zalritor.SplashUI.s) Zalritor.SplashUI.s.showdbTxt("SetResolution: "+res[res.Length-1].width+":"+res[res.Length-1].height);
		}
	}
}
