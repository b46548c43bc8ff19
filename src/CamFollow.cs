/*
 * On each physics step, moves the camera toward a point dist behind and height above the target,
 * then aims it lookUp above the target.
 */
using UnityEngine;

public class CamFollow : MonoBehaviour {
    [SerializeField]
    public Transform target;
    [SerializeField]
    float dist = 4f;
    [SerializeField]
    float height = 4f;
    [SerializeField]
    float speed = 1f;
    [SerializeField]
    float lookUp = 4f;

    Transform tf;
    void Start() {
        tf = transform;
    }

    void FixedUpdate() {
        // speed is the Lerp fraction per step: 1 snaps straight to the point, and 0.5 halves the
        // remaining gap.
        tf.position = Vector3.Lerp(tf.position, target.position - target.forward * dist + Vector3.up * height, speed);
        tf.LookAt(target.position + Vector3.up * lookUp);
    }
}
