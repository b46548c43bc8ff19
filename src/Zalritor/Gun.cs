/*
 * Player-driven gun: a left click spawns a projectile at the launch point facing this object's
 * forward, and each frame the rotating part eases toward the point under the mouse cursor.
 */
using UnityEngine;

namespace Zalritor {
	public class Gun : MonoBehaviour {

		[SerializeField] GameObject rotateObj;
		[SerializeField] Axis rotateObjAxis;
		[SerializeField] GameObject projectileObj;
		[SerializeField] float speedRot = 1;
		[SerializeField] Transform launchPosTF;
		Transform tf;

		void Start () {
			tf = transform;
		}

		void Update () {

			if( Input.GetMouseButtonDown(0) ){
				GameObject proj = Instantiate(projectileObj, launchPosTF.position, Quaternion.identity);
				proj.transform.LookAt(proj.transform.position + transform.forward);
			}

			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			// The aim target lies 1000 units along the cursor ray from the main camera.
			Vector3 targetPos = Camera.main.transform.position + ray.direction * 1000;
			Quaternion targetRot = Quaternion.LookRotation(targetPos - tf.position, getLocalRotAxis(tf, rotateObjAxis) );
			rotateObj.transform.rotation = Quaternion.Slerp(rotateObj.transform.rotation, targetRot, speedRot * Time.deltaTime);
			// Zeroing local z removes any roll left by the slerp.
			rotateObj.transform.localEulerAngles = new Vector3(rotateObj.transform.localEulerAngles.x, rotateObj.transform.localEulerAngles.y, 0);
		}

		public static Vector3 getLocalRotAxis (Transform localTF, Axis axis) {
			// Any axis value not listed falls back to world up.
			Vector3 v = Vector3.up;
			switch(axis){
			case Axis.Forward:
				v = localTF.forward;
				break;
			case Axis.Right:
				v = localTF.right;
				break;
			case Axis.Up:
				v = localTF.up;
				break;
			}
			return v;
		}
	}

}
