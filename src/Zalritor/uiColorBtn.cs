/*
 * A click maps the one-based colorID to a car color, applies it to the first mgCar found, and
 * saves the ID in PlayerPrefs under a key built from the login name and the car's typeNum.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Zalritor {
	public class uiColorBtn : MonoBehaviour {
		public int colorID;
		private Button btn;
		private bool inited;

		void Start(){
			btn = GetComponent<Button>();
			btn.onClick.AddListener(() => {clicked();});
		}

		void Update(){
			if(!inited){
				init();
			}
		}

		void init(){
		}

		void clicked(){
			// colorID is one-based: 1 reads carColorChoices[0].
			MainMenu.carColorChoice = MainMenu.carColorChoices [colorID - 1];
			mgCar car = GameObject.FindObjectOfType<mgCar>();
			car.assignColor(MainMenu.carColorChoice);
			print("car.carTypeNum="+car.typeNum);
			PlayerPrefs.SetInt(phpLogin.formLogin+"-carColor"+car.typeNum,colorID); // <- this line is "where" player choice is saved
			print("SetInt:"+phpLogin.formLogin+"-carColor"+car.typeNum+" = "+colorID);
		}
	}
}
