/*
 * Sets a mine up as a bot-driven entity on the local client's team, then explodes it after
 * explodeDelay, once its projectile's area check passes, or on touching the soccer ball or cow in
 * soccer games. Exploding spawns the explosion object, hides the listed objects and destroys the
 * mine 5 seconds after the delay time. The area check only runs after startCheckingAreaEnemies
 * fires the projectile.
 */
using UnityEngine;

namespace Zalritor {
	public class ExplosiveMine : MonoBehaviour {

		public float explodeDelay = 10;
		public AudioClip[] launchSounds;
		public GameObject[] hideOnExplodeObjs;
		public GameObject explosionObj;
		private int id;
		private float dieDelay;
		private mgProjectile mgProj;
		private PlayerEntity car;
		private Player player;
		private bool isCheckingArea;
		private bool isActive = true;
		public float timeAlive;
		private float launchTime;
		private Game g;
		public static int projID = 100;

		void Start(){
			g = Game.s;
			dieDelay = explodeDelay+5;
			Invoke("explode", explodeDelay);
			car = GetComponent<PlayerEntity>();
			car.init();
			player = GetComponent<Player>();
			// Static counter shared by all mines, so each mine gets its own id starting at 101; it
			// is passed as both ids to player.init.
			projID++;
			id = projID;
			player.init(false, id, id, 1, true); // a bot's init takes the mine's own entity (offline a player's takes the first found)
			player.isBot = true;
			player.assignTeam(g.client.teamName, true);
			car.insertPlayer(player);
			car.gameObject.tag = "Concrete";
			mgProj = GetComponent<mgProjectile>();

			if(launchSounds.Length>0){
				AudioClip clip = launchSounds[ Random.Range(0, launchSounds.Length) ];
				GetComponent<AudioSource>().PlayOneShot(clip, .3f);
				GetComponent<AudioSource>().pitch = Random.Range(1.2f, 2);
			}
			foreach(AudioSource audioSource in gameObject.GetComponents<AudioSource>()){
				audioSource.dopplerLevel = 0;
				audioSource.spatialBlend = 1;
			}

			launchTime = Time.time;
		}

		public void startCheckingAreaEnemies(){
			mgProj.fire(player, null, false);
			isCheckingArea = true;
		}

		public void explode (){
			// This guard makes explode run once, though the timer, the area check and collisions
			// can all call it.
			if(!isActive) return;
			isActive = false;
			Instantiate(explosionObj, transform.position, Quaternion.identity);
			Invoke("die", dieDelay);
			foreach(GameObject hideOnExplodeObj in hideOnExplodeObjs)
				hideOnExplodeObj.SetActive(false);
		}

		void die(){
			Destroy(gameObject);
		}

		void FixedUpdate () {
			if(!isActive) return;
			if(!isCheckingArea) return;
			timeAlive = Time.time - launchTime;
			// The area check is skipped for the first 2 seconds after Start.
			if(timeAlive>2 && mgProj.checkArea()){
				explode();
			}
		}

		void OnCollisionEnter (Collision col) {
			if(Game.s.isSoccerGame) {
				if(col.collider.name == "SoccerBall" || col.transform.root.name == "SoccerCow"){
					explode();
				}
			}
		}
	}
}
