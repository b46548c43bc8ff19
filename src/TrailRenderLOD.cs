/*
 * Once per second while enabled, coarsens this object's trail as the main camera gets farther
 * away, widening both vertex spacing and trail width.
 */
using UnityEngine;

public class TrailRenderLOD : MonoBehaviour {
    private TrailRenderer tr;
    private Transform tf;
	
    void Start () {
        tf = transform;
        tr = GetComponent<TrailRenderer>();
    }

    void OnEnable () {
        InvokeRepeating("slowUpdate", 1, 1);
    }

    void OnDisable () {
        CancelInvoke();
    }
	
    void slowUpdate () {
        float dist = Vector3.Distance(tf.position, Camera.main.transform.position);
        // At 100 units away, vertices are spaced at least 3 apart and the width multiplier is 2.5.
        tr.minVertexDistance = 2 + dist * 0.01f;
        tr.widthMultiplier = 2 + dist * 0.005f;
    }
}
