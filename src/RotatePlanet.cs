/*
 * Spins the object about its local Z axis and keeps the angle across sessions in PlayerPrefs under
 * planetRotY.
 */
using UnityEngine;

public class RotatePlanet : MonoBehaviour {
  public float axisSpeed = 1f;
	float startY;
  float totalRotated;

	void Start() {
    startY = PlayerPrefs.GetFloat("planetRotY");
    transform.Rotate(0,0,startY,Space.Self);
  }

	void Update () {
    float rot = axisSpeed * Time.deltaTime;
    totalRotated += rot;
    transform.Rotate(0,0,rot,Space.Self);
	}

  void OnDestroy()
  {
    // Wrapped to one turn, e.g. a start of 350 plus 20 rotated stores 10.
    float newOldY = (totalRotated + startY) % 360f;
    PlayerPrefs.SetFloat("planetRotY", newOldY);
  }
}
