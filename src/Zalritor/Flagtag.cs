/*
 * Draws a flag icon above this object during an active match. It draws only when the main camera
 * is at least 300 units away and the object is in front of the camera.
 */
using UnityEngine;

namespace Zalritor
{
    class Flagtag : MonoBehaviour
    {
        Transform tf;
        Vector2 screenPos;
        public Texture icon;

        float yOffset = 0.04f;

        void Awake()
        {
            tf = transform;
        }

        void OnGUI()
        {
            if (!Game.s.gameActive)
            {
                return;
            }

            float distBet =Vector3.Distance(tf.position, Camera.main.transform.position);

            if (distBet < 300)
            {
                return;
            }

            if (Camera.main.transform.InverseTransformPoint(tf.position).z > 0)
            { //if in front of the camera
                // The lift grows with distance, so at 500 units the icon sits 20 units higher. GUI
                // y is flipped because screen points count up from the bottom.
                screenPos = Camera.main.WorldToScreenPoint(tf.position + Vector3.up * yOffset * distBet);				//add yOffset to height

                GUI.DrawTexture(new Rect(screenPos.x, Screen.height - screenPos.y, 22, 22), icon);
            }
        }
    }
}
