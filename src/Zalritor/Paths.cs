/*
 * Keeps the ordered list of track points in a scene singleton that is also registered as
 * Game.s.paths; GameManagerRace uses the first point as the start line.
 */
using UnityEngine;
using System.Collections.Generic;

#pragma warning disable 618
namespace Zalritor {
  public class Paths : MonoBehaviour {
    public static Paths s;

    public List<Point> points; //array of Vector3 positions that points the road

    void Awake() {
      s = this;// Get the Singleton instance
      Game.s.paths = this;
      // Each Awake starts an empty list, so points only come from addPoint calls made after it.
      points = new List<Point>();
    }

    public void showPaths() {
      foreach (Point curPoint in points) {
        GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere.transform.position = curPoint.position;
      }
    }

    public void addPoint(Vector3 pos, Quaternion rot) {
      points.Add(new Point(pos, rot));
    }
  }
}
#pragma warning restore 618
