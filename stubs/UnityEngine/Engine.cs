// Stand-in for the engine player's host side (plain, no rendering): scenes, the frame loop, messages, coroutines, copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public static float FixedStep = 0.02f;
        public static bool QuitRequested;
        /// <summary>Exceptions thrown by game code during messages and coroutines (each is also logged as an error).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        internal static readonly List<GameObject> live = new List<GameObject>();
        /// <summary>Counts objects and components made, so a search can tell it is still current.</summary>
        internal static int changes;
        static readonly List<string> sceneNames = new List<string>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static List<Component> building;
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<ParticleAnimator> autodestructs = new List<ParticleAnimator>();
        internal static string pendingLevel;
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static List<MonoBehaviour> unstarted = new List<MonoBehaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static double time, realTime, fixedTime;

        // ---- host API ----

        public static void RegisterScene(string name, Action build)
        {
            if (!scenes.ContainsKey(name)) sceneNames.Add(name);
            scenes[name] = build;
        }
        internal static int SceneIndex(string name) { return sceneNames.IndexOf(name); }

        /// <summary>Loads now, like the player's first scene: destroys what is not kept, builds, Awake all, OnLevelWasLoaded.</summary>
        public static void LoadScene(string name)
        {
            if (!scenes.ContainsKey(name)) { Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings."); return; }
            foreach (GameObject g in live.ToArray())
                if (g.trans.par == null && !g.keep) DestroyNow(g);
            List<Component> made = building = new List<Component>();
            try { scenes[name](); }
            catch (Exception e) { Report(e); }
            finally { building = null; }
            Application.loadedLevelName = name;
            Wake(made);
            Broadcast("OnLevelWasLoaded", SceneIndex(name));
            DestroyDue(); // what the new scene destroyed in Awake (duplicate singletons) goes before Start
        }

        /// <summary>Sends a message to every enabled behaviour of the live, active objects.</summary>
        internal static void Broadcast(string message, object value)
        {
            foreach (MonoBehaviour b in Behaviours())
                if (!b.destroyed) Send(b, message, value);
        }

        /// <summary>One frame: clock, coroutines, FixedUpdate + physics, Update, LateUpdate, OnGUI, end of frame, input cleared.</summary>
        public static void Step()
        {
            Time.frameCount++;
            // Each frame advances real time by a fixed 0.02 s and game time by 0.02 s times
            // timeScale, so runs repeat exactly. Unity takes each frame's length from the wall
            // clock.
            realTime += 0.02;
            float dt = 0.02f * Time.timeScale;
            time += dt;
            Time.deltaTime = dt;
            Input.BeginFrame();
            RunStarts();
            // Coroutines that yielded null, WaitForSeconds, a Coroutine or a WWW resume here,
            // ahead of FixedUpdate and Update. Unity resumes them after Update and before
            // LateUpdate. A coroutine that yielded during this same frame (c.frame equal to
            // frameCount) waits for the next one.
            Resume(c => (c.wait == Coroutine.Wait.Frame && c.frame < Time.frameCount) || (c.wait == Coroutine.Wait.Seconds && time >= c.until - 1e-6)
                        || (c.wait == Coroutine.Wait.Other && Done(c.on)));
            // fixedTime catches up with game time without limit. At timeScale 2 a frame adds 0.04
            // s and runs two fixed steps; at timeScale 50 it runs fifty. Unity caps this catch-up
            // with Time.maximumDeltaTime.
            while (FixedStep > 0f && fixedTime + FixedStep <= time + 1e-6)
            {
                fixedTime += FixedStep;
                Time.deltaTime = FixedStep;
                RunStarts();
                Call("FixedUpdate");
                Physics.Simulate(FixedStep);
                Resume(c => c.wait == Coroutine.Wait.Fixed);
            }
            Time.deltaTime = dt;
            RunStarts();
            Call("Update");
            Call("LateUpdate");
            GUI.BeginFrame();
            List<MonoBehaviour> gui = Behaviours().Where(b => b.started && Method(b.GetType(), "OnGUI") != null).ToList();
            foreach (MonoBehaviour b in gui.OrderByDescending(b => b.guiDepth).ToList())
            {
                if (b.destroyed || !b.isEnabled) continue;
                GUI.depth = 0;
                // Each behaviour's OnGUI runs once a frame here. Unity calls it for every GUI
                // event, at least once for layout and once for repaint.
                Send(b, "OnGUI", null);
                b.guiDepth = GUI.depth;
            }
            GUI.EndFrame();
            Resume(c => c.wait == Coroutine.Wait.EndOfFrame);
            foreach (ParticleAnimator p in autodestructs.Where(p => time >= p.dueTime).ToList())
            {
                autodestructs.Remove(p);
                Destroy(p.go);
            }
            // Objects passed to Destroy are removed only now, after LateUpdate, OnGUI and the
            // end-of-frame coroutines, so all of those still see them. Unity removes them before
            // the frame is rendered, so its end-of-frame coroutines no longer find them.
            DestroyDue();
            if (pendingLevel != null)
            {
                string level = pendingLevel;
                pendingLevel = null;
                LoadScene(level);
            }
            Input.EndFrame();
        }

        public static void Frames(int n) { for (int i = 0; i < n; i++) Step(); }
        /// <summary>Runs frames for this much real time (0.02 s a frame).</summary>
        public static void Run(float seconds) { Frames((int)Math.Ceiling(seconds / 0.02 - 1e-6)); }

        /// <summary>Destroys everything (kept objects too) and clears clock, input, scenes, coroutines and the stand-in's statics.</summary>
        public static void Reset()
        {
            foreach (GameObject g in live.ToArray())
                if (g.trans == null || g.trans.par == null) DestroyNow(g);
            live.Clear();
            coroutines.Clear();
            unstarted.Clear();
            pendingDestroy.Clear();
            autodestructs.Clear();
            scenes.Clear();
            sceneNames.Clear();
            Exceptions.Clear();
            pendingLevel = null;
            building = null;
            QuitRequested = false;
            time = realTime = fixedTime = 0;
            Time.Reset();
            Input.Reset();
            Application.Reset();
            Screen.Reset();
            QualitySettings.currentLevel = QualityLevel.Good;
            Random.seed = 0;
            Debug.Logged = null;
            PlayerPrefs.Load();
            GUIHost.Reset();
        }

        public static void PressKey(string key) { Input.Press(key); }
        public static void HoldKey(string key, bool held) { Input.Hold(key, held); }

        /// <summary>A prefab root: no messages until instantiated; objects parented under it are assets too.</summary>
        public static GameObject CreateAsset(string name)
        {
            GameObject g = new GameObject(name, true);
            g.AddComponent(typeof(Transform));
            return g;
        }

        // ---- messages ----

        internal static MethodInfo FindMethod(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1) return m;
            return null;
        }
        static MethodInfo Method(Type type, string name)
        {
            (Type, string) key = (type, name);
            MethodInfo m;
            if (!methods.TryGetValue(key, out m)) methods[key] = m = FindMethod(type, name);
            return m;
        }

        /// <summary>Sends a message to one component; false when it has no such method.</summary>
        internal static bool Send(Component c, string name, object value)
        {
            MethodInfo m = Method(c.GetType(), name);
            if (m == null) return false;
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length == 1 && value == null && ps[0].ParameterType.IsValueType) value = Activator.CreateInstance(ps[0].ParameterType);
            Call(c, m, ps.Length == 1 ? new[] { value } : null);
            return true;
        }

        static void Call(Component c, MethodInfo m, object[] args)
        {
            try
            {
                IEnumerator routine = m.Invoke(c, args) as IEnumerator;
                if (routine != null && c is MonoBehaviour) StartCoroutine((MonoBehaviour)c, routine);
            }
            catch (TargetInvocationException e) { Report(e.InnerException); }
            catch (ArgumentException e) { Report(e); }
        }

        internal static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        /// <summary>Enabled behaviours of live, active objects, in creation order.</summary>
        static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject g in live.ToArray())
                if (!g.destroyed && g.isActive)
                    foreach (Component c in g.components)
                        if (c is MonoBehaviour && c.awoken && !c.destroyed && ((MonoBehaviour)c).isEnabled) list.Add((MonoBehaviour)c);
            return list;
        }

        static void Call(string message)
        {
            foreach (MonoBehaviour b in Behaviours())
                if (b.started && !b.destroyed && b.isEnabled && b.go.isActive) Send(b, message, null);
        }

        static void RunStarts()
        {
            if (unstarted.Count == 0) return;
            List<MonoBehaviour> due = unstarted;
            unstarted = new List<MonoBehaviour>();
            foreach (MonoBehaviour b in due)
                if (b.destroyed || b.started) continue;
                else if (!b.isEnabled || !b.go.isActive || !b.go.IsLive) unstarted.Add(b);
                else
                {
                    b.started = true;
                    Send(b, "Start", null);
                }
        }

        // ---- life cycle ----

        internal static void BecameLive(List<Component> made)
        {
            if (building != null) building.AddRange(made);
            else Wake(made);
        }

        static void Wake(List<Component> made)
        {
            foreach (Component c in made)
                if (!c.destroyed && c.go.IsLive) c.OnStandInCreated();
            foreach (Component c in made) Awake(c);
        }

        static void Awake(Component c)
        {
            if (c.awoken || c.destroyed || !c.go.IsLive || !c.go.isActive) return;
            c.awoken = true;
            if (c is MonoBehaviour)
            {
                unstarted.Add((MonoBehaviour)c);
                Send(c, "Awake", null);
                if (((Behaviour)c).isEnabled && !c.destroyed && c.go.isActive) Send(c, "OnEnable", null);
            }
            else if (c is ParticleAnimator && ((ParticleAnimator)c).autodestruct)
            {
                ParticleEmitter emitter = (ParticleEmitter)c.go.GetComponent(typeof(ParticleEmitter));
                ((ParticleAnimator)c).dueTime = time + (emitter != null ? emitter.maxEnergy : 0f);
                autodestructs.Add((ParticleAnimator)c);
            }
            else if (c is AudioSource && ((AudioSource)c).playOnAwake && ((AudioSource)c).isEnabled && ((AudioSource)c).clip != null) ((AudioSource)c).Play();
        }

        internal static void ActiveChanged(GameObject g, bool active)
        {
            foreach (Component c in g.components.ToArray())
            {
                if (!c.awoken) { if (active) Awake(c); continue; }
                if (c is MonoBehaviour && ((Behaviour)c).isEnabled) Send(c, active ? "OnEnable" : "OnDisable", null);
                if (!active && c is MonoBehaviour) StopCoroutines((MonoBehaviour)c);
            }
        }

        internal static void MakeAsset(GameObject g)
        {
            g.isAsset = true;
            live.Remove(g);
            if (building != null) building.RemoveAll(c => ReferenceEquals(c.go, g));
            foreach (Transform child in g.trans.kids) MakeAsset(child.go);
        }

        internal static void Keep(Object target)
        {
            GameObject g = target as GameObject ?? (target is Component ? ((Component)target).go : null);
            if (g != null) g.trans.root.go.keep = true;
        }

        internal static void Destroy(Object obj)
        {
            if (!Object.IsNull(obj)) pendingDestroy.Add(obj);
        }

        static void DestroyDue()
        {
            for (int i = 0; i < pendingDestroy.Count; i++) DestroyNow(pendingDestroy[i]); // OnDestroy may add more
            pendingDestroy.Clear();
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            GameObject g = obj as GameObject;
            if (g != null)
            {
                foreach (Component c in g.components.ToArray()) Dispose(c);
                if (g.trans != null)
                {
                    foreach (Transform child in g.trans.kids.ToArray()) DestroyNow(child.go);
                    if (g.trans.par != null) g.trans.par.kids.Remove(g.trans);
                    g.trans.destroyed = true;
                }
                live.Remove(g);
                g.destroyed = true;
            }
            else if (obj is Component)
            {
                if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
                Dispose((Component)obj);
                ((Component)obj).go.components.Remove((Component)obj);
            }
            else obj.destroyed = true;
        }

        static void Dispose(Component c)
        {
            if (c is Transform || c.destroyed) return;
            if (c is MonoBehaviour && c.awoken)
            {
                if (((Behaviour)c).isEnabled && c.go.isActive) Send(c, "OnDisable", null);
                Send(c, "OnDestroy", null);
                StopCoroutines((MonoBehaviour)c);
            }
            c.destroyed = true;
        }

        internal static List<Object> FindAll(Type type, bool first)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject g in live)
            {
                if (g.destroyed || !g.isActive) continue;
                if (type.IsInstanceOfType(g)) found.Add(g);
                else foreach (Component c in g.components)
                        if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
                if (first && found.Count > 0) break;
            }
            return found;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner };
            if (routine == null) { c.done = true; return c; }
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (ReferenceEquals(c.owner, owner)) Finish(c);
        }

        static bool Done(object on)
        {
            if (on is Coroutine) return ((Coroutine)on).done;
            if (on is WWW) return ((WWW)on).isDone;
            return true;
        }

        static void Resume(Func<Coroutine, bool> due)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && due(c)) Advance(c);
        }

        /// <summary>Runs the coroutine to its next wait; a yielded IEnumerator runs nested, a Coroutine or WWW is waited for.</summary>
        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                if (c.owner.destroyed) { Finish(c); return; }
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Report(e); Finish(c); return; }
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object y = top.Current;
                c.frame = Time.frameCount;
                if (y is IEnumerator) { c.stack.Push((IEnumerator)y); continue; }
                if ((y is Coroutine || y is WWW) && Done(y)) continue;
                c.wait = y is WaitForSeconds ? Coroutine.Wait.Seconds : y is WaitForEndOfFrame ? Coroutine.Wait.EndOfFrame
                    : y is WaitForFixedUpdate ? Coroutine.Wait.Fixed : y is Coroutine || y is WWW ? Coroutine.Wait.Other : Coroutine.Wait.Frame;
                c.on = y;
                if (y is WaitForSeconds) c.until = time + ((WaitForSeconds)y).seconds;
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            if (c.done) return;
            c.done = true;
            coroutines.Remove(c);
            foreach (Coroutine w in coroutines.ToArray())
                if (!w.done && w.wait == Coroutine.Wait.Other && ReferenceEquals(w.on, c)) Advance(w);
        }

        // ---- copies ----

        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            GameObject src = original as GameObject ?? (original is Component ? ((Component)original).go : null);
            if (src == null) { Object o = original.Duplicate(); o.name = original.name + "(Clone)"; return o; }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<Component> made = new List<Component>();
            GameObject copy = CopyTree(src, map, made);
            foreach (KeyValuePair<object, object> pair in map.ToList())
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            copy.name = src.name + "(Clone)";
            copy.trans.position = position ?? src.trans.position;
            copy.trans.rotation = rotation ?? src.trans.rotation;
            BecameLive(made);
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map, List<Component> made)
        {
            GameObject g = new GameObject(src.name, false) { layer = src.layer, isActive = src.isActive, hideFlags = src.hideFlags };
            map[src] = g;
            foreach (Component c in src.components)
            {
                if (c.destroyed) continue;
                Component k = (Component)Activator.CreateInstance(c.GetType(), true);
                k.go = g;
                g.components.Add(k);
                if (k is Transform) g.trans = (Transform)k;
                map[c] = k;
                made.Add(k);
            }
            foreach (Transform child in src.trans.kids)
            {
                Transform t = CopyTree(child.go, map, made).trans;
                t.par = g.trans;
                g.trans.kids.Add(t);
            }
            return g;
        }

        /// <summary>Copies the fields the engine would serialize: the stand-in's own, and the game's public
        /// ones, of serializable types (values, strings, engine objects, [Serializable] classes,
        /// arrays and Lists of them). Arrays and Lists are new, other objects are shared, and references into the
        /// copied tree point to the copies. Other fields keep the new instance's initial values, so copies share
        /// no private lists.</summary>
        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || !Serializable(f.FieldType)) continue;
                    // A game class's non-public fields are never copied, even ones marked
                    // [SerializeField], which Unity's serializer does copy.
                    if (!engine && !f.IsPublic) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
            }
        }

        static bool Serializable(Type t)
        {
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsClass && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && !typeof(IEnumerable).IsAssignableFrom(t)
                    && (t.IsDefined(typeof(SerializableAttribute), false) || (t.Assembly == typeof(Object).Assembly && t.GetConstructor(Type.EmptyTypes) != null)));
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            object mapped;
            if (v is Object) return map.TryGetValue(v, out mapped) ? mapped : v;
            if (v is Array)
            {
                Array a = (Array)((Array)v).Clone();
                for (int i = 0; a.Rank == 1 && i < a.Length; i++) a.SetValue(CopyValue(a.GetValue(i), map), i);
                return a;
            }
            if (v is IList)
            {
                IList list = (IList)Activator.CreateInstance(v.GetType());
                foreach (object item in (IList)v) list.Add(CopyValue(item, map));
                return list;
            }
            // Any other object, including an instance of a [Serializable] class, is shared by the
            // original and the copy. Unity's serializer gives the clone its own instance of such a
            // field.
            return v;
        }
    }
}
