/*
 * Restores the rotation recorded in Awake, local or world according to useLocal, whenever the
 * component is enabled or disabled, so the object starts and ends at its original orientation.
 */
using UnityEngine;

public class ResetRotOnEnable : MonoBehaviour
{
  [SerializeField]
  bool useLocal = true;
  Quaternion origRot;

  void Awake()
  {
    origRot = (useLocal) ? transform.localRotation : transform.rotation;        
  }

  private void OnEnable()
  {
    if (useLocal) transform.localRotation = origRot; else transform.rotation = origRot;
  }

  void OnDisable()
  {
    if (useLocal) transform.localRotation = origRot; else transform.rotation = origRot;
  }

}
