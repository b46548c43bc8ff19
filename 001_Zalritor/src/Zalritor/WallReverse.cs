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
      // The direction is normalized before y is zeroed, so a height difference lowers the speed:
      // diff (3,4,0) becomes (0.6,0.8,0), then (0.6,0,0), giving 78 units per second.
      pointDir = diff.normalized;
      pointDir.y = 0;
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
