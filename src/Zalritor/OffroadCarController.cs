/*
 * Each physics step counts the grounded wheels, passes throttle torque and steer angle to the
 * wheel colliders, then pushes the rigidbody forward while grounded or while turbo is active. Next
 * it rebuilds the body's angular velocity in local space: it adds steering yaw, then damps it by
 * speed, by grounding and by a general friction factor. Last, it damps horizontal velocity, along
 * local axes on the ground and along world axes in the air. Start must run first, because it
 * caches the mgCar and Rigidbody components and sets the centre of mass. car.wheelsOnGround is
 * reset every step and read by every later section.
 */
using UnityEngine;

namespace Zalritor {
    public class OffroadCarController : ExposableMonobehaviour {

        public Offroad_Wheel[] Wheels;
        public float MotorPower;
        public Transform CenterOfMass;

        mgCar car;

        Rigidbody rb;
        SuspensionOffroadCar suspension;
        float steerAngle;
        [Space(10)]
        public float tireAngle = 40f;

        public float AngFrict = 0.95f;
        public float maxSteerVel = 10f;
        public float yRotDampCoef = 0.8f;

        void Start() {
            car = GetComponent<mgCar>();
            rb = GetComponent<Rigidbody>();
            suspension = GetComponent<SuspensionOffroadCar>();

            SetCenterOfMass();
        }

        void FixedUpdate() {

            // The count only ever increments, so without this reset it would keep growing across
            // steps.
            car.wheelsOnGround = 0;

            foreach (Offroad_Wheel wheel in Wheels) {
                // count wheels on ground
                if (wheel.wheelCollider.isGrounded) car.wheelsOnGround++;

                // apply power and steer to the wheels
                wheel.wheelCollider.motorTorque = car.engineThrottle * MotorPower;
                // The raw steer input is stored here and later reused for yaw; for example, a
                // steer of 0.5 with tireAngle 40 turns the steering wheels to 20 degrees.
                steerAngle = car.steer;

                if (wheel.Steering) wheel.wheelCollider.steerAngle = steerAngle * tireAngle;
            }
            // add continious down-driving force
            if (car.wheelsOnGround > 0) {
                // Multiplying by mass makes the acceleration independent of mass; a throttle of 1
                // with throttleCoef 10 gives 10 units/s² along the forward axis.
                Vector3 driveForce = car.tf.forward * car.engineThrottle * rb.mass * car.throttleCoef;
                rb.AddForce(driveForce);
            }


            if (car.turboActive) {
                // Turbo keeps full strength on the ground; with no wheel grounded it is scaled by
                // airborneThrottleCoef.
                float turboScale = car.wheelsOnGround <= 0 ? car.airborneThrottleCoef : 1;
                car.rb.AddForce(car.tf.forward * rb.mass * turboScale * car.turboThrottleCoef, ForceMode.Force);
            }
            // apply custom torqie/frition
            Vector3 localSpaceAngVel = transform.InverseTransformDirection(rb.angularVelocity);

            float angVelCoef = 1;               // if in air -REDUCE torque deceleration            (depends on firction coef.)
            float steeringScale = 1;
            float steerSign = car.steer;            // fix steer-sign at spetial breakes
            if (car.wheelsOnGround == 0) {
                // In the air the yaw multiplier becomes airSteerFrict, or 0, which wipes out yaw
                // spin at the line that multiplies by angVelCoef.
                angVelCoef = car.canSteerInAir ? car.airSteerFrict : 0;
            }
            else {
                if (car.throttle == 0 && Mathf.Sign(car.prevSteerDir) == Mathf.Sign(car.steer)) {               // Space - breaking (reverse last steerSign)
                    steerSign = car.prevSteerDir;
                }
                else if (car.throttle >= 0 && car.relativeVelocity.z > 0) {         // forward
                    steeringScale = 1;
                }
                else if (car.throttle < 0) {                                 // backward
                    // Reversing flips the injected yaw so the car turns as a reversing car would;
                    // rolling backward with throttle at zero or above keeps a scale of 1.
                    steeringScale = -1;
                }
            }
            // Stored after the comparison, so the next step compares against this step's steer.
            car.prevSteerDir = car.steer;

            // With rotSpeedToVelCoef 0.01 at a forward speed of 50 this gives 0.5, halving yaw; at
            // 100 or more it would reach zero or below, so it is clamped.
            float relativeFanScale = 1 - Mathf.Abs(car.relativeVelocity.z) * car.rotSpeedToVelCoef;
            if (relativeFanScale < 0.001f) relativeFanScale = 0.001f;            // to prevent crashes

            // Yaw is added only below maxSteerVel, which caps how fast steering alone can spin the
            // car.
            if (Mathf.Abs(localSpaceAngVel.y) < maxSteerVel) localSpaceAngVel.y += steerAngle * steeringScale * car.steerCoef;                          // don't cut the torque

            localSpaceAngVel.y *= yRotDampCoef;                                                          // rotaion damping

            localSpaceAngVel.y *= relativeFanScale * angVelCoef;                 // flattening turning torqie depending on steed(stearToSpeed), grounded(angVelCoef)

            // apply new ang velocity back
            rb.angularVelocity = transform.TransformDirection(localSpaceAngVel);
            rb.angularVelocity *= AngFrict;             // air frinction


            // velocity correction
            if (car.wheelsOnGround > 0) {
                // Only the local x and z are damped, so vertical motion from gravity and
                // suspension is left alone; a groundFrict of 0.98 removes 2% of the sideways and
                // forward speed per step.
                Vector3 localSpaceDriftVector = transform.InverseTransformVector(rb.velocity);
                localSpaceDriftVector.x = localSpaceDriftVector.x * car.groundFrict;
                localSpaceDriftVector.z = localSpaceDriftVector.z * car.groundFrict;
                rb.velocity = transform.TransformVector(localSpaceDriftVector);
            }
            else {
                // World x and z are damped here, while world y is kept so falling is not slowed.
                Vector3 driftVector = rb.velocity;
                driftVector.x = driftVector.x * car.airFrict;
                driftVector.z = driftVector.z * car.airFrict;
                rb.velocity = driftVector;
            }
        }

        void SetCenterOfMass() {
            if (CenterOfMass == null) return;       // if com not specified - ignore this..  ...normaly you will specify it..
            // InverseTransformPoint turns the marker's world position into the body-local point
            // that centerOfMass expects; when it already matches, the write is skipped.
            if (transform.InverseTransformPoint(CenterOfMass.position) == rb.centerOfMass) return;  // if not needs update
            rb.centerOfMass = transform.InverseTransformPoint(CenterOfMass.transform.position);
        }
    }
}
