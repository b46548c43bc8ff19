/*
 * Spawns the explosion effect at the prop's position, then destroys the prop.
 */
using UnityEngine;

public class Hay : MonoBehaviour {
    public GameObject explodeFX;
    private void explode () {
        Instantiate(explodeFX, transform.position, Quaternion.identity);
        Destroy(gameObject);
    }
}
