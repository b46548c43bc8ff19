using UnityEngine;

namespace Zalritor{
public class EscapeVehicleSpawn : MonoBehaviour
{

  void OnEnable()
  {
    if(Game.playMode == PlayMode.Defend) // this happens in the obj tree b4 GMassignspawn etc
      GameManagerDefend.s.assignEscapeVehicleSpawn(transform);
  }
}
}
