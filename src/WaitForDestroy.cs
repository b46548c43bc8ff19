/*
 * Destroys the object after lifeTime seconds, trimmed slightly for objects far from the main
 * camera.
 */
using UnityEngine;

public class WaitForDestroy : MonoBehaviour
{
  public bool relativeToDistance = true;
  public float lifeTime = 2f;

  void Start()
  {
    if (relativeToDistance)
    {
      float dist = Vector3.Magnitude(transform.position - Camera.main.transform.position);
      if (dist > 40f)
      {
        // Beyond 40 units each unit removes 0.0001 s, e.g. 100 units cuts 0.01 s; a result under 1
        // s becomes 0 for immediate removal.
        lifeTime -= dist * .0001f;
      }
      if (lifeTime < 1f)
        lifeTime = 0;
    }

    Destroy(gameObject, lifeTime);
  }
}
