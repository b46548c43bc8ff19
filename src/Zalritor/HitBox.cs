// A "Blood" collider of a body that passes projectile hits to its entity.
using UnityEngine;

namespace Zalritor {
    public class HitBox : MonoBehaviour {
        public void applyDamage(float damage, mgProjectile proj) {
            PlayerEntity pentity = GetComponentInParent<PlayerEntity>();
            if (pentity == null || pentity.player == null) return;
            proj.causeDamage(proj.player.curEntity, pentity, -damage, proj.transform.position - pentity.player.tf.position);
        }
    }
}
