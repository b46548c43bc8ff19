/*
 * A trigger that moves the root of anything entering it to resetPos's position.
 */
using UnityEngine;

public class ResetBoundary : MonoBehaviour
{
  public Transform resetPos;
  void OnTriggerEnter(Collider col)
  {
    col.transform.root.position = resetPos.position;
  }
}
