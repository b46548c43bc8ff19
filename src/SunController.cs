/*
 * Draws an IMGUI area with a slider that tilts this object's x rotation between -90 and 90
 * degrees, plus an Exit button that quits the application.
 */
using UnityEngine;
using UnityStandardAssets.Vehicles.Aeroplane;

public class SunController : MonoBehaviour
{
    Vector3 erot = new Vector3(0.1f, 0f,0f);

    // Use this for initialization
    void Start()
    {
        // eulerAngles gives 0 to 360, so a tilt of -10 reads as 350 and is taken back to -10 for the slider's range.
        erot = transform.rotation.eulerAngles;
        if (erot.x > 180f) erot.x -= 360f;
    }

    void OnGUI()
    {
        GUILayout.BeginArea(new Rect(5f, 40f, Screen.width, 80f));

        GUILayout.Label("SUN rotation:");
        erot.x = GUILayout.HorizontalSlider(erot.x, -90f, 90f, GUILayout.MinWidth(Screen.width));
        transform.rotation = Quaternion.Euler(erot);
        if(GUILayout.Button("Exit", GUILayout.MaxWidth(200f)))
        {
            Application.Quit();
        }
        GUILayout.EndArea();
    }
}
