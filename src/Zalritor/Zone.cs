/*
 * Per-zone settings component. Awake applies the skybox, a copy of the sun light, ambient
 * intensity and fog colour. It also builds one inactive instance of each building prefab, tagged
 * with its prefab index. getBuilding hands out an unparented instance with the matching index, or
 * makes a new one. returnToPool unparents and hides an instance so it can be handed out again.
 * Victim homes and center buildings are always new instances.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Zalritor{
public class Zone : MonoBehaviour{
    public string zoneName = "Zone";
    public TerrainProto tp;
    public Material skyboxMat;
    public Light sunLight;
    public Color fogColor;
    public float ambientIntensity = 4f;

    [Space(10)]
    public GameObject[] centerBuildings;
    public GameObject[] bases;
    public GameObject[] victimHomes;
    public GameObject[] buildings;
    public GameObject[] trees;
    public GameObject[] lamps;
    [Space(10)]
    public float treeScale = 1f;
    public float treeDensity =  1f ;
    public float treeBillboardDistance = 500;
    public GameObject[] centerRoadObjs;
    public GameObject[] sideRoadObjs;
    [Space(10)]
    public float sideRoadObjsDist = 80;
    
    [Space(10)]
    public float buildingDensity = 0.5f;
    public float buildingScale= 1f;
    private List<Building> buildingsPool;
    public Texture2D cliffTex;
    public Texture2D[] elevationTexs;

    void Awake(){
        if(skyboxMat != null){
            RenderSettings.skybox = skyboxMat;
        }
        Light uselessLightArtifact = Instantiate(sunLight);
        RenderSettings.ambientIntensity = ambientIntensity;
        RenderSettings.fogColor = fogColor;
        
    	buildingsPool = new List<Building>();
    	int idNum = 0;
    	// idNum equals the prefab's index in buildings, which getBuilding relies on when it has to
    	// make a new instance.
    	foreach(GameObject go in buildings){
    		Building b_ptr = Instantiate(go).GetComponent<Building>();
    		b_ptr.GetComponent<Building>().setIDnum(idNum);
    		buildingsPool.Add(b_ptr);
    		b_ptr.gameObject.SetActive(false);
    		idNum ++;
    	}
    }
    public Building getBuilding(int idNum){
    	Building foundBuilding = null;
    	foreach(Building b_ptr in buildingsPool){
    		// Entries whose objects were destroyed compare to null and are skipped.
    		if(b_ptr == null){continue;}
	    	// An instance counts as free only while it has no parent. A caller must parent a
	    	// building it takes, or the same one may be handed out again.
	    	if(b_ptr.GetComponent<Building>().idNum == idNum && b_ptr.transform.parent == null){
	    		foundBuilding = b_ptr;
	    		break;
	    	}
    	}
    	if(foundBuilding == null){
    		// When no free instance exists, the pool grows; idNum must be a valid index into
    		// buildings.
    		foundBuilding = Instantiate(buildings[idNum]).GetComponent<Building>();
    		foundBuilding.GetComponent<Building>().setIDnum(idNum);
    		buildingsPool.Add(foundBuilding);
    	}
		foundBuilding.gameObject.SetActive(true);
		return foundBuilding;
    }
    public Building getVictimHome(int idNum){
		return Instantiate(victimHomes[idNum]).GetComponent<Building>();
    }
    public Building getCenterBuilding(int idNum){
    	return Instantiate(centerBuildings[idNum]).GetComponent<Building>();
    }
    public void returnToPool(GameObject obj){
        obj.transform.SetParent(null);
        obj.SetActive(false);
    }
}}
