/*
 * Animates a turret found beside this object under its parent: each physics step the Turret yaws
 * and its Shaft pitches toward the mgGun aim point, this object follows the gun's fire point, and
 * the gun tip and turret ease back after recoilTurret pushes them. Start looks up Turret, Shaft
 * and GunTip by name, and FixedUpdate relies on all three having been found.
 */
using UnityEngine;

namespace Zalritor {
	class GunTurret : MonoBehaviour {

		public GameObject fireBlastPrefab;
		public Transform aimDummyTF;
		GameObject turretObj;
		GameObject shaftObj;
		GameObject gunTipObj;
		float gunTipZ;
		Vector3 turretIdlePos;
		Transform tf;
		mgGun gun;
		float shaftClampXrot = 1f;

		void Start () {
			tf = transform;
			gun = GetComponent<mgGun>();
			if(tf.parent.Find("Turret")){
				turretObj = tf.parent.Find("Turret").gameObject;
				shaftObj = turretObj.transform.Find("Shaft").gameObject;
				gunTipObj = shaftObj.transform.Find("GunTip").gameObject;
				gunTipZ = gunTipObj.transform.localPosition.z;
				turretIdlePos = turretObj.transform.localPosition;
			}
		}

		void FixedUpdate () {
			//AIM AT - ROT Y
			Quaternion fromRot = turretObj.transform.localRotation;
			turretObj.transform.LookAt(gun.aimPos);
			turretObj.transform.localRotation = Quaternion.Slerp(fromRot, turretObj.transform.localRotation, gun.speedRot * Time.deltaTime);
			// Keeping only local y leaves the turret turning about its vertical axis.
			turretObj.transform.localEulerAngles = new Vector3(0, turretObj.transform.localEulerAngles.y, 0);


			//AIM AT - ROT X
			fromRot = shaftObj.transform.localRotation;
			shaftObj.transform.LookAt(gun.aimPos);
			shaftObj.transform.localRotation = Quaternion.Slerp(fromRot, shaftObj.transform.localRotation, gun.speedRot * Time.deltaTime);
			shaftObj.transform.localEulerAngles = new Vector3(shaftObj.transform.localEulerAngles.x, 0, 0);
			// Local x from just above 1 up to 180 is clamped to 1; values from 180 to 360 are left
			// alone.
			if(shaftObj.transform.localEulerAngles.x > shaftClampXrot){
				if(shaftObj.transform.localEulerAngles.x < 180){
					shaftObj.transform.localEulerAngles = new Vector3(shaftClampXrot, shaftObj.transform.localEulerAngles.y, shaftObj.transform.localEulerAngles.z);
				}
			}

			tf.position = gun.firePoint.transform.position;

			Vector3 gunTipPos = gunTipObj.transform.localPosition;
			// The tip eases back toward its rest z only while it sits behind it.
			if(gunTipPos.z<gunTipZ){
				gunTipPos.z = Mathf.Lerp(gunTipPos.z, gunTipZ, Time.deltaTime);
				gunTipObj.transform.localPosition = gunTipPos;
			}

			turretObj.transform.localPosition = Vector3.Lerp(turretObj.transform.localPosition, turretIdlePos, Time.deltaTime*2);
		}

		public void recoilTurret () {
			gunTipObj.transform.localPosition = new Vector3(gunTipObj.transform.localPosition.x, gunTipObj.transform.localPosition.y, 0);
			turretObj.transform.Translate(0, 0, -1.2f);
		}
	}

}
