/*
 * Gives network ownership of the ball to the player whose car touches it or whose projectile hits
 * it, at most once per ten physics steps, and damps its velocity during contact.
 */
using UnityEngine;


namespace Zalritor {
public class mgNetBall : Photon.MonoBehaviour {
  Game g;
  Transform tf;
  Rigidbody rb;
  
  void Awake() {
    g = Game.s;
    tf = transform;
    rb = GetComponent<Rigidbody>();
  }
  /// <summary>
  /// Starts at 0, so even the first transfer waits ten physics steps.
  /// </summary>
  int cFramesSinceOwnershipTransfer;
  
  void OnCollisionEnter(Collision col) {
    if(Game.isSinglePlayer) return;
    var netCar = col.transform.root.GetComponent<NetCar>();
    if(netCar && netCar.netPlayer)
      transferOwnerMaybe(netCar.netPlayer.photonView.owner.ID);
  }
  float groundFrict = 0.98f;
  /// <summary>
  /// Called each physics step of any contact, shrinking velocity by 2% per step.
  /// </summary>
  void OnCollisionStay(Collision col) {
    rb.velocity *= groundFrict;
  }
  
  public void hit(mgProjectile mgProj) {
    if(Game.isSinglePlayer) return;
    transferOwnerMaybe(mgProj.player.netPlayer.photonView.owner.ID);
  }
  
  void transferOwnerMaybe(int id) {
    if(cFramesSinceOwnershipTransfer<10) return;
    if(photonView.ownerId==id) return;
    photonView.TransferOwnership(id);
    cFramesSinceOwnershipTransfer = 0;
  }
  
  void FixedUpdate() {
    cFramesSinceOwnershipTransfer++;
  }
}

}
