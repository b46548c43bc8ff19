/*
 * Starts at moveFrom, then each frame closes a speed*deltaTime fraction of the gap to moveTo while
 * spinning by rotate degrees per second.
 */
using UnityEngine;

public class MoveTo : MonoBehaviour
{
  public Transform moveFrom;
  public Transform moveTo;

  public float speed = 1f;
  public Vector3 rotate = Vector3.zero;

  private Transform tf;

  void Awake()
  {
    tf = transform;
    tf.position = moveFrom.position;
  }

  void Update()
  {
    tf.position = Vector3.Lerp(tf.position, moveTo.position, speed*Time.deltaTime);
    tf.Rotate(rotate*Time.deltaTime);
  }
}
