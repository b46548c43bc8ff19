// The host's typed commands (design.md, "The host"): frames, show, click, type, key, axis, mouse, load, room, find, add, set, quit.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Zalritor.Host {
	/// <summary>
	/// Each typed line is echoed, split into a command word and the rest, and run against the live
	/// scene through EngineHost, GUI and Scenes, with replies written to output.
	/// </summary>
	public static class Commands {
		public static TextWriter output = Console.Out;
		/// <summary>
		/// Counts how many entries of EngineHost.log show has printed so far, so each show prints
		/// only the log lines added since the previous one.
		/// </summary>
		static int logShown;

		// Runs one command line; false once the host should stop.
		public static bool run(string line) {
			line = line.Trim();
			// Blank lines and lines starting with '#' are skipped without echo, and they do not
			// activate objects that add left inactive.
			if (line.Length == 0 || line[0] == '#') return true;
			output.WriteLine("> " + line);
			// Any command other than add or set first activates the objects add left inactive. A
			// run of add and set lines therefore configures them before Awake and OnEnable; for
			// example "add Box Foo", "set Box Foo speed 3", "frames 1" activates Box just before
			// the frames step.
			if (!line.StartsWith("add ") && !line.StartsWith("set ")) play();
			int sp = line.IndexOf(' ');
			// The command word is everything before the first space, and rest is the trimmed
			// remainder, or empty. For example, "key Space down" gives cmd "key" and rest "Space
			// down".
			string cmd = sp < 0 ? line : line.Substring(0, sp), rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
			try {
				switch (cmd) {
					case "quit": return false;
					case "frames": frames(int.Parse(rest)); break;
					case "show": show(); break;
					case "click": click(rest); break;
					case "type": type(first(rest), after(rest)); break;
					// The key name is everything before the last word and the state is the last
					// word; any word other than "down" means up.
					case "key": EngineHost.setKey(parseKey(beforeLast(rest)), last(rest) == "down"); break;
					case "axis": EngineHost.setAxis(beforeLast(rest), num(last(rest))); break;
					// Needs at least X and Y; fewer words throw an index error, which the catch
					// below reports.
					case "mouse": mouse(rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)); break;
					// Only scene names registered with EngineHost load; any other name prints a
					// message instead of throwing.
					case "load": if (EngineHost.sceneNames.Contains(rest)) EngineHost.loadSceneNow(rest); else output.WriteLine("no scene " + rest); break;
					case "room": room(beforeLast(rest), last(rest)); break;
					case "find": find(rest); break;
					case "add": add(first(rest), after(rest)); break;
					case "set": set(rest); break;
					case "remote": Scenes.remotePlayer(first(rest), after(rest)); break; // remote NICK TEAM: another player joins the room
					default: output.WriteLine("unknown command: " + cmd); break;
				}
			} catch (Exception e) {
				// Every failure, such as a bad number, a missing object or an unknown key, is
				// printed, and the host keeps reading commands.
				output.WriteLine("error: " + e.Message);
			}
			// Only quit returns false.
			return true;
		}

		// Frames run at least 2 ms apart, so that replies of the local web server arrive in frames as they would in play.
		public static void frames(int n) {
			// Stops early once the game asks to quit; an n of zero or less steps nothing.
			for (int i = 0; i < n && !EngineHost.quitRequested; i++) {
				EngineHost.step();
				Thread.Sleep(2);
			}
		}

		/// <summary>
		/// Prints the active scene and frame, then the active texts, 3D texts, inputs, buttons,
		/// recorded IMGUI output and new log lines, with newlines escaped so each item stays on one
		/// line.
		/// </summary>
		public static void show() {
			output.WriteLine("scene " + SceneManager.GetActiveScene().name + ", frame " + Time.frameCount);
			// A Text whose parent holds a Button is skipped here, because the button's line below
			// shows it as the label.
			foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>())
				if (t.isActiveAndEnabled && t.text.Length > 0 && (t.transform.parent == null || t.transform.parent.GetComponent<Button>() == null))
					output.WriteLine("  text " + t.name + ": " + t.text.Replace("\n", "\\n"));
			foreach (TextMesh t in UnityEngine.Object.FindObjectsOfType<TextMesh>())
				if (t.gameObject.activeInHierarchy && t.text.Length > 0) output.WriteLine("  text3d " + t.name + ": " + t.text.Replace("\n", "\\n"));
			foreach (InputField f in UnityEngine.Object.FindObjectsOfType<InputField>())
				if (f.isActiveAndEnabled) output.WriteLine("  input " + f.name + ": " + f.text);
			foreach (Button b in UnityEngine.Object.FindObjectsOfType<Button>())
				if (b.isActiveAndEnabled) output.WriteLine("  button " + b.name + ": " + label(b) + (b.IsInteractable() ? "" : " (disabled)"));
			foreach (string r in GUI.recorded) output.WriteLine("  gui " + r.Replace("\n", "\\n"));
			for (; logShown < EngineHost.log.Count; logShown++) output.WriteLine("  log " + EngineHost.log[logShown]);
		}

		// a button's label: the texts it holds
		static string label(Button b) {
			// Empty child texts are dropped: texts "A" and "B" give "A | B", while "Play" and ""
			// give "Play".
			return string.Join(" | ", b.GetComponentsInChildren<Text>().Select(t => t.text).Where(t => t.Length > 0));
		}

		// a uGUI button by object name or label, else OnMouseUp to a named object, else an IMGUI button by its text
		static void click(string what) {
			// GameObject.Find sees only active objects.
			GameObject g = GameObject.Find(what);
			Button b = g == null ? null : g.GetComponent<Button>();
			// Falls back to matching the whole label, so a button holding two texts must be named
			// as "A | B".
			if (b == null) b = UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(x => x.isActiveAndEnabled && label(x) == what);
			// The click goes straight to the button, with event data that has no EventSystem,
			// rather than through a pointer raycast.
			if (b != null) b.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
			else if (g != null) g.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
			else GUI.click(what);
		}

		static void type(string name, string text) {
			GameObject g = GameObject.Find(name);
			InputField f = g == null ? null : g.GetComponent<InputField>();
			// A name with no InputField goes to the IMGUI field of that name.
			if (f == null) { GUI.type(name, text); return; }
			f.ActivateInputField();
			f.text = text;
			f.DeactivateInputField();
		}

		static void mouse(string[] a) {
			// z is always 0, and numbers parse with the invariant culture, so "12.5" works in any
			// locale.
			EngineHost.setMouse(new Vector3(num(a[0]), num(a[1]), 0));
			// A button is pressed or released only when both the index and the state are given; a
			// third word alone is ignored.
			if (a.Length >= 4) EngineHost.setMouseButton(int.Parse(a[2]), a[3] == "down");
		}

		// a room another player hosts, with the lobby properties GameManager gives the rooms it creates, in its round
		// (a race map's: those GameManagerRace gives them, in its countdown)
		static void room(string name, string map) {
			// The room is advertised with one player out of Game.maxPlayers. A race room starts
			// its countdown at the current PhotonNetwork time, so the full countdown remains.
			ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
			props.Add("levelName", map);
			if (map == Scenes.raceMap) {
				props.Add("netVersion", Game.netVersion);
				props.Add("startTimeRaceCountdown", PhotonNetwork.time);
				props.Add("curGameState", (int)GameState.Countdown);
				props.Add("countdownToRace", (int)Game.totalTimeRaceCountdown);
				props.Add("totalTimeRaceCountdown", Game.totalTimeRaceCountdown);
				PhotonNetwork.addLobbyRoom(name, props, 1, Game.maxPlayers);
				return;
			}
			props.Add("roomNicknames", name + " host  [1],"); // its one player, as the Find tab lists them
			props.Add("roomLogins", string.Empty);
			props.Add("levelReq", 0);
			props.Add("netVersion", Game.netVersion);
			// All team scores start at zero.
			foreach (string k in new[] { "blueKills", "redKills", "blueFlags", "redFlags" }) props.Add(k, 0);
			props.Add("flagOwner_red", string.Empty);
			props.Add("flagOwner_blue", string.Empty);
			props.Add("curTimeLeft", 0.0);
			props.Add("curGameState", (int)GameState.Battle);
			props.Add("createdByLevel", 0);
			props.Add("timeOfDay", 12f); // its master's sky time: noon
			PhotonNetwork.addLobbyRoom(name, props, 1, Game.maxPlayers);
		}

		static void find(string name) {
			// named also reaches inactive objects that add made.
			GameObject g = named(name);
			if (g == null) { output.WriteLine("not found: " + name); return; }
			Vector3 p = g.transform.position;
			output.WriteLine(g.name + " active=" + g.activeInHierarchy + " tag=" + g.tag + " position=" + vec(p) + " rotation=" + vec(g.transform.rotation.eulerAngles) + " scale=" + vec(g.transform.localScale));
			foreach (Component c in g.GetComponents<Component>()) {
				// Destroyed or missing-script components come back null and are skipped; the
				// Transform is already on the first line.
				if (c == null || c is Transform) continue;
				output.WriteLine("  " + c.GetType().Name + ": " + members(c, BindingFlags.Instance));
				string statics = members(c, BindingFlags.Static);
				if (statics.Length > 0) output.WriteLine("    static: " + statics);
			}
			if (g.GetComponent<NightTexture>() || g.GetComponent<Zone>()) // they set the fog
				output.WriteLine("  RenderSettings: fog=" + RenderSettings.fog + "  fogColor=" + col(RenderSettings.fogColor));
		}

		// public fields, and the public properties of the component's own classes (UI values are properties)
		static string members(Component c, BindingFlags kind) {
			// Skips consts, indexed and unreadable properties, and properties declared by the base
			// classes listed in isBase. A getter that throws is left out silently, so one failing
			// property does not lose the whole line.
			StringBuilder sb = new StringBuilder();
			foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | kind))
				if (!f.IsLiteral) sb.Append(f.Name).Append('=').Append(value(f.GetValue(f.IsStatic ? null : c))).Append("  ");
			foreach (PropertyInfo p in c.GetType().GetProperties(BindingFlags.Public | kind)) {
				if (p.GetIndexParameters().Length > 0 || !p.CanRead || p.DeclaringType.Assembly == typeof(Component).Assembly && isBase(p.DeclaringType)) continue;
				try { sb.Append(p.Name).Append('=').Append(value(p.GetValue(p.GetMethod.IsStatic ? null : c))).Append("  "); } catch { }
			}
			return sb.ToString().TrimEnd();
		}

		static bool isBase(Type t) {
			return t == typeof(UnityEngine.Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
				|| t == typeof(UnityEngine.EventSystems.UIBehaviour);
		}

		/// <summary>
		/// Order matters: Material and Mesh are UnityEngine.Objects and a string is IEnumerable, so
		/// the specific cases must come before the general ones.
		/// </summary>
		static string value(object v) {
			if (v == null) return "null";
			Material m = v as Material;
			// A tint is shown only when _TintColor has an alpha above 0, and a texture only when
			// there is one.
			if (m) return m.name + "{color=" + col(m.color) + (m.GetColor("_TintColor").a > 0 ? " tint=" + col(m.GetColor("_TintColor")) : "") + (m.mainTexture ? " texture=" + m.mainTexture.name : "") + "}";
			Mesh mesh = v as Mesh;
			if (mesh) return mesh.name + "{vertices=" + mesh.vertexCount + "}";
			UnityEngine.Object o = v as UnityEngine.Object;
			if (o != null) return o ? o.name : "null";
			if (v is string) return "\"" + ((string)v).Replace("\n", "\\n") + "\"";
			if (v is Vector3) return vec((Vector3)v);
			if (v is float) return ((float)v).ToString(CultureInfo.InvariantCulture);
			IEnumerable e = v as IEnumerable;
			// Shows at most 10 items, each formatted recursively, plus ", ..." when there are
			// more; 12 items print the first 10, then ", ...".
			if (e != null) return "[" + string.Join(", ", e.Cast<object>().Take(10).Select(value)) + (e.Cast<object>().Count() > 10 ? ", ..." : "") + "]";
			return Convert.ToString(v, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Reuses vec for r, g and b and swaps the closing parenthesis for alpha, so
		/// Color(1,0.5,0,1) gives "(1,0.5,0,1)".
		/// </summary>
		static string col(Color c) { return vec(new Vector3(c.r, c.g, c.b)).TrimEnd(')') + "," + c.a.ToString("0.###", CultureInfo.InvariantCulture) + ")"; }

		static string vec(Vector3 v) {
			// Uses at most three decimals with trailing zeros dropped, in the invariant culture:
			// (1, 2.5, 0.12345) gives "(1,2.5,0.123)".
			return "(" + string.Join(",", new[] { v.x, v.y, v.z }.Select(f => f.ToString("0.###", CultureInfo.InvariantCulture))) + ")";
		}

		// Objects `add` makes wait inactive until the next command other than add/set, so that `set` fills
		// their fields before Awake/OnEnable, as a scene's serialized values are. They stay known by name
		// when inactive, so that `find` and `set` reach them.
		static readonly System.Collections.Generic.List<GameObject> placed = new System.Collections.Generic.List<GameObject>(), made = new System.Collections.Generic.List<GameObject>();

		public static GameObject named(string name) {
			// Active objects are found first, then the objects made by add; the g check skips
			// destroyed entries.
			return GameObject.Find(name) ?? made.Find(g => g && g.name == name);
		}

		static void play() {
			// placed is emptied before any Awake or OnEnable runs, and objects destroyed in the
			// meantime are skipped.
			GameObject[] now = placed.ToArray();
			placed.Clear();
			foreach (GameObject g in now) if (g) g.SetActive(true);
		}

		static void add(string name, string component) {
			// An existing object only gets another component; only a new object waits inactive.
			GameObject g = named(name);
			if (g == null) {
				g = new GameObject(name);
				g.SetActive(false);
				placed.Add(g);
				// Pruning destroyed entries keeps made from filling up with dead objects across
				// scene loads.
				made.RemoveAll(x => !x);
				made.Add(g);
			}
			Component c = Scenes.add(g, component);
			// as Unity's serializer leaves a placed component: arrays, lists, strings and events empty, not null
			foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
				Type t = f.FieldType;
				// Only fields Unity would serialize are touched: public or [SerializeField], and
				// not [NonSerialized]. Fields that already hold a value from the component's
				// initializers are kept.
				if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsDefined(typeof(NonSerializedAttribute), false) || f.GetValue(c) != null) continue;
				if (t.IsArray) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
				else if (t == typeof(string)) f.SetValue(c, "");
				else if (typeof(UnityEventBase).IsAssignableFrom(t) && !t.IsAbstract || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)) f.SetValue(c, Activator.CreateInstance(t));
			}
		}

		// set NAME COMPONENT FIELD VALUE
		static void set(string rest) {
			// Splitting into at most four parts lets VALUE contain spaces: "set Box Foo label
			// hello world" sets "hello world".
			string[] a = rest.Split(new[] { ' ' }, 4);
			GameObject g = named(a[0]);
			if (g == null) throw new ArgumentException("no object named " + a[0]);
			Type t = Scenes.findType(a[1]);
			Component c = t == null ? null : g.GetComponent(t);
			if (c == null) throw new ArgumentException(a[0] + " has no " + a[1]);
			string v = a.Length > 3 ? a[3] : "";
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			// A field wins over a property of the same name, and non-public members can be set
			// too.
			FieldInfo f = t.GetField(a[2], all);
			PropertyInfo p = f == null ? t.GetProperty(a[2], all) : null;
			// Only the argument-free UnityEvent takes this path; other members go to
			// Scenes.setField below.
			if (f != null && typeof(UnityEvent).IsAssignableFrom(f.FieldType) || p != null && typeof(UnityEvent).IsAssignableFrom(p.PropertyType)) {
				// an event: VALUE is "OBJECT METHOD [ARGUMENT]", a call the event makes, as the inspector wires it
				UnityEvent e = (UnityEvent)(f != null ? f.GetValue(c) : p.GetValue(c));
				// A null event field gets a new instance of its declared type before the listener
				// is added.
				if (e == null) f.SetValue(c, e = (UnityEvent)Activator.CreateInstance(f.FieldType));
				// VALUE is first read as "OBJECT METHOD": "Door Open" targets Door and calls Open.
				GameObject target = named(beforeLast(v));
				string method = last(v);
				object arg = null;
				// If no object has that name, VALUE is read as "OBJECT METHOD ARGUMENT": "Door
				// Open 2.5" passes the float 2.5, and a non-numeric argument is passed as a
				// string.
				if (target == null && beforeLast(v).Contains(" ")) {
					string call = beforeLast(v);
					float number;
					target = named(beforeLast(call));
					method = last(call);
					arg = float.TryParse(last(v), NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (object)number : last(v);
				}
				if (target == null) throw new ArgumentException("no object in " + v);
				// The target, method and argument are captured now. SendMessage requires a
				// receiver, so a wrong method name reports an error only when the event fires.
				e.AddListener(() => { if (arg == null) target.SendMessage(method); else target.SendMessage(method, arg); });
				return;
			}
			Scenes.setField(c, a[2], v);
		}

		/// <summary>
		/// Names match case-insensitively, so "space" gives KeyCode.Space; an unknown name throws.
		/// </summary>
		static KeyCode parseKey(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }
		static float num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
		/// <summary>
		/// For "Door Open 2.5", first gives "Door" and after gives "Open 2.5". With no space, first
		/// returns the whole string and after returns an empty string.
		/// </summary>
		static string first(string s) { int i = s.IndexOf(' '); return i < 0 ? s : s.Substring(0, i); }
		static string after(string s) { int i = s.IndexOf(' '); return i < 0 ? "" : s.Substring(i + 1); }
		/// <summary>
		/// For "Door Open 2.5", last gives "2.5" and beforeLast gives "Door Open". With no space,
		/// last returns the whole string and beforeLast returns an empty string.
		/// </summary>
		static string last(string s) { int i = s.LastIndexOf(' '); return i < 0 ? s : s.Substring(i + 1); }
		static string beforeLast(string s) { int i = s.LastIndexOf(' '); return i < 0 ? "" : s.Substring(0, i).Trim(); }
	}
}
