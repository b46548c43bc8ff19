/*
 * Empty component that adds no fields or behaviour to the GameObject it is attached to.
 */
using UnityEngine;

public class IdnetMG : MonoBehaviour {
}
