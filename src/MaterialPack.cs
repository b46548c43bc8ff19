/*
 * Holds an array of materials set in the Inspector.
 */
using UnityEngine;

public class MaterialPack : MonoBehaviour {
	public Material[] materials;
}
