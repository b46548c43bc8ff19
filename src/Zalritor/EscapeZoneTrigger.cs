using UnityEngine;

namespace Zalritor{
public class EscapeZoneTrigger : MonoBehaviour
{
  void OnTriggerEnter(Collider col)
  {
    Player plyr = col.GetComponentInParent<Player>();
    // the truck enter the zone
    if(plyr)
    {
    }
  }

}
}
