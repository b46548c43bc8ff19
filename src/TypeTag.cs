/*
 * A component that stores a single free-form string tag, empty by default.
 */
using UnityEngine;

public class TypeTag : MonoBehaviour {
	public string ttag=string.Empty;
}
