/*
 * Every findDelay seconds, stores the Enemy-tagged object nearest the main camera in the static
 * closestEnemy; the enemy list is gathered again at each search, so destroyed enemies drop out.
 */
using UnityEngine;

public class EnemyFinder : MonoBehaviour {

	GameObject[] enemies;
	public static GameObject closestEnemy;
	public float findDelay = 0.25f;

	void Start () {
		InvokeRepeating("findClosestEnemy",0,findDelay);
	}	

	public void findClosestEnemy () {
		enemies = GameObject.FindGameObjectsWithTag("Enemy");
		float sqrDist;
		float closestDist = float.MaxValue; 
		Vector3 currentPos = Camera.main.transform.position;
		// The search starts from the current pick, so an empty list changes nothing.
		GameObject nextClosestEnemy = closestEnemy;
		foreach (var e in enemies) {
			sqrDist = (e.transform.position - currentPos).sqrMagnitude;
			if (sqrDist < closestDist) {
				nextClosestEnemy = e;
				closestDist = sqrDist;
			}
		}
		// Logs only when the pick changes.
		if (nextClosestEnemy != closestEnemy) {
			closestEnemy = nextClosestEnemy;
			print ("NEW Closest Enemy = "+closestEnemy);
		}
	}
}
