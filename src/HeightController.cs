/*
 * Draws an IMGUI slider each GUI pass that sets this object's world height from 0 to maxH, keeping
 * x and z.
 */
using UnityEngine;
using UnityStandardAssets.Vehicles.Aeroplane;

public class HeightController : MonoBehaviour
{
    public float maxH = 500000f;

    void OnGUI()
    {
        GUILayout.Label("Height:");
        var pos = transform.position;
        pos.y = GUILayout.HorizontalSlider(transform.position.y, 0, maxH, GUILayout.MinWidth(Screen.width));
        transform.position = pos;

    }
}
