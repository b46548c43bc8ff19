// Stand-in for the Anti-Cheat Toolkit's speed-hack detector: the callback fires only when the host signals a speed hack.
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.Detectors
{
    public abstract class ActDetectorBase : MonoBehaviour
    {
    }

    public class SpeedHackDetector : ActDetectorBase
    {
        static Action onDetected;

        public static void StartDetection(Action callback) { onDetected = callback; }

        public static void StopDetection() { onDetected = null; }

        // Host API: report a speed hack; like ACTk's auto-dispose, detection stops after it fires.
        public static void signalSpeedHack()
        {
            Action a = onDetected;
            onDetected = null;
            if (a != null) a();
        }
    }
}
