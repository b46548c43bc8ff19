/*
 * Scales the object uniformly from its starting X scale to goalScale over secs seconds: with secs 2,
 * 1 to 0.01 gives 0.505 at 1 s.
 */
using UnityEngine;

public class SlowScale : MonoBehaviour
{
  float startTime;
  public float secs = 2f;
  [Range(.01f, 10f)]
  public float goalScale = .01f;
  private float startScale = 1f;
  private float newScale = 1f;

  void Start()
  {
    startTime = Time.time;
    startScale = transform.localScale.x;
  }

  void FixedUpdate()
  {
    newScale = Mathf.Lerp(startScale, goalScale, (Time.time - startTime) / secs);
    transform.localScale = Vector3.one * newScale;
  }
}
