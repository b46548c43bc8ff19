/*
 * Turns this object every frame to face the lookAtTF transform.
 */
using UnityEngine;

public class LookAt : MonoBehaviour
{
  public Transform lookAtTF;

  void Update()
  {
    transform.LookAt(lookAtTF);
  }

}
