/*
 * Spins the object in local space by axisSpeed degrees per second on each axis.
 */
using UnityEngine;

public class RotateObject : MonoBehaviour
{
  public Vector3 axisSpeed;

  void Update()
  {
    transform.Rotate(axisSpeed * Time.deltaTime);
  }
}
