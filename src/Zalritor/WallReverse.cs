/*
 * A trigger that turns a client or bot player toward pointAt and sends it off horizontally at a
 * fixed speed.
 */
using UnityEngine;

namespace Zalritor
{
  public class WallReverse : MonoBehaviour
  {
    public Transform pointAt;

    void OnTriggerEnter(Collider col)
    {
      Vector3 pointDir;
      Vector3 diff = (pointAt.position - col.transform.position);
      // y is zeroed before the direction is normalized, so a height difference keeps the speed:
      // diff (3,4,0) becomes (3,0,0), then (1,0,0), giving 130 units per second.
      diff.y = 0;
      pointDir = diff.normalized;
      PlayerEntity pEnt = col.transform.root.GetComponent<PlayerEntity>();
      if (pEnt)
      {
        if (pEnt.player.isClient || pEnt.player.isBot)
        {
          pEnt.tf.LookAt(pointAt.position);
          pEnt.rb.velocity = 130f * pointDir;
        }
      }
    }
  }
}
