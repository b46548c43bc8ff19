// Static debug drawing (marker cubes, line bars), warnings and a stopwatch bench.
using System.Collections.Generic;
using UnityEngine;

public static class db {
	static readonly Color[] colors = { Color.white, Color.red, Color.green, Color.blue, Color.yellow, new Color(0, 1, 1), new Color(1, 0, 1), Color.black, Color.grey };
	static readonly Dictionary<int, GameObject> followCubes = new Dictionary<int, GameObject>();
	static readonly Dictionary<int, GameObject> followLines = new Dictionary<int, GameObject>();
	static System.Diagnostics.Stopwatch bench;
	const float life = 5f;	//seconds a one-off marker stays

	static Color color(int i) {
		// Abs folds negative numbers into the nine colours too: 10 gives red and -3 gives blue.
		return colors[Mathf.Abs(i) % colors.Length];
	}

	static GameObject marker(string name, Color clr) {
		GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
		go.name = name;
		// The collider is removed so markers don't block physics, raycasts or triggers.
		Object.Destroy(go.GetComponent<Collider>());
		// Reading .material gives the renderer its own material instance, so colouring one marker
		// leaves the others unchanged.
		go.GetComponent<Renderer>().material.color = clr;
		return go;
	}

	static void placeCube(Transform tf, Vector3 pos, float size) {
		tf.position = pos;
		tf.localScale = Vector3.one * size;
	}

	static void placeLine(Transform tf, Vector3 from, Vector3 to, float width) {
		// The unit cube is centred between the ends, with its z axis turned toward to and
		// stretched to the distance, so it spans from one end to the other; equal ends skip LookAt
		// and give zero length.
		tf.position = (from + to) * 0.5f;
		if (to != from) tf.LookAt(to);
		tf.localScale = new Vector3(width, width, Vector3.Distance(from, to));
	}

	static GameObject follower(Dictionary<int, GameObject> map, int id, string name, Color clr) {
		GameObject go;
		// The !go test also catches markers destroyed elsewhere, since a destroyed Unity object
		// compares as false, so they are rebuilt; follow markers have no lifetime and stay until
		// then.
		if (!map.TryGetValue(id, out go) || !go) {
			go = marker(name, clr);
			map[id] = go;
		}
		return go;
	}

	public static void cube(Vector3 pos, int colorNum) {
		GameObject go = marker("db-cube", color(colorNum));
		placeCube(go.transform, pos, 1);
		Object.Destroy(go, life);
	}

	public static void cube(Vector3 pos, float size, string name) {
		GameObject go = marker("db-cube " + name, Color.white);
		placeCube(go.transform, pos, size);
		Object.Destroy(go, life);
	}

	public static void cube(Vector3 pos, Color clr, float size) {
		GameObject go = marker("db-cube", clr);
		placeCube(go.transform, pos, size);
		Object.Destroy(go, life);
	}

	// one cube per id, moved to pos on each call
	public static void cubeFollow(Vector3 pos, int id, float size) {
		placeCube(follower(followCubes, id, "db-cubeFollow " + id, color(id)).transform, pos, size);
	}

	public static void line(Vector3 from, Vector3 to, float width) {
		GameObject go = marker("db-line", Color.white);
		placeLine(go.transform, from, to, width);
		Object.Destroy(go, life);
	}

	public static void line(Vector3 from, Vector3 to, int colorNum, string name) {
		GameObject go = marker("db-line " + name, color(colorNum));
		placeLine(go.transform, from, to, 0.1f);
		Object.Destroy(go, life);
	}

	// one line per id, moved on each call
	public static void lineFollow(int id, Vector3 from, Vector3 to, float width, string name) {
		// The name is only used when the marker is made; later calls with another name keep the
		// first one.
		placeLine(follower(followLines, id, "db-lineFollow " + id + " " + name, color(id)).transform, from, to, width);
	}

	public static void warn(string msg) {
		Debug.Log("WARNING: " + msg);
	}

	public static void benchStart() {
		bench = System.Diagnostics.Stopwatch.StartNew();
	}

	public static void benchStop(string label) {
		// Without a prior benchStart nothing is logged; one stopwatch is shared, so a nested
		// benchStart restarts the outer measurement.
		if (bench == null) return;
		bench.Stop();
		Debug.Log("bench " + label + ": " + bench.Elapsed.TotalMilliseconds.ToString("0.0") + " ms");
	}
}
