/*
 * Garage version of SplashUI whose exitToLobby stops its coroutines and returns to the Splash
 * scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zalritor
{
    public class GarageUI : SplashUI
    {
        void Start()
        {

        }

        void Update()
        {
            
        }

        public void exitToLobby()
        {
            StopAllCoroutines();

            SceneManager.LoadScene("Splash");
        }
    }
}
