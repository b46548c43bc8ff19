// A chain of cubic Bezier segments (three control points per segment) in the object's local space, plus the turn (atan) along it.
using UnityEngine;

namespace Zalritor
{
	public class BezierSpline : MonoBehaviour
	{
		private Vector3[] points = new Vector3[0];
		private BezierControlPointMode[] modes = new BezierControlPointMode[0];
		private BezierControlPointMode defaultMode;
		private bool loop;
		private int steps = 16;
		private float[] atans;

		public void init (int pointCount, int _steps, BezierControlPointMode mode)
		{
			defaultMode = mode;
			steps = Mathf.Max(1, _steps);
			keyPoints = new Vector3[pointCount];
		}

		// the control points: every third one lies on the road, the two between are its handles
		public Vector3[] keyPoints {
			get { return points; }
			set {
				points = value;
				modes = new BezierControlPointMode[(points.Length + 2) / 3];
				for (int i = 0; i < modes.Length; i++) {
					modes[i] = defaultMode;
				}
				atans = null;
			}
		}

		// a closed loop: the last point is the first
		public bool Loop {
			get { return loop; }
			set {
				loop = value;
				if (loop && points.Length >= 4) {
					modes[modes.Length - 1] = modes[0];
					SetControlPoint(0, points[0]);
				}
			}
		}

		public int CurveCount {
			get { return (points.Length - 1) / 3; }
		}

		public void SetControlPoint (int index, Vector3 point)
		{
			int last = points.Length - 1;
			if (index % 3 == 0) { // a point on the curve drags its handles along
				Vector3 delta = point - points[index];
				if (loop && (index == 0 || index == last)) {
					points[1] += delta;
					points[last - 1] += delta;
					points[0] = point;
					points[last] = point;
				} else {
					if (index > 0) { points[index - 1] += delta; }
					if (index < last) { points[index + 1] += delta; }
				}
			}
			points[index] = point;
			enforceMode(index);
			atans = null;
		}

		void enforceMode (int index)
		{
			int modeIndex = (index + 1) / 3;
			if (modes[modeIndex] == BezierControlPointMode.Free || !loop && (modeIndex == 0 || modeIndex == modes.Length - 1)) {
				return;
			}
			int last = points.Length - 1;
			int middle = modeIndex * 3;
			int fixedIndex, enforcedIndex;
			if (index <= middle) {
				fixedIndex = middle - 1 < 0 ? last - 1 : middle - 1;
				enforcedIndex = middle + 1 > last ? 1 : middle + 1;
			} else {
				fixedIndex = middle + 1 > last ? 1 : middle + 1;
				enforcedIndex = middle - 1 < 0 ? last - 1 : middle - 1;
			}
			// Aligned: the enforced handle keeps its length and points straight away from the fixed one
			Vector3 m = points[middle];
			Vector3 tangent = (m - points[fixedIndex]).normalized * Vector3.Distance(m, points[enforcedIndex]);
			points[enforcedIndex] = m + tangent;
		}

		// first control point of the segment holding t (0..1 over the whole spline); t becomes the segment's own 0..1
		int segment (ref float t)
		{
			if (t >= 1f) {
				t = 1f;
				return points.Length - 4;
			}
			t = Mathf.Clamp01(t) * CurveCount;
			int i = (int)t;
			t -= i;
			return i * 3;
		}

		public Vector3 GetPoint (float t)
		{
			if (points.Length < 4) {
				return points.Length > 0 ? transform.TransformPoint(points[0]) : transform.position;
			}
			int i = segment(ref t);
			return transform.TransformPoint(Bezier.GetPoint(points[i], points[i + 1], points[i + 2], points[i + 3], t));
		}

		public Vector3 GetVelocity (float t)
		{
			if (points.Length < 4) {
				return Vector3.zero;
			}
			int i = segment(ref t);
			return transform.TransformPoint(Bezier.GetFirstDerivative(points[i], points[i + 1], points[i + 2], points[i + 3], t)) - transform.position;
		}

		public Vector3 GetDirection (float t)
		{
			return GetVelocity(t).normalized;
		}

		// the turn from each of the spline's steps to the next: angle/PI, positive to the right
		public float[] atanPoints {
			get {
				if (atans == null) {
					atans = new float[steps + 1];
					for (int i = 0; i <= steps; i++) {
						atans[i] = turn(i / (float)steps, 1f / steps);
					}
				}
				return atans;
			}
		}

		// the turn at t, between the neighbouring steps
		public float GetAtan (float t)
		{
			float[] a = atanPoints;
			float f = Mathf.Clamp01(t) * steps;
			int i = Mathf.Min((int)f, steps - 1);
			return Mathf.Lerp(a[i], a[i + 1], f - i);
		}

		float turn (float t, float dt)
		{
			Vector3 d0 = GetDirection(t);
			Vector3 d1 = GetDirection(loop && t + dt > 1f ? t + dt - 1f : t + dt);
			d0.y = 0;
			d1.y = 0;
			if (t + dt > 1f && !loop) { // past the end: the turn into the last step
				d1 = d0;
				d0 = GetDirection(t - dt);
				d0.y = 0;
			}
			return Mathf.Atan2(Vector3.Cross(d0, d1).y, Vector3.Dot(d0, d1)) / Mathf.PI;
		}
	}
}
