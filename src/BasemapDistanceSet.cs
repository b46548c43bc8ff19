/*
 * Every LateUpdate, in edit mode as well as play mode, sets the sibling Terrain's basemap distance
 * to BasemapDistance, and writes it only when it differs.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BasemapDistanceSet : MonoBehaviour
{
    private Terrain terrain;

    public float BasemapDistance = 2000f;

    private void OnEnable()
    {
        terrain = GetComponent<Terrain>();
    }

    private void LateUpdate()
    {
        Set();
    }

    private void Set()
    {
        // When no Terrain has been found yet, it is looked up again here, and the value is applied
        // on the next frame.
        if (terrain == null)
        {
            terrain = GetComponent<Terrain>();
        }
        else if (terrain.basemapDistance != BasemapDistance)
        {
            terrain.basemapDistance = BasemapDistance;
        }
    }
}
