/*
 * Shrinks the instructions panel away once the countdown starts or the player first drives or
 * clicks, then deactivates it.
 */
using UnityEngine;
using Zalritor;

namespace Zalritor
{
    public class InstructionsPanel : MonoBehaviour
    {
        /// <summary>
        /// 0 means waiting. Once set to 1, the value falls by 2 per second, so the shrink takes
        /// half a second, about 30 frames at 60 fps.
        /// </summary>
        float scaleOut=0; //0 = off.

        RectTransform rectTF;

        void Start()
        {
            rectTF = GetComponent<RectTransform>();
        }

        void Update()
        {
            if (scaleOut == 0)
            {
                if (Game.s.gameState == GameState.Countdown || Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.LeftShift) || Input.GetMouseButtonDown(0))
                {
                    scaleOut = 1;
                }
            }
            else
            {
                scaleOut -= Time.deltaTime * 2;

                if (scaleOut > 0)
                {
                    rectTF.localScale = new Vector3(scaleOut, scaleOut, scaleOut);
                }
                else
                {
                    gameObject.SetActive(false);
                }
            }
        }
    }
}
