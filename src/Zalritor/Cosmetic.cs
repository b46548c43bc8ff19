/*
 * In the garage, hands this cosmetic's type name to the main menu as the car name.
 */
using UnityEngine;

namespace Zalritor {

public class Cosmetic : MonoBehaviour {

	public string typeName = string.Empty;
	
	void Start () {
		if(Game.s.isInGarage)
            FindObjectOfType<MainMenu>().carName = typeName;
	}
}

}
