/*
 * Refreshes the dashboard for the client's car every fixed step, covering the speed readouts,
 * turbo number, turbo slider and a bubble graphic that rises with turbo. It also fades a highlight
 * overlay after highlightTurbo. Start finds the children by fixed names and stores the bubble
 * baseline offsets. FixedUpdate waits until the client has a car, then keeps using that same car.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor {
    public class CarDash : MonoBehaviour {
        public static CarDash s;
        private mgCar car;
        private bool inited;

        public Slider turboSlider;
        private Text curSpeedTxt;
        private Text recordSpeedTxt;
        private Text turboJuiceTxt;
        private RectTransform turboBubblesRT;
        private RectTransform turboBubblesOVRT;
        private Image turboBubblesOV;

        private Vector2 offsetMin, offsetMax;

        void Start () {
            s = this;
            curSpeedTxt = transform.Find("Speedometer").Find("CurSpeedTxt").GetComponent<Text>();
            recordSpeedTxt = transform.Find("Speedometer").Find("RecordSpeedTxt").GetComponent<Text>();
            turboJuiceTxt = transform.Find("TurboJuiceTxt").GetComponent<Text>();
            turboBubblesRT = transform.Find("TurboBubbles").GetComponent<RectTransform>();

            turboBubblesOVRT = transform.Find("TurboBubblesOV").GetComponent<RectTransform>();
            turboBubblesOV = transform.Find("TurboBubblesOV").GetComponent<Image>();
            // Baselines for the bubbles; each step positions them from these values, so movement
            // never accumulates.
            offsetMin = turboBubblesRT.offsetMin;
            offsetMax = turboBubblesRT.offsetMax;
        }
        
        void FixedUpdate () {
            if (!inited) {
                if (Game.s.client && Game.s.client.drivingCar) {
                    car = Game.s.client.drivingCar;
                    inited = true;
                } else {
                    return;
                }
            }

            curSpeedTxt.text = "" + Mathf.FloorToInt(car.curSpeed);
            recordSpeedTxt.text = "" + Mathf.FloorToInt(car.recordSpeed);
            // The shift is turboJuice*2-200: -200 at 0, none at 100, and -120 at 40.
            turboBubblesRT.offsetMin = new Vector2(offsetMin.x, offsetMin.y + (car.turboJuice*2 - 200));
            turboBubblesRT.offsetMax = new Vector2(offsetMax.x, offsetMax.y + (car.turboJuice*2 - 200));
            turboBubblesOVRT.offsetMin = turboBubblesRT.offsetMin;
            turboBubblesOVRT.offsetMax = turboBubblesRT.offsetMax;
            
            float turboJuice = car.turboJuice;
            turboJuiceTxt.text = "" + Mathf.RoundToInt(turboJuice);
            // The slider fills as turboJuice/100, so 100 reads as full.
            turboSlider.value = turboJuice / 100;

            Color curTurboBubblesOV_Color = turboBubblesOV.color;
            // Overlay alpha shrinks by 1% per step until it drops below 0.01; highlightTurbo
            // resets it to 1.
            if (curTurboBubblesOV_Color.a > 0.01f) {
                turboBubblesOV.color = new Color(1,1,1,turboBubblesOV.color.a * 0.99f);
            }
        }

        public void highlightTurbo () {
            turboBubblesOV.color = new Color(1,1,1,1);
        }       
    }
}
