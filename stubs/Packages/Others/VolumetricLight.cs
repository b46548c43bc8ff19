// Stand-in for the volumetric light effect: a behaviour that is only switched on and off.
using UnityEngine;

public class VolumetricLight : MonoBehaviour
{
}
