/*
 * Creates a HitInfo from two fixed vectors at start, logs it once, then prints the stored HitInfo
 * to the console on every frame.
 */
using UnityEngine;

namespace Zalritor {    
    public class TestInfo : MonoBehaviour {
        HitInfo recentHitInfo;        

        void Start() {
            assignRecentHitInfo(new Vector3(1, 1, 1), new Vector3(2, 2, 2));
        }

        public void assignRecentHitInfo(Vector3 pos, Vector3 vel) {
            recentHitInfo = new HitInfo(pos, vel);
            print("assignRecentHitInfo: recentHitInfo=" + recentHitInfo);
        }

        void Update() {
            print(recentHitInfo);
        }
    }
}
