/*
 * Holds inspector lists of objects and volumetric lights; Awake takes no action.
 */
using UnityEngine;

public class DisableIfWebGL : MonoBehaviour
{
  public GameObject[] objs;
  public VolumetricLight[] volLights;

  void Awake()
  {
  }

}
