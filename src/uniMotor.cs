/*
 * Applies a constant torque of energy about the body's local x axis each physics step, reversed
 * when isClockwise is false.
 */
using UnityEngine;
using Renvofen;

public class uniMotor : MonoBehaviour {

    Rigidbody rb;
    public float energy = 100f;
    public bool isClockwise = true;

    void Start () {
        rb = GetComponent<Rigidbody> ();
    }
    void FixedUpdate () {

        if (isClockwise) { 
            rb.AddRelativeTorque (energy, 0f, 0f);
        }
        else { 
            rb.AddRelativeTorque (-energy, 0f, 0f);
        }
    }

}
