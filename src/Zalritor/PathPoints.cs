/*
 * Declares an empty ScriptableObject type and a Point struct pairing a position with a rotation.
 */
using UnityEngine;

namespace Zalritor {
	public class PathPoints : ScriptableObject {
    
	}

	public struct Point {
		public Vector3 position;
		public Quaternion rotation;
		
		//Constructor
		public Point(Vector3 pos, Quaternion rot) {
			position = pos;
			rotation =rot;
		}
   }
}
