/*
 * Draws an icon on screen at a marker 10 units along its own up axis from its parent's origin, but
 * only while the game is active, the main camera is at least 300 units away and the marker is in
 * front of the camera.
 */
using UnityEngine;

namespace Zalritor
{
  class Basetag : MonoBehaviour
  {
    private Game g;
    private Transform tf;
    private Vector2 screenPos;
    public Texture icon;

    void Awake()
    {
      g = Game.s;
      tf = transform;
      tf.localPosition = Vector3.zero;
      tf.Translate(0, 10f, 0);
    }

    void OnGUI()
    {
      if (g.gameActive == false)
        return;

      if (Vector3.Distance(tf.position, Camera.main.transform.position) < 300)
        return;

      if (Camera.main.transform.InverseTransformPoint(tf.position).z > 0)
      {
        screenPos = Camera.main.WorldToScreenPoint(tf.position);
        // Screen y is flipped because WorldToScreenPoint counts from the bottom and GUI from the
        // top; the 22-pixel icon's top-left corner sits on the point.
        GUI.DrawTexture(new Rect(screenPos.x, Screen.height - screenPos.y, 22f, 22f), icon);
      }
    }
  }
}
