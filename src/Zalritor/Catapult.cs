/*
 * Runs a vehicle-mounted catapult that fires on the right mouse button. A press, while the client's
 * vehicle is active and no launch is in progress, restarts the animation and spawns a projectile
 * at launchPos. Until ReleaseProjectile runs after releaseTimeProjectile seconds, Update pins the
 * projectile to launchPos every frame. On release the projectile takes on the vehicle's velocity
 * and gets a forward push. Once the animation stops playing, the flags reset and the next launch
 * is allowed.
 */
using UnityEngine;

namespace Zalritor {
	public class Catapult : MonoBehaviour 
	{
		public Animation anim;
		public GameObject projectileObj;
		public Transform launchPos;
		public float releaseTimeProjectile = 3;
		public float launchForce=10;
		public Vector3 launchForceDirect=Vector3.zero;
		bool isLaunching = false;
		bool isLaunchable = true;
		bool projectileReleased = false;
		bool isLookAtCamProjectile=false;
		GameObject launchingProjectile;

		PlayerEntity car;

		void Start()
		{
			car=transform.root.GetComponent<PlayerEntity>();
		}

		void Update () 
		{
			if(!car.isActive) return;

			if(isLaunchable && car.player && car.player.isClient && Input.GetMouseButtonDown(1))
			{
				beginLaunch();
			}
			else if(!anim.isPlaying)
			{
				isLaunching=false;
				projectileReleased=false;
				isLaunchable=true;
			}

			if(isLaunching && !projectileReleased && launchingProjectile!=null) 
			{
				launchingProjectile.transform.position=launchPos.position;
				launchingProjectile.transform.rotation=launchPos.rotation;
				if(isLookAtCamProjectile)
				{
					launchingProjectile.transform.LookAt(Camera.main.transform.position);
				}
				// Zeroing velocity every frame keeps physics from moving the held projectile away
				// from the launch point.
				launchingProjectile.GetComponent<Rigidbody>().velocity=new Vector3(0,0,0);
			}
		}

		void beginLaunch()
		{
			isLaunchable=false;
			projectileReleased=false;
			isLaunching=true;
			anim.Stop();anim.Play();

			launchingProjectile=Instantiate(projectileObj, launchPos.position, launchPos.rotation);
			// Invoke finds the method by its name as a string, so renaming ReleaseProjectile stops
			// the release without a compile error.
			Invoke("ReleaseProjectile", releaseTimeProjectile);
			// Half the launches point launchPos at the main camera; the rest turn it by 5 to 59
			// degrees about Y. The held projectile copies this orientation.
			if(Random.Range(0f,1f)>0.5f) 
			{
				launchPos.LookAt(Camera.main.transform.position, Vector3.up);
			}
			 else {
				launchPos.Rotate(0,Random.Range(5,60),0);
			}
		}

		void ReleaseProjectile()
		{
			if(launchingProjectile!=null)
			{
				launchingProjectile.GetComponent<Rigidbody>().velocity=transform.root.GetComponent<Rigidbody>().velocity;

				// The force scales with mass, so acceleration doesn't depend on the projectile.
				// With mass 2, launchForce 10 and a zero launchForceDirect, the push is 20 along
				// the vehicle's forward axis.
				launchingProjectile.GetComponent<Rigidbody>().AddForce((launchForceDirect+transform.root.forward)*launchingProjectile.GetComponent<Rigidbody>().mass*launchForce);
				launchingProjectile.GetComponent<Rigidbody>().AddTorque(new Vector3(Random.Range(0f,1000f),0,0));

				if(launchingProjectile.GetComponent<ExplosiveMine>()) 
				{
					launchingProjectile.GetComponent<ExplosiveMine>().startCheckingAreaEnemies();
				}
			}

			projectileReleased=true;
			isLaunching=false;
		}

	}

}
