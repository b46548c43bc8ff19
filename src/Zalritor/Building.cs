// A map building (house, victim home, centre piece) that projectiles can knock down.
using UnityEngine;

namespace Zalritor
{
	public class Building : MonoBehaviour
	{
		public bool isVictimHome;
		public int health = 50;
		public float distFromRoad = 20f; // how far from the road's centre it is set
		public float size = 10f; // its radius on the map
		public float rotateY; // turned by this after facing the road
		[HideInInspector] public int idNum; // index of its prefab in the zone's list
		[HideInInspector] public Transform tf;

		void Awake ()
		{
			tf = transform;
		}

		public void setIDnum (int _idNum)
		{
			idNum = _idNum;
		}

		// at zero health it is gone: a victim home is taken off the defend game's list
		public void addHealth (int amount)
		{
			if (health <= 0) {
				return;
			}
			health += amount;
			if (health <= 0) {
				health = 0;
				if (isVictimHome && GameManagerDefend.s != null) {
					GameManagerDefend.s.destroyVictimHome(this);
				}
				gameObject.SetActive(false);
			}
		}

		public static Building getClosestBuilding (Vector3 pos, Building[] buildings)
		{
			Building closest = null;
			float best = float.MaxValue;
			foreach (Building b in buildings) {
				if (b == null || !b.gameObject.activeInHierarchy) {
					continue;
				}
				float d = (b.transform.position - pos).sqrMagnitude;
				if (d < best) {
					best = d;
					closest = b;
				}
			}
			return closest;
		}
	}
}
