/*
 * Detaches the object to the scene root at start, keeping its world pose, then removes only this
 * component.
 */
using UnityEngine;

public class WorldspaceOnStart : MonoBehaviour
{
	void Start()
  {
		transform.parent = null;
		Destroy(this);	
	}
}
