/*
 * Anything colliding whose hierarchy holds a PlayerEntity loses 1000 health, with injury cause
 * None.
 */
using UnityEngine;

namespace Zalritor {
	public class DeathCol : MonoBehaviour {

		void OnCollisionEnter(Collision col) {
			PlayerEntity p = col.transform.GetComponentInParent<PlayerEntity>();
			if (p) 
				p.addHealth(-1000f,PlayerEntity.InjuryCause.None);
		}
	}
}
