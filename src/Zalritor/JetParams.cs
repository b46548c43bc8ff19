/*
 * Holds tuning values and runway state for a jet and sets up its trails. Start marks the client's
 * jet as on the runway outside normal play mode and gives its trails a short, thin, fixed look.
 * assignTeam colours the trails by team and finds that team's carrier, and explode clears the
 * trails.
 */
using UnityEngine;

namespace Zalritor {
    public class JetParams : MonoBehaviour {
        public bool cockpitEnabled = true;

        public Vector2 mouseSensitivity = new Vector2(0.2f, 0.2f);
        public Vector2 bankingClamp = new Vector2(70, 50);
        public bool useWorldY = true;

        public float jetRotSpeed = 2.5f;
        public float rotSpeedToVelCoef = 1.0f;
        public float jetBankXCoef = 0.02f;
        public float jetBankZCoef = 0.02f;
        public float jetThrottleRate = 0.5f;
        public float jetLiftCoef = 2f;
        public float lift = 0.002f;
        public float groundedLiftCoef = 300;
        public float underwaterFrict = 0.95f;
        public float underwaterSteerFrict = 0.5f;
        public float aerodynamicEffect = 0.02f;
        [HideInInspector] public AircraftCarrier aircraftCarrier;
        public TrailRenderer[] trailRenderers;
        public Gradient blueClrGrad, redClrGrad;
        public float wheelDmgThresh = 0.5f;
        public float wheelDmgCoef = 0.5f;

        /// <summary>
        /// Set and cleared by AircraftCarrier's trigger events, which hold the jet's rotation to
        /// the spawn point while it is set.
        /// </summary>
        public bool isOnRunway;
        [HideInInspector] public float timeSinceRunway;
        [HideInInspector] public Quaternion exitRunwayRot;
        public bool autoTurboOnRunway = true;

        void Start () {
            mgCar car = transform.root.GetComponent<mgCar>();
            if (car.player && car.player.isClient && Game.playMode != PlayMode.Normal) {
                isOnRunway = true;
            }
            if (car.player && trailRenderers != null && car.player.isClient) {
                foreach (TrailRenderer tr in trailRenderers) {
                    // Disabling TrailRenderLOD stops its distance scaling from overwriting the
                    // fixed width set here.
                    tr.GetComponent<TrailRenderLOD>().enabled = false;
                    tr.time = 0.3f;
                    tr.widthMultiplier = 0.5f;
                }
            }
        }

        public void assignTeam (TeamName teamName) {
            foreach (TrailRenderer tr in trailRenderers) {
                // Any team other than Blue gets the red gradient.
                tr.colorGradient = (teamName == TeamName.Blue) ? blueClrGrad : redClrGrad;
            }
            // The carrier is looked up only when a blue base exists; Blue takes the blue base's
            // carrier and every other team takes the red base's.
            if (Game.s.baseBlue) {
                if (teamName == TeamName.Blue) {
                    aircraftCarrier = Game.s.baseBlue.transform.GetComponentInChildren<AircraftCarrier>();
                } else {
                    aircraftCarrier = Game.s.baseRed.transform.GetComponentInChildren<AircraftCarrier>();
                }
            }
        }

        public void explode () {
            if (trailRenderers != null) {
                foreach (TrailRenderer tr in trailRenderers) {
                    tr.Clear();
                }
            }
        }
    }
}
