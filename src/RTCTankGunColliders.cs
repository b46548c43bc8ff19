/*
 * Each frame this object copies the main gun's local rotation, and the barrel collider is snapped
 * to the barrel's world position and rotation.
 */
using UnityEngine;

public class RTCTankGunColliders : MonoBehaviour
{
	public GameObject mainGun;
	public GameObject barrel;
	public GameObject barrelCollider;

	void Start()
	{
	}

	void Update()
	{
		transform.localRotation = mainGun.transform.localRotation;

		barrelCollider.transform.position = barrel.transform.position;
		barrelCollider.transform.rotation = barrel.transform.rotation;
	}
}
