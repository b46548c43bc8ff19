/*
 * Blends local position, rotation and scale between an Awake snapshot and goalTF by amount ×
 * lerpCoef, and recomputes only when amount changes.
 */
using UnityEngine;

public class LerpTransform : MonoBehaviour {
	Transform tf; 
	public float amount;	//whats the ratio that we go from transform to
	Transform origTF;		
	public Transform goalTF;		
	public float lerpCoef = 0.5f;
	float prevAmount;


	void Awake() {
		tf = transform;
		origTF = copyTrans(tf);
	}

	void FixedUpdate() {
		if (amount!=prevAmount) {
			// Lerp clamps t to 0–1, so with lerpCoef 0.5, amount 1 gives halfway and amount 2
			// reaches the goal.
			tf.localPosition = Vector3.Lerp(origTF.localPosition,goalTF.localPosition,amount*lerpCoef);
			tf.localRotation = Quaternion.Lerp(origTF.localRotation,goalTF.localRotation,amount*lerpCoef);
			tf.localScale = Vector3.Lerp(origTF.localScale,goalTF.localScale,amount*lerpCoef);
			prevAmount = amount;
		}
	}
	void OnDestroy() { if (origTF) Destroy(origTF.gameObject); }
	Transform copyTrans(Transform t) {
		// The dummy sits at the scene root, so its local values match the source's.
		Transform newTF = new GameObject("dummy").transform;
		newTF.localPosition = t.localPosition;
		newTF.localRotation = t.localRotation;
		newTF.localScale = t.localScale;
		return newTF;
	}
}
