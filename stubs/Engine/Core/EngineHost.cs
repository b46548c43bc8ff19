// Stand-in for Unity's player loop (UnityEngine): the host API that builds scenes and prefabs and runs frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        // ---- public host API ----
        public static List<string> sceneNames = new List<string>();
        public static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        public static List<string> log = new List<string>();
        public static bool echo;
        public static List<string> openedUrls = new List<string>();
        public static bool quitRequested;
        public static string prefsFolder;

        // ---- world state ----
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static List<InvokeEntry> invokes = new List<InvokeEntry>();
        static List<DestroyEntry> destroys = new List<DestroyEntry>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static string sceneName = "";
        static string pendingScene;
        internal static int prefabDepth, deferDepth;
        static int phase;

        class InvokeEntry { public MonoBehaviour owner; public string name; public double due; public float rate; public bool cancelled; }
        class DestroyEntry { public Object obj; public double due; }

        internal const int WaitFrame = 0, WaitSeconds = 1, WaitFixed = 2, WaitEnd = 3, WaitChild = 4, WaitCustom = 5, WaitAsync = 6;

        public static void registerScene(string name, Action build)
        {
            scenes[name] = build;
            if (!sceneNames.Contains(name)) sceneNames.Add(name);
        }

        public static void loadSceneNow(string name) { doLoad(name); }

        public static GameObject prefab(string name, Action<GameObject> build)
        {
            GameObject g;
            prefabDepth++;
            try
            {
                g = new GameObject(name);
                if (build != null) build(g);
            }
            finally { prefabDepth--; }
            prefabs[name] = g;
            return g;
        }

        public static void setKey(KeyCode key, bool down) { Input.setKey(key, down); }
        public static void setAxis(string name, float value) { Input.setAxis(name, value); }
        public static void setMouse(Vector3 pos) { Input.setMouse(pos); }
        public static void setMouseButton(int button, bool down) { Input.setMouseButton(button, down); }

        public static void run(int frames) { for (int i = 0; i < frames; i++) step(); }

        static readonly System.Diagnostics.Stopwatch frameClock = System.Diagnostics.Stopwatch.StartNew();

        public static void step()
        {
            // while a web request is on its way a frame lasts its real 1/60 s, so the reply comes some frames later as in
            // Unity, not after however many frames the machine runs meanwhile
            if (HttpSender.inFlight > 0)
            {
                int wait = (int)(Time.frameDt * 1000f - frameClock.ElapsedMilliseconds);
                if (wait > 0) System.Threading.Thread.Sleep(wait);
            }
            frameClock.Restart();
            // Every frame lasts the fixed Time.frameDt scaled by timeScale, whereas Unity measures
            // the real elapsed time, so game time here does not depend on machine speed.
            float dt = Time.frameDt * Time.timeScale;
            Time.frameCount++;
            Time.delta = dt;
            Time.now += dt;
            Time.real += Time.frameDt;

            phase = 0;
            runStarts();
            if (dt > 0f)
            {
                // FixedUpdate and physics run exactly once per frame with the frame's delta,
                // whereas Unity runs them zero or more times per frame at Time.fixedDeltaTime.
                foreach (MonoBehaviour b in behaviours.ToArray()) if (ready(b)) call(b, "FixedUpdate");
                try { Physics.step(dt); } catch (Exception e) { logException(e, "Physics.step"); }
                phase = 1;
                runCoroutines(WaitFixed);
            }
            phase = 1;
            runStarts();
            foreach (MonoBehaviour b in behaviours.ToArray()) if (ready(b)) call(b, "Update");
            runCoroutines(WaitFrame);
            runInvokes();
            foreach (MonoBehaviour b in behaviours.ToArray()) if (ready(b)) call(b, "LateUpdate");

            try { GUI.beginFrame(); } catch (Exception e) { logException(e, "GUI.beginFrame"); }
            // OnGUI is called once per frame here; Unity calls it several times a frame, at least
            // for layout and repaint and once per input event.
            foreach (MonoBehaviour b in behaviours.ToArray()) if (ready(b)) call(b, "OnGUI");
            try { GUI.endFrame(); } catch (Exception e) { logException(e, "GUI.endFrame"); }

            phase = 2;
            runCoroutines(WaitEnd);
            runDestroys();
            if (pendingScene != null)
            {
                string s = pendingScene;
                pendingScene = null;
                doLoad(s);
            }
            purge();
        }

        public static void reset()
        {
            foreach (GameObject g in objects.ToArray())
                if (!g.destroyed && g.tf.parentTf == null) destroyNow(g);
            objects.Clear();
            behaviours.Clear();
            pendingStart.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            pendingScene = null;
            sceneName = "";
            prefabDepth = deferDepth = 0;
            quitRequested = false;
            Time.reset();
            Input.reset();
            PlayerPrefs.reload();
        }

        // ---- logging ----
        internal static void write(string line)
        {
            log.Add(line);
            if (echo) Console.WriteLine(line);
        }

        static string where(MethodBase m)
        {
            if (m == null) return "?";
            Type t = m.DeclaringType;
            if (t == null) return m.Name;
            string tn = t.Name, mn = m.Name;
            if (tn.StartsWith("<") && tn.IndexOf('>') > 0)
            {
                mn = tn.Substring(1, tn.IndexOf('>') - 1);
                tn = t.DeclaringType != null ? t.DeclaringType.Name : tn;
            }
            return tn + "." + mn;
        }

        internal static void logException(Exception e, string context)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            string at = e.TargetSite != null ? where(e.TargetSite) : context;
            // Each exception becomes one log line naming only the method that threw, where Unity
            // logs it with its full stack trace.
            write("Exception: " + e.GetType().Name + ": " + e.Message + " at " + at + (context != null && context != at ? " (in " + context + ")" : ""));
        }

        // ---- reflection dispatch ----
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> plainCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        static readonly Dictionary<Type, Dictionary<string, List<MethodInfo>>> namedCache = new Dictionary<Type, Dictionary<string, List<MethodInfo>>>();
        const BindingFlags declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // parameterless instance method by name, private or inherited (the most derived one)
        internal static MethodInfo findMethod(Type t, string name)
        {
            Dictionary<string, MethodInfo> d;
            if (!plainCache.TryGetValue(t, out d)) plainCache[t] = d = new Dictionary<string, MethodInfo>();
            MethodInfo m;
            if (d.TryGetValue(name, out m)) return m;
            foreach (MethodInfo x in methodsNamed(t, name))
                if (x.GetParameters().Length == 0) { m = x; break; }
            d[name] = m;
            return m;
        }

        static List<MethodInfo> methodsNamed(Type t, string name)
        {
            Dictionary<string, List<MethodInfo>> d;
            if (!namedCache.TryGetValue(t, out d)) namedCache[t] = d = new Dictionary<string, List<MethodInfo>>();
            List<MethodInfo> l;
            if (d.TryGetValue(name, out l)) return l;
            l = new List<MethodInfo>();
            for (Type x = t; x != null; x = x.BaseType)
                foreach (MethodInfo m in x.GetMethods(declared))
                    if (m.Name == name && !m.IsGenericMethodDefinition) l.Add(m);
            d[name] = l;
            return l;
        }

        internal static object invoke(object target, MethodInfo m, object[] args, string context)
        {
            try { return m.Invoke(target, args); }
            catch (Exception e) { logException(e, m.DeclaringType.Name + "." + m.Name); }
            return null;
        }

        static object call(MonoBehaviour b, string message)
        {
            MethodInfo m = findMethod(b.GetType(), message);
            return m == null ? null : invoke(b, m, null, message);
        }

        internal static void sendMessage(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
        {
            if ((object)go == null || go.destroyed || !go.activeInHierarchy) return;
            bool received = false;
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b == null) continue;
                MethodInfo pick = null;
                object[] args = null;
                List<MethodInfo> ms = methodsNamed(b.GetType(), name);
                if (hasValue)
                    foreach (MethodInfo m in ms)
                    {
                        ParameterInfo[] ps = m.GetParameters();
                        if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
                        { pick = m; args = new[] { value }; break; }
                    }
                if (pick == null)
                    foreach (MethodInfo m in ms)
                        if (m.GetParameters().Length == 0) { pick = m; args = null; break; }
                if (pick == null && !hasValue)
                    foreach (MethodInfo m in ms)
                    {
                        ParameterInfo[] ps = m.GetParameters();
                        if (ps.Length == 1)
                        {
                            pick = m;
                            args = new[] { ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null };
                            break;
                        }
                    }
                if (pick == null) continue;
                received = true;
                IEnumerator r = invoke(b, pick, args, name) as IEnumerator;
                if (r != null && !b.destroyed) startCoroutine(b, r, null);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                write("Error: SendMessage " + name + " has no receiver!");
        }

        // ---- lifecycle ----
        static bool ready(MonoBehaviour b)
        {
            return !b.destroyed && b.started && b.enabledFlag && b.go != null && b.go.activeInHierarchy;
        }

        internal static void awaken(MonoBehaviour b)
        {
            if (b.awoken || b.destroyed) return;
            b.awoken = true;
            call(b, "Awake");
            if (!b.destroyed && b.enabledFlag && !b.enableCalled && b.go.activeInHierarchy)
            {
                b.enableCalled = true;
                call(b, "OnEnable");
            }
            pendingStart.Add(b);
        }

        static void runStarts()
        {
            for (int pass = 0; pass < 8; pass++)
            {
                bool any = false;
                List<MonoBehaviour> snap = pendingStart, keep = new List<MonoBehaviour>();
                pendingStart = new List<MonoBehaviour>();
                foreach (MonoBehaviour b in snap)
                {
                    if (b.destroyed || b.started) continue;
                    if (!(b.awoken && b.enabledFlag && b.go.activeInHierarchy)) { keep.Add(b); continue; }
                    b.started = true;
                    any = true;
                    IEnumerator r = call(b, "Start") as IEnumerator;
                    if (r != null && !b.destroyed) startCoroutine(b, r, "Start");
                }
                keep.AddRange(pendingStart);
                pendingStart = keep;
                if (!any) break;
            }
        }

        internal static void componentAdded(Component c)
        {
            if (c.go.isAsset) return;
            try { c.onAdded(); } catch (Exception e) { logException(e, "onAdded"); }
            MonoBehaviour b = c as MonoBehaviour;
            if (b == null) return;
            behaviours.Add(b);
            if (deferDepth == 0 && b.go.activeInHierarchy) awaken(b);
        }

        internal static void registerClones(List<GameObject> gos, List<Component> comps)
        {
            if (gos[0].isAsset) return;
            objects.AddRange(gos);
            foreach (Component c in comps)
            {
                try { c.onAdded(); } catch (Exception e) { logException(e, "onAdded"); }
                MonoBehaviour b = c as MonoBehaviour;
                if (b != null) behaviours.Add(b);
            }
            if (deferDepth > 0) return;
            foreach (Component c in comps)
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b != null && !b.destroyed && b.go.activeInHierarchy) awaken(b);
            }
        }

        internal static void enabledChanged(Behaviour bh)
        {
            MonoBehaviour b = bh as MonoBehaviour;
            if (b == null || b.go == null || b.go.isAsset || b.destroyed || !b.awoken) return;
            if (b.enabledFlag)
            {
                if (!b.enableCalled && b.go.activeInHierarchy) { b.enableCalled = true; call(b, "OnEnable"); }
            }
            else if (b.enableCalled) { b.enableCalled = false; call(b, "OnDisable"); }
        }

        internal static List<KeyValuePair<GameObject, bool>> activeSnapshot(GameObject root)
        {
            var l = new List<KeyValuePair<GameObject, bool>>();
            if (!root.isAsset) subtree(root, l);
            return l;
        }

        static void subtree(GameObject g, List<KeyValuePair<GameObject, bool>> l)
        {
            l.Add(new KeyValuePair<GameObject, bool>(g, g.activeInHierarchy));
            foreach (Transform ch in g.tf.children) subtree(ch.go, l);
        }

        internal static void applyActivation(List<KeyValuePair<GameObject, bool>> before)
        {
            foreach (var kv in before)
            {
                GameObject g = kv.Key;
                if (g.destroyed || g.activeInHierarchy == kv.Value) continue;
                bool now = !kv.Value;
                foreach (Component c in g.components.ToArray())
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (b == null || b.destroyed) continue;
                    if (g.activeInHierarchy != now) break;
                    if (now)
                    {
                        if (!b.awoken) { if (deferDepth == 0) awaken(b); }
                        else if (b.enabledFlag && !b.enableCalled) { b.enableCalled = true; call(b, "OnEnable"); }
                    }
                    else
                    {
                        if (b.enableCalled) { b.enableCalled = false; call(b, "OnDisable"); }
                        stopCoroutines(b, null);
                    }
                }
            }
        }

        // ---- Object queries ----
        internal static IEnumerable<Object> liveOfType(Type t)
        {
            bool wantGo = t.IsAssignableFrom(typeof(GameObject));
            foreach (GameObject g in objects)
            {
                if (g.destroyed || !g.activeInHierarchy) continue;
                if (wantGo) yield return g;
                foreach (Component c in g.components)
                    if (!c.destroyed && t.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---- destroy ----
        internal static void scheduleDestroy(Object o, float t)
        {
            destroys.Add(new DestroyEntry { obj = o, due = Time.now + t });
        }

        static void runDestroys()
        {
            if (destroys.Count == 0) return;
            var due = new List<DestroyEntry>();
            var keep = new List<DestroyEntry>();
            foreach (DestroyEntry d in destroys) (d.due <= Time.now + 1e-9 ? due : keep).Add(d);
            destroys = keep;
            foreach (DestroyEntry d in due) destroyNow(d.obj);
        }

        internal static void destroyNow(Object o)
        {
            if ((object)o == null || o.destroyed) return;
            GameObject g = o as GameObject;
            if ((object)g != null) { destroyGameObject(g); return; }
            if (o is Transform) { write("Error: Can't destroy Transform component of '" + o.name + "'."); return; }
            Component c = o as Component;
            if (c != null) { destroyComponent(c); return; }
            o.destroyed = true;
        }

        static void destroyGameObject(GameObject g)
        {
            var tree = new List<KeyValuePair<GameObject, bool>>();
            subtree(g, tree);
            if (!g.isAsset)
            {
                foreach (var kv in tree)
                    foreach (Component c in kv.Key.components.ToArray())
                    {
                        MonoBehaviour b = c as MonoBehaviour;
                        if (b != null && b.enableCalled) { b.enableCalled = false; call(b, "OnDisable"); }
                    }
                foreach (var kv in tree)
                    foreach (Component c in kv.Key.components.ToArray())
                    {
                        MonoBehaviour b = c as MonoBehaviour;
                        if (b != null && b.awoken && !b.destroyed) call(b, "OnDestroy");
                    }
            }
            if (g.tf.parentTf != null) g.tf.parentTf.children.Remove(g.tf);
            g.tf.parentTf = null;
            foreach (var kv in tree)
            {
                foreach (Component c in kv.Key.components)
                {
                    if (!kv.Key.isAsset) { try { c.onRemoved(); } catch (Exception e) { logException(e, "onRemoved"); } }
                    c.destroyed = true;
                }
                kv.Key.destroyed = true;
            }
        }

        static void destroyComponent(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            bool live = c.go != null && !c.go.isAsset;
            if (b != null && live)
            {
                if (b.enableCalled) { b.enableCalled = false; call(b, "OnDisable"); }
                if (b.awoken) call(b, "OnDestroy");
            }
            if (live) { try { c.onRemoved(); } catch (Exception e) { logException(e, "onRemoved"); } }
            if (c.go != null) c.go.components.Remove(c);
            c.destroyed = true;
        }

        static void purge()
        {
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);
        }

        // ---- scenes ----
        internal static void requestLoad(string name) { pendingScene = name; }

        static void doLoad(string name)
        {
            Action build;
            if (name == null || !scenes.TryGetValue(name, out build))
            {
                write("Error: Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (GameObject g in objects.ToArray())
                if (!g.destroyed && g.tf.parentTf == null && !g.dontDestroy) destroyNow(g);
            // what their OnDisable/OnDestroy spawned goes too: Unity cleans it up after closing the scene, with an error
            bool spawned = false;
            foreach (GameObject g in objects.ToArray())
                if (!g.destroyed && g.tf.parentTf == null && !g.dontDestroy) { destroyNow(g); spawned = true; }
            if (spawned) write("Error: Some objects were not cleaned up when closing the scene. (Did you spawn new GameObjects from OnDestroy?)");
            purge();
            sceneName = name;
            Time.levelStart = Time.now;
            deferDepth++;
            try { if (build != null) build(); }
            catch (Exception e) { logException(e, "scene " + name); }
            finally { deferDepth--; }
            if (deferDepth > 0) return;
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (!b.destroyed && !b.awoken && !b.go.isAsset && b.go.activeInHierarchy) awaken(b);
        }

        // ---- coroutines ----
        internal static Coroutine startCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (routine == null) return null;
            if (owner.go == null || owner.destroyed || !owner.go.activeInHierarchy)
            {
                write("Error: Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = owner, routine = routine, method = method };
            coroutines.Add(c);
            advance(c);
            return c;
        }

        internal static void stopCoroutines(MonoBehaviour owner, string method)
        {
            foreach (Coroutine c in coroutines)
                if ((object)c.owner == owner && (method == null || c.method == method)) c.done = true;
        }

        static void advance(Coroutine c)
        {
            if (c.done) return;
            if (c.owner.destroyed) { c.done = true; return; }
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { logException(e, c.owner.GetType().Name + " coroutine"); more = false; }
            if (!more) { finish(c); return; }
            object y = c.routine.Current;
            c.frame = Time.frameCount;
            c.phase = phase;
            c.wait = y;
            c.kind = WaitFrame;
            if (y is WaitForSeconds) { c.kind = WaitSeconds; c.until = Time.now + ((WaitForSeconds)y).seconds; }
            else if (y is WaitForFixedUpdate) c.kind = WaitFixed;
            else if (y is WaitForEndOfFrame) c.kind = WaitEnd;
            else if (y is Coroutine) waitChild(c, (Coroutine)y);
            else if (y is AsyncOperation) c.kind = WaitAsync;
            else if (y is CustomYieldInstruction) c.kind = WaitCustom;
            else if (y is IEnumerator)
            {
                Coroutine child = new Coroutine { owner = c.owner, routine = (IEnumerator)y };
                coroutines.Add(child);
                advance(child);
                waitChild(c, child);
            }
        }

        static void waitChild(Coroutine c, Coroutine child)
        {
            c.wait = child;
            if (child.done) { c.kind = WaitFrame; return; }
            c.kind = WaitChild;
            if (child.waiters == null) child.waiters = new List<Coroutine>();
            child.waiters.Add(c);
        }

        static void finish(Coroutine c)
        {
            c.done = true;
            if (c.waiters == null) return;
            foreach (Coroutine w in c.waiters)
                if (!w.done && w.kind == WaitChild && ReferenceEquals(w.wait, c)) advance(w);
        }

        static void runCoroutines(int which)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || c.owner.go == null || c.owner.go.destroyed) { c.done = true; continue; }
                bool earlier = c.frame < Time.frameCount;
                switch (c.kind)
                {
                    case WaitFrame:
                        if (which == WaitFrame && earlier) advance(c);
                        break;
                    case WaitSeconds:
                        if (which == WaitFrame && earlier && Time.now + 1e-9 >= c.until) advance(c);
                        break;
                    case WaitFixed:
                        if (which == WaitFixed && (earlier || c.phase == 0)) advance(c);
                        break;
                    case WaitEnd:
                        if (which == WaitEnd) advance(c);
                        break;
                    case WaitAsync:
                        if (which == WaitFrame && earlier && ((AsyncOperation)c.wait).isDone) advance(c);
                        break;
                    case WaitCustom:
                        if (which != WaitFrame || !earlier) break;
                        bool wait;
                        try { wait = ((CustomYieldInstruction)c.wait).keepWaiting; }
                        catch (Exception e) { logException(e, "keepWaiting"); c.done = true; break; }
                        if (!wait) advance(c);
                        break;
                }
            }
        }

        // ---- Invoke ----
        internal static void addInvoke(MonoBehaviour owner, string name, float time, float rate)
        {
            invokes.Add(new InvokeEntry { owner = owner, name = name, due = Time.now + time, rate = rate });
        }

        internal static void cancelInvoke(MonoBehaviour owner, string name)
        {
            foreach (InvokeEntry e in invokes)
                if ((object)e.owner == owner && (name == null || e.name == name)) e.cancelled = true;
        }

        static void runInvokes()
        {
            foreach (InvokeEntry e in invokes.ToArray())
            {
                if (e.cancelled) continue;
                if (e.owner.destroyed) { e.cancelled = true; continue; }
                if (Time.now + 1e-9 < e.due) continue;
                if (e.rate >= 0f) e.due = Math.Max(e.due + e.rate, Time.now + (e.rate > 0f ? 0 : 1e-6));
                else e.cancelled = true;
                MethodInfo m = findMethod(e.owner.GetType(), e.name);
                if (m == null)
                {
                    write("Error: Trying to Invoke method: " + e.owner.GetType().Name + "." + e.name + " couldn't be called.");
                    e.cancelled = true;
                    continue;
                }
                invoke(e.owner, m, null, e.name);
            }
            invokes.RemoveAll(e => e.cancelled);
        }
    }
}
