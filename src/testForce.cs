/*
 * Applies impulse dir every physics step at a world offset from the object's origin, so a nonzero
 * offset also adds spin.
 */
using UnityEngine;

public class testForce : MonoBehaviour
{
  public Vector3 dir;
  public Vector3 offset;

  void Start()
  {

  }

  void FixedUpdate()
  {
    GetComponent<Rigidbody>().AddForceAtPosition(dir, transform.position + offset, ForceMode.Impulse);
  }
}
