/*
 * Tracks when the client's car is inside a lake trigger and keeps the car and camera near the
 * water surface. Every lake adds itself to the shared lakes list in Start. The trigger callbacks
 * set the car's isInLake flag and the lake's own playerIsInWater. FixedUpdate acts only while both
 * are set and the car is below this lake's surface.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zalritor {
	//PURPOSE: Detect whether a car is in a lake
	public class Lake : MonoBehaviour {
	
		public static List<Lake> lakes;
		public float minCamHeight = 4;	//How close can the camera go to the water's surface?
		public Transform waterSurfaceTF;
		public float maxDepth = 3;	//How deep can players sink towards the ground?
		public float underwaterFogDist = 200;	//Viewing distance underwater
		public Color underwaterFogColor;	//Used for dark underwater fog
	
		//cache
		private float waterY;
		/// <summary>
		/// The car is taken from Game.s.client on the first trigger entry and then kept.
		/// </summary>
		private mgCar car;
		private bool playerIsInWater;
	
		//cache
		private bool fogEnabledAboveWater;
		private BoxCollider boxCol;
	
		void Start () {
			if(lakes == null){
				lakes = new List<Lake>();
			}
			lakes.Add(this);
			boxCol = GetComponent<BoxCollider>();
			//First: Store the current fog settings (so we can restore them when player goes abover the water surface)
			fogEnabledAboveWater = RenderSettings.fog;
			waterY = waterSurfaceTF.position.y;
		}

		void OnDestroy(){
			// Disabling or destroying any lake drops the whole shared list, and the next Start
			// makes a new one.
			lakes = null;
		}

		void OnDisable(){
			lakes = null;
		}
	
		void OnTriggerEnter (Collider col) {
			// Bullets splash and never reach the car logic.
			if(col.transform.root.tag == "Bullet"){
				col.transform.root.GetComponent<mgProjectile>().splash();
				return;
			}
		
			if(car == null){
				if(Game.s.client != null){
					car = Game.s.client.drivingCar;
				}else{
					return;		//No car has been found: quit function
				}
			}
		
			if(col.transform.root.tag != "Player"){ return; }
			// Only the NetSphere collider under a Player-tagged root changes the flag, so other
			// parts of the car are ignored.
			if(col.transform.name != "NetSphere"){ return; }
		
			if(!car) { return; }
			car.isInLake = true;
			playerIsInWater = true;
		}

		void OnTriggerExit (Collider col) {
			if(col.transform.root.tag != "Player"){ return; }
			if(col.transform.name != "NetSphere"){ return; }
			if(!car) { return; }
			car.isInLake = false;
			playerIsInWater = false;
		}
	
		void FixedUpdate() {
			if(car == null){ return; }		//No car has been found: quit function
		
			if(car.isInLake == true && playerIsInWater){
				if(car.tf.position.y > waterY){
					return;
				}
			}else{
				return;
			}
		
			//Make sure camera doesn't go below a certain height above the water's surface
			if(minCamHeight > 0){
				float camY = Camera.main.transform.position.y;
				if(camY < waterY + minCamHeight){
					Camera.main.transform.position = new Vector3(Camera.main.transform.position.x, waterY + minCamHeight, Camera.main.transform.position.z);
				}
			}
		
			//Limit how far downward our vehicle can sink
			if(car.tf.position.y < waterY - maxDepth){
				car.tf.position = new Vector3(car.tf.position.x, waterY - maxDepth, car.tf.position.z);
			}
			//Record how much the car is submerged
			car.underwaterDepth = waterY - car.tf.position.y;
		}
	}
}
