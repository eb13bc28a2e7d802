// Stand-in for Unity (not Unity): the player loop (life cycle, coroutines, destruction, cloning), Time, scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly List<IEnumerator> stack = new List<IEnumerator>();
        internal bool done;
        internal int kind, frame;   // kind: 0 next frame, 1 scaled time, 2 end of frame, 3 waits for another coroutine
        internal double wake;
        internal List<Coroutine> waiters;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame { }

    public sealed class WaitForSecondsRealtime : IEnumerator
    {
        readonly float seconds;
        double until = -1;
        public WaitForSecondsRealtime(float time) { seconds = time; }
        bool IEnumerator.MoveNext()
        {
            if (until < 0) until = Time.ut + seconds;
            if (Time.ut + 1e-9 >= until) { until = -1; return false; }
            return true;
        }
        object IEnumerator.Current => null;
        void IEnumerator.Reset() { until = -1; }
    }

    public static class Time
    {
        internal static double t, ut;
        internal static int frame;
        static float scale = 1f;
        /// <summary>
        /// Every frame lasts exactly 1/60 s, or 1/captureFramerate s when that is set, whatever the
        /// wall clock does, while Unity measures real frame time; with captureFramerate 30,
        /// deltaTime is about 0.0333 at timeScale 1 and 0.0167 at timeScale 0.5.
        /// </summary>
        static float Step => captureFramerate > 0 ? 1f / captureFramerate : 1f / 60f;

        public static float deltaTime => Step * scale;
        public static float unscaledDeltaTime => Step;
        /// <summary>
        /// Always equal to deltaTime here; Unity smooths it over recent frames.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float time => (float)t;
        public static float unscaledTime => (float)ut;
        /// <summary>
        /// Counts frame steps, not wall-clock time as in Unity.
        /// </summary>
        public static float realtimeSinceStartup => (float)ut;
        public static int frameCount => frame;
        public static float timeScale { get => scale; set => scale = Math.Max(0f, value); }
        public static int captureFramerate { get; set; }

        internal static void Advance() { t += deltaTime; ut += Step; frame++; }
        internal static void Reset() { t = ut = 0; frame = 0; scale = 1f; captureFramerate = 0; }
    }

    internal static class World
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static List<GameObject> Roots() => new List<GameObject>(roots);
        internal static IEnumerable<GameObject> All() => All(true);
        internal static List<GameObject> All(bool inactive)
        {
            var l = new List<GameObject>();
            foreach (var r in roots) Collect(r, l, inactive);
            return l;
        }
        internal static void Collect(GameObject g, List<GameObject> l, bool inactive)
        {
            if (!inactive && !g.self) return;
            l.Add(g);
            foreach (var k in g.tr.kids) Collect(k.go, l, inactive);
        }
    }

    internal static class Loop
    {
        /// <summary>
        /// FixedUpdate has no entry here, so this loop runs no fixed-step pass, unlike Unity's
        /// player loop.
        /// </summary>
        internal sealed class Info { internal MethodInfo awake, onEnable, start, update, late, onDisable, onDestroy, onGui; internal int order; }
        static readonly Dictionary<Type, Info> infos = new Dictionary<Type, Info>();
        internal static readonly List<MonoBehaviour> mbs = new List<MonoBehaviour>();   // by execution order, then creation
        internal static readonly List<Coroutine> cos = new List<Coroutine>();
        static readonly List<MonoBehaviour> pending = new List<MonoBehaviour>();
        static readonly List<(Object o, double t)> doomed = new List<(Object, double)>();
        static long seqN;
        static bool inEof;
        internal static bool deferring, sceneRequested;
        internal static Action builder;

        static Info InfoOf(Type t)
        {
            if (infos.TryGetValue(t, out var i)) return i;
            MethodInfo F(string n)
            {
                for (var k = t; k != null && k != typeof(MonoBehaviour); k = k.BaseType)
                {
                    var m = k.GetMethod(n, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (m != null) return m;
                }
                return null;
            }
            i = new Info
            {
                awake = F("Awake"), onEnable = F("OnEnable"), start = F("Start"), update = F("Update"), late = F("LateUpdate"),
                onDisable = F("OnDisable"), onDestroy = F("OnDestroy"), onGui = F("OnGUI"),
                order = t.GetCustomAttribute<DefaultExecutionOrder>(false)?.order ?? 0,
            };
            return infos[t] = i;
        }

        internal static object Call(MonoBehaviour m, MethodInfo mi)
        {
            if (mi == null) return null;
            try { return mi.Invoke(m, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, m); }
            return null;
        }

        internal static void Register(MonoBehaviour m)
        {
            m.inf = InfoOf(m.GetType());
            m.seq = ++seqN;
            int i = mbs.Count;
            while (i > 0 && mbs[i - 1].inf.order > m.inf.order) i--;
            mbs.Insert(i, m);
        }

        // Brings a script's Awake/OnEnable/OnDisable in line with its object's state.
        internal static void Refresh(MonoBehaviour m)
        {
            if (m.destroyed || m.dying || m.go == null || m.go.dying) return;
            var g = m.go;
            if (!g.activeInHierarchy)
            {
                if (m.onEn) { m.onEn = false; Call(m, m.inf.onDisable); }
                StopAll(m);
                return;
            }
            if (!m.awoken)
            {
                if (deferring) { if (!m.queued) { m.queued = true; pending.Add(m); } return; }
                m.awoken = true;
                Call(m, m.inf.awake);
                if (m.destroyed || m.dying || !g.activeInHierarchy) return;
            }
            if (m.en && !m.onEn) { m.onEn = true; Call(m, m.inf.onEnable); }
            else if (!m.en && m.onEn) { m.onEn = false; Call(m, m.inf.onDisable); }
        }

        internal static void RefreshTree(GameObject root)
        {
            var l = new List<GameObject>();
            World.Collect(root, l, true);
            foreach (var m in l.SelectMany(g => g.comps.OfType<MonoBehaviour>()).ToList()) Refresh(m);
        }

        // Scene building: Awake/OnEnable wait until the builder has set every field, as a scene load does.
        static void BuildScene()
        {
            deferring = true;
            try { builder?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            deferring = false;
            var l = pending.OrderBy(m => m.seq).ToList();
            pending.Clear();
            foreach (var m in l) { m.queued = false; Refresh(m); }
        }

        internal static void LoadScene()
        {
            sceneRequested = false;
            foreach (var g in World.Roots()) if (!g.keep) DestroyNow(g);
            BuildScene();
            SceneManagement.SceneManager.Raise();
        }

        // ---------- coroutines ----------
        internal static Coroutine StartCo(MonoBehaviour m, IEnumerator e)
        {
            if (e == null || !m) return null;
            if (!m.go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{m.name}' is inactive!", m);
                return null;
            }
            var c = new Coroutine { owner = m };
            m.hasCo = true;
            c.stack.Add(e);
            cos.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack[^1];
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex, c.owner); Finish(c); return; }
                if (c.done) return;
                if (!more)
                {
                    c.stack.RemoveAt(c.stack.Count - 1);
                    if (c.stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator e: c.stack.Add(e); continue;
                    case WaitForSeconds w: c.kind = 1; c.wake = Time.t + w.seconds; break;
                    case WaitForEndOfFrame: c.kind = 2; c.frame = inEof ? Time.frame + 1 : Time.frame; return;
                    case Coroutine o when !o.done: c.kind = 3; (o.waiters ??= new List<Coroutine>()).Add(c); return;
                    default: c.kind = 0; break;
                }
                c.frame = Time.frame + 1;
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            if (c.waiters == null) return;
            foreach (var w in c.waiters) if (!w.done && w.kind == 3) Step(w);
        }

        internal static void StopCo(MonoBehaviour m, Coroutine c) { if (c != null && c.owner == m) c.done = true; }
        internal static void StopAll(MonoBehaviour m)
        {
            if (!m.hasCo) return;
            m.hasCo = false;
            foreach (var c in cos) if (c.owner == m) c.done = true;
        }

        static void CoPass(bool eof)
        {
            inEof = eof;
            foreach (var c in cos.ToArray())
            {
                if (c.done || Time.frame < c.frame) continue;
                if (eof ? c.kind == 2 : c.kind == 0 || (c.kind == 1 && Time.t + 1e-9 >= c.wake)) Step(c);
            }
            inEof = false;
        }

        // ---------- destruction ----------
        internal static void QueueDestroy(Object o, float t) => doomed.Add((o, Time.t + t));

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.destroyed || o.dying) return;
            switch (o)
            {
                case GameObject g:
                    var all = new List<GameObject>();
                    World.Collect(g, all, true);
                    foreach (var x in all) x.dying = true;
                    var scripts = all.SelectMany(x => x.comps.OfType<MonoBehaviour>()).ToList();
                    foreach (var m in scripts) if (m.onEn && !m.destroyed) { m.onEn = false; Call(m, m.inf.onDisable); }
                    foreach (var x in all) foreach (var c in x.comps.ToList()) Kill(c);
                    if (g.tr.parentT != null) g.tr.parentT.kids.Remove(g.tr); else World.roots.Remove(g);
                    foreach (var x in all) x.destroyed = true;
                    break;
                case Transform:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component c:
                    Kill(c);
                    c.go.comps.Remove(c);
                    break;
                default:
                    o.destroyed = true;
                    Object.assets.Remove(o);
                    break;
            }
        }

        static void Kill(Component c)
        {
            if (c.destroyed || c.dying) return;
            c.dying = true;
            if (c is MonoBehaviour m)
            {
                if (m.onEn) { m.onEn = false; Call(m, m.inf.onDisable); }
                StopAll(m);
                if (m.awoken) Call(m, m.inf.onDestroy);
            }
            c.destroyed = true;
        }

        static void DestroyPass()
        {
            while (true)
            {
                var due = doomed.Where(d => d.t <= Time.t + 1e-9).ToList();
                if (due.Count == 0) return;
                doomed.RemoveAll(d => d.t <= Time.t + 1e-9);
                foreach (var d in due) DestroyNow(d.o);
            }
        }

        // ---------- frame ----------
        internal static void Frame()
        {
            if (sceneRequested) LoadScene();
            foreach (var m in mbs.ToArray())
                if (!m.destroyed && m.onEn && !m.started)
                {
                    m.started = true;
                    if (Call(m, m.inf.start) is IEnumerator e) StartCo(m, e);
                }
            Pass(i => i.update);
            CoPass(false);
            Pass(i => i.late);
            UnityEngine.Rendering.RenderPipelineManager.RenderCameras();
            GUI.BeginFrame();
            // OnGUI runs once a frame here; Unity calls it several times a frame, once per GUI
            // event such as Layout and Repaint.
            Pass(i => i.onGui);
            CoPass(true);
            // Due destroys happen only after rendering, OnGUI and end-of-frame coroutines; Unity
            // carries them out after the Update loop and before rendering.
            DestroyPass();
            mbs.RemoveAll(m => m.destroyed);
            cos.RemoveAll(c => c.done || !c.owner);
            Time.Advance();
        }

        static void Pass(Func<Info, MethodInfo> which)
        {
            foreach (var m in mbs.ToArray())
                if (which(m.inf) is MethodInfo mi && !m.destroyed && m.onEn && m.started) Call(m, mi);
        }

        internal static void Reset()
        {
            foreach (var g in World.All()) { foreach (var c in g.comps) c.destroyed = true; g.destroyed = true; }
            foreach (var kv in (IEnumerable<KeyValuePair<Object, object>>)Object.assets) kv.Key.destroyed = true;
            Object.assets.Clear();
            World.roots.Clear();
            mbs.Clear(); cos.Clear(); pending.Clear(); doomed.Clear();
            deferring = sceneRequested = false;
            builder = null;
        }

        // ---------- Instantiate ----------
        internal static Object Clone(Object o, Transform parent, bool hasParent, bool stays)
        {
            if (o is null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = o as GameObject ?? (o as Component)?.go;
            if (src == null)
            {
                var a = o.CloneRaw();
                a.id = ++Object.nextId; a.destroyed = a.dying = false; a.nm = o.nm + "(Clone)";
                Object.assets.AddOrUpdate(a, Object.mark);
                CopyFields(a, null);
                a.AfterClone();
                return a;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var made = new List<Component>();
            var root = CloneGO(src, map, made);
            root.nm = src.nm + "(Clone)";
            foreach (var c in made) CopyFields(c, map);
            foreach (var c in made) c.AfterClone();
            Transform rt = root.tr, st = src.tr;
            if (hasParent && !stays)
            {
                rt.parentT = parent;
                if (parent != null) parent.kids.Add(rt); else World.roots.Add(root);
            }
            else
            {
                World.roots.Add(root);
                rt.position = st.position; rt.rotation = st.rotation;
                if (hasParent) { rt.localScale = st.lossyScale; rt.SetParent(parent, true); }
            }
            foreach (var c in made) if (c is MonoBehaviour m) Register(m);
            if (root.activeInHierarchy) RefreshTree(root);
            return o is GameObject ? root : map[o];
        }

        static GameObject CloneGO(GameObject s, Dictionary<Object, Object> map, List<Component> made)
        {
            var g = new GameObject { nm = s.nm, self = s.self, layer = s.layer, tag = s.tag };
            map[s] = g;
            foreach (var c in s.comps)
            {
                if (c.destroyed) continue;
                var k = (Component)c.CloneRaw();
                k.id = ++Object.nextId; k.destroyed = k.dying = false; k.go = g;
                if (k is MonoBehaviour m) m.awoken = m.onEn = m.started = m.queued = m.hasCo = false;
                if (k is Transform t) { t.kids = new List<Transform>(); t.parentT = null; g.tr = t; }
                g.comps.Add(k);
                map[c] = k;
                made.Add(k);
            }
            foreach (var kid in s.tr.kids)
            {
                var kg = CloneGO(kid.go, map, made);
                kg.tr.parentT = g.tr;
                g.tr.kids.Add(kg.tr);
            }
            return g;
        }

        static readonly HashSet<Type> coreTypes = new HashSet<Type>
            { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform) };

        /// <summary>
        /// Lists, arrays and Dictionary fields are rebuilt for the clone whatever their access or
        /// attributes; Unity's Instantiate copies only serialized fields and does not serialize
        /// dictionaries.
        /// </summary>
        static void CopyFields(Object c, Dictionary<Object, Object> map)
        {
            for (var t = c.GetType(); t != null && !coreTypes.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(c);
                    var n = Remap(v, map);
                    if (!ReferenceEquals(v, n)) f.SetValue(c, n);
                }
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map != null && map.TryGetValue(o, out var n) ? n : o;
                case Array a:
                    var b = (Array)a.Clone();
                    if (a.Rank == 1 && !a.GetType().GetElementType().IsValueType)
                        for (int i = 0; i < b.Length; i++) b.SetValue(Remap(b.GetValue(i), map), i);
                    return b;
            }
            var t = v.GetType();
            if (!t.IsGenericType) return v;
            var def = t.GetGenericTypeDefinition();
            if (def == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) l.Add(Remap(x, map));
                return l;
            }
            if (def == typeof(Dictionary<,>))
            {
                var d = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in (IDictionary)v) d[Remap(e.Key, map)] = Remap(e.Value, map);
                return d;
            }
            return v;
        }

        // AddComponent<RectTransform> on a plain object: the Transform becomes a RectTransform.
        internal static RectTransform ToRect(GameObject g)
        {
            var old = g.tr;
            var r = new RectTransform { go = g, parentT = old.parentT, kids = old.kids, lr = old.lr, ls = old.ls };
            foreach (var k in r.kids) k.parentT = r;
            if (old.parentT != null) old.parentT.kids[old.parentT.kids.IndexOf(old)] = r;
            g.comps[g.comps.IndexOf(old)] = r;
            g.tr = r;
            r.localPosition = old.lp;
            old.destroyed = true;
            return r;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    // The build holds one scene, index 0.
    public struct Scene
    {
        public int buildIndex => 0;
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => new Scene();
        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex != 0) Debug.LogError($"Scene with build index: {sceneBuildIndex} couldn't be loaded because it has not been added to the build settings.");
            else Loop.sceneRequested = true;
        }
        internal static void Raise()
        {
            foreach (Action<Scene, LoadSceneMode> h in sceneLoaded?.GetInvocationList() ?? Array.Empty<Delegate>())
                try { h(new Scene(), LoadSceneMode.Single); } catch (Exception e) { Debug.LogException(e); }
        }
        internal static void Reset() => sceneLoaded = null;
    }
}
