/*
 * Switches a set of materials between day and night emission maps and dims the fog as the sky gets
 * darker. Once a second it reads the uSkyManager on the root object and turns its timeline into a
 * darkness value. It scales the emission colour and the fog by that value. Both texture arrays
 * need at least as many entries as materials.
 */
using UnityEngine;

[RequireComponent (typeof (uSkyManager))]
public class NightTexture : MonoBehaviour
{
	public Material[] materials;
	public Texture[] dayTextures;
	public Texture[]  nightTextures;
	private bool isNightTime;

	private uSkyManager skyManager;	//For Detect the time
	Color fogColor;		//Record the original fog color

	void Start(){
		fogColor = RenderSettings.fogColor;		//Record the fog color

		isNightTime = false;
		for(int i =0; i < materials.Length; i++){
			materials[i].SetTexture("_EmissionMap", dayTextures[i]);	// the map the switch swaps, not the main texture
		}

		skyManager = transform.root.gameObject.GetComponent<uSkyManager>();
		InvokeRepeating("checkTime", 0f, 1f);	//Update fog per second
	}

	void checkTime(){

		// Darkness runs from 0 to 1: it is 0 at Timeline01 0.5 and 1 at either end, so Timeline01
		// 0.1 gives 0.8 and counts as night.
		float timeCoef = Mathf.Abs(0.5f - skyManager.Timeline01) * 2;	//Calculate lighting strength

		if(timeCoef > 0.5f){
			// The flag means the maps are swapped only when day turns to night or back, not every
			// second.
			if(!isNightTime){
				isNightTime = true;
				for(int i =0; i < materials.Length; i++){
					materials[i].SetTexture("_EmissionMap", nightTextures[i]);	//Turn on nighttime texture
				}
			}
		}else{
			if(isNightTime){
				isNightTime = false;
				for(int i =0; i < materials.Length; i++){
					materials[i].SetTexture("_EmissionMap", dayTextures[i]);    //Turn off nighttime texture
				}
			}
		}

		float coef = timeCoef * 0.8f;
		for(int i =0; i < materials.Length; i++){
			materials[i].SetColor("_EmissionColor", new Color(coef, coef, coef));	//Change Emission color per second
		}

		// This scales the colour recorded in Start, so it never compounds; at darkness 1 the fog
		// keeps 20% of it.
		RenderSettings.fogColor = fogColor * (1 - timeCoef * 0.8f);		//Change Fog color per second
	}
}
