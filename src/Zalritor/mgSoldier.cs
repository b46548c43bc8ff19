// The root of a gun owner on foot, naming its Player.
using UnityEngine;

namespace Zalritor {
    public class mgSoldier : MonoBehaviour {
        public Player player;

        void Awake() {
            if (player == null) player = GetComponent<Player>();
        }
    }
}
