/*
 * Hides obj on Awake, then reactivates it after time seconds, once or repeatedly.
 */
using UnityEngine;

public class EnableTimer : MonoBehaviour
{
  public bool loop = false;
  public GameObject obj;
  public float time = 1f;

  void Awake()
  {
    obj.SetActive(false);
  }
  void Start()
  {
    if(loop) InvokeRepeating("enable", 0f, time);
    else Invoke("enable", time);
  }
  void enable()
  {
    // Deactivating first makes an already active obj rerun its enable logic each cycle.
    obj.SetActive(false);
    obj.SetActive(true);
  }

}
