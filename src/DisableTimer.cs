/*
 * Deactivates its GameObject time seconds after each enable; re-enabling restarts the countdown.
 */
using UnityEngine;

public class DisableTimer : MonoBehaviour
{
  public float time = 1f;

  void OnEnable()
  {
    CancelInvoke();
    Invoke("disable", time);
  }
  void disable()
  {
    gameObject.SetActive(false);
  }

}
