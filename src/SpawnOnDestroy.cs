/*
 * Creates spawnPrefab at the object's position and rotation when it is destroyed.
 */
using UnityEngine;

public class SpawnOnDestroy : MonoBehaviour
{
  public GameObject spawnPrefab;

  void OnDestroy()
  {
    Instantiate(spawnPrefab, transform.position, transform.rotation);
  }
}
