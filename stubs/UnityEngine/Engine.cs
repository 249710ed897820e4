// Plain stand-in of the engine's player loop: lifecycle messages, frames, fixed steps, coroutines,
// deferred destruction and cloning. The host (stubs/Player) and the tests drive it through Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> doomed = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly List<Action> EndOfFrame = new List<Action>();
        internal static bool LoadingAsset;
        static int sequence;
        static bool sorted;
        static float fixedClock;
        static readonly FrameContext context = new FrameContext();

        /// <summary>Empties the scene and puts every engine global back to its start value.</summary>
        public static void Reset()
        {
            foreach (var g in Scene.Where(g => g.transform.parent == null).ToList()) DestroyNow(g);
            Scene.Clear(); behaviours.Clear(); coroutines.Clear(); doomed.Clear(); EndOfFrame.Clear(); context.Clear();
            SynchronizationContext.SetSynchronizationContext(context);
            Time.Reset(); fixedClock = 0; Application.Reset(); Screen.Reset(); Input.Reset(); Physics.Reset();
            PlayerPrefs.Reload(); AudioListener.pause = false; RenderTexture.active = null; GUIUtility.systemCopyBuffer = "";
        }

        /// <summary>Runs frames paced at Application.targetFrameRate on the real clock until Application.Quit.</summary>
        public static int Run()
        {
            var clock = Stopwatch.StartNew(); double next = 0;
            while (!Application.quitRequested)
            {
                Frame();
                int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                next += 1.0 / rate;
                double wait = next - clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait)); else if (wait < -0.25) next = clock.Elapsed.TotalSeconds;
            }
            PlayerPrefs.Save(); // as the player saves PlayerPrefs on quit
            return Application.exitCode;
        }

        /// <summary>
        /// Runs one frame. A delta of zero or more makes the clock advance by at least that many
        /// seconds, so tests can play a second of game in sixty quick frames.
        /// </summary>
        public static void Frame(float delta = -1)
        {
            if (SynchronizationContext.Current != context) SynchronizationContext.SetSynchronizationContext(context);
            Time.BeginFrame(delta);
            context.Run();
            float step = Time.fixedDeltaTime;
            fixedClock += Time.deltaTime;
            while (step > 0 && fixedClock >= step)
            {
                fixedClock -= step;
                Time.inFixed = true;
                Starts();
                foreach (var b in Live()) if (b.fixedUpdate != null && b.isActiveAndEnabled) Call(b.fixedUpdate);
                Time.inFixed = false;
                Resume(c => c.waiting is WaitForFixedUpdate);
            }
            Starts();
            foreach (var b in Live()) if (b.update != null && b.isActiveAndEnabled) Call(b.update);
            Resume(c => c.waiting == null ? c.frame < Time.frameCount
                : c.waiting is CustomYieldInstruction y ? !y.keepWaiting
                : c.waiting is Coroutine other && other.done);
            Starts();
            foreach (var b in Live()) if (b.lateUpdate != null && b.isActiveAndEnabled) Call(b.lateUpdate);
            Resume(c => c.waiting is WaitForEndOfFrame);
            foreach (var action in EndOfFrame.ToList()) Call(action);
            EndOfFrame.Clear();
            FlushDestroyed();
            Input.EndFrame();
        }

        /// <summary>Tells every behaviour that the player gained or lost focus.</summary>
        public static void Focus(bool focus) => Broadcast("OnApplicationFocus", focus);
        /// <summary>Tells every behaviour that the player was suspended or resumed.</summary>
        public static void Suspend(bool paused) => Broadcast("OnApplicationPause", paused);
        static void Broadcast(string message, bool value) { foreach (var b in Live()) if (b.isActiveAndEnabled) Invoke(b, message, value); }

        static IEnumerable<MonoBehaviour> Live()
        {
            if (!sorted) { behaviours.Sort((a, b) => a.order != b.order ? a.order.CompareTo(b.order) : a.sequence.CompareTo(b.sequence)); sorted = true; }
            return behaviours.ToArray().Where(b => b);
        }
        static void Starts()
        {
            foreach (var b in Live())
                if (!b.started && b.isActiveAndEnabled)
                {
                    b.started = true;
                    if (Invoke(b, "Start") is IEnumerator routine) StartCoroutine(b, routine);
                }
        }
        static void Call(Action action) { try { action(); } catch (Exception e) { Debug.LogException(e); } }

        internal static object Invoke(object target, string message, params object[] args)
        {
            var type = target.GetType();
            if (!methods.TryGetValue((type, message), out var method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                methods[(type, message)] = method;
            }
            if (method == null) return null;
            try { return method.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }
        static Action Bind(MonoBehaviour b, string message)
        {
            MethodInfo method = null;
            for (var t = b.GetType(); t != typeof(MonoBehaviour) && method == null; t = t.BaseType)
                method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return method == null || method.ReturnType != typeof(void) ? null : (Action)Delegate.CreateDelegate(typeof(Action), b, method);
        }

        internal static void Added(Component c)
        {
            if (!(c is MonoBehaviour b) || c.gameObject.asset) return;
            b.awoken = b.started = false;
            b.order = b.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;
            b.sequence = ++sequence;
            b.update = Bind(b, "Update"); b.fixedUpdate = Bind(b, "FixedUpdate"); b.lateUpdate = Bind(b, "LateUpdate");
            behaviours.Add(b); sorted = false;
            if (b.gameObject.activeInHierarchy) { b.awoken = true; Invoke(b, "Awake"); if (b && b.isActiveAndEnabled) Invoke(b, "OnEnable"); }
        }
        internal static List<Behaviour> ActiveBehaviours(GameObject g) =>
            g.transform.Walk(true).SelectMany(t => t.gameObject.components.OfType<Behaviour>()).Where(b => b.isActiveAndEnabled).ToList();
        internal static void ActivationChanged(GameObject g, List<Behaviour> before)
        {
            if (g.asset) return;
            foreach (var t in g.transform.Walk(true).ToList())
                foreach (var b in t.gameObject.components.OfType<MonoBehaviour>().ToList())
                {
                    if (!b) continue;
                    bool now = b.isActiveAndEnabled, was = before.Contains(b);
                    if (!b.awoken && b.gameObject.activeInHierarchy) { b.awoken = true; Invoke(b, "Awake"); }
                    if (was && !now) Invoke(b, "OnDisable");
                    else if (!was && now) Invoke(b, "OnEnable");
                }
        }
        internal static void EnabledChanged(Behaviour b, bool was)
        {
            if (!(b is MonoBehaviour m) || b.gameObject.asset || !m.awoken) return;
            bool now = b.isActiveAndEnabled;
            if (was && !now) Invoke(b, "OnDisable"); else if (!was && now) Invoke(b, "OnEnable");
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            Advance(co);
            if (!co.done) coroutines.Add(co);
            return co;
        }
        static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (var co in coroutines.ToList())
            {
                if (!co.owner || !co.owner.gameObject.activeInHierarchy) { co.done = true; coroutines.Remove(co); continue; }
                if (!ready(co)) continue;
                Advance(co);
                if (co.done) coroutines.Remove(co);
            }
        }
        static void Advance(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.stack.Clear(); break; }
                if (!moved) { co.stack.Pop(); continue; }
                var current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction)) { co.stack.Push(nested); continue; }
                co.waiting = current; co.frame = Time.frameCount;
                return;
            }
            co.done = true;
        }

        internal static void QueueDestroy(Object target) { if (target.destroyQueued) return; target.destroyQueued = true; doomed.Add(target); }
        static void FlushDestroyed()
        {
            while (doomed.Count > 0) { var list = doomed.ToList(); doomed.Clear(); foreach (var o in list) if (o) DestroyNow(o); }
        }
        internal static void DestroyNow(Object target)
        {
            if (target is GameObject g)
            {
                var all = g.transform.Walk(true).ToList();
                var comps = all.SelectMany(t => t.gameObject.components).ToList();
                foreach (var b in comps.OfType<MonoBehaviour>()) if (b.awoken && b.isActiveAndEnabled) Invoke(b, "OnDisable");
                foreach (var b in comps.OfType<MonoBehaviour>()) if (b.awoken) Invoke(b, "OnDestroy");
                g.transform.parentTransform?.children.Remove(g.transform);
                g.transform.parentTransform = null;
                foreach (var c in comps) { c.destroyed = true; c.OnDestroyObject(); if (c is MonoBehaviour m) behaviours.Remove(m); }
                foreach (var t in all) { t.gameObject.destroyed = true; Scene.Remove(t.gameObject); }
            }
            else if (target is Component c)
            {
                // Destroying a Transform silently does nothing here. Unity refuses too, but it
                // logs an error saying the transform component may not be destroyed.
                if (c is Transform) return;
                if (c is MonoBehaviour b) { if (b.awoken && b.isActiveAndEnabled) Invoke(b, "OnDisable"); if (b.awoken) Invoke(b, "OnDestroy"); behaviours.Remove(b); }
                c.gameObject.Detach(c); c.destroyed = true; c.OnDestroyObject();
            }
            else { target.destroyed = true; target.OnDestroyObject(); }
        }

        internal static void SwapToRect(GameObject g)
        {
            var old = g.transform; var rect = new RectTransform();
            g.ReplaceTransform(rect);
            rect.CopyLocal(old);
            var parent = old.parentTransform;
            if (parent != null) { parent.children[parent.children.IndexOf(old)] = rect; rect.parentTransform = parent; }
            foreach (var child in old.children) { child.parentTransform = rect; rect.children.Add(child); }
        }

        /// <summary>Copies a hierarchy, remapping references to objects inside it onto their copies.</summary>
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            var root = original is GameObject g ? g : ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component from, Component to)>();
            GameObject Copy(GameObject source, Transform into)
            {
                bool wasLoading = LoadingAsset; LoadingAsset = false;
                var copy = new GameObject(source == root ? source.name + "(Clone)" : source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
                LoadingAsset = wasLoading;
                copy.layer = source.layer; copy.tag = source.tag;
                map[source] = copy; map[source.transform] = copy.transform;
                copy.transform.CopyLocal(source.transform);
                pairs.Add((source.transform, copy.transform));
                if (into != null) { copy.transform.parentTransform = into; into.children.Add(copy.transform); }
                // Each component is copied field by field with MemberwiseClone, private and
                // non-serialized fields included, and its constructor is not run. Unity's
                // Instantiate builds a fresh instance and copies only serialized fields.
                foreach (var c in source.components) if (!(c is Transform)) { var clone = (Component)c.CloneShallow(); clone.gameObject = copy; copy.components.Add(clone); map[c] = clone; pairs.Add((c, clone)); }
                foreach (var child in source.transform.children) Copy(child.gameObject, copy.transform);
                return copy;
            }
            var top = Copy(root, null);
            foreach (var (from, to) in pairs) Remap(to, map);
            foreach (var (from, to) in pairs) if (to is RectTransform r) r.CopyRect((RectTransform)from);
            foreach (var (from, to) in pairs) if (from is Transform && !from.gameObject.activeSelf) to.gameObject.SetActiveRaw(false);
            if (parent != null) top.transform.SetParent(parent, worldPositionStays);
            foreach (var (from, to) in pairs) { to.OnAdded(); Added(to); }
            return map[original] as Object;
        }
        static void Remap(object target, Dictionary<object, object> map)
        {
            for (var t = target.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only fields that hold a copied object directly, or arrays of Object, are
                    // remapped. References inside lists, or inside nested serializable classes and
                    // structs, still point at the original hierarchy, whereas Unity remaps those
                    // serialized references as well.
                    if (f.Name.Contains("gameObject") || f.FieldType.IsValueType) continue;
                    var value = f.GetValue(target);
                    if (value == null) continue;
                    if (map.TryGetValue(value, out var swapped)) f.SetValue(target, swapped);
                    else if (value is Object[] array && array.Any(x => x != null && map.ContainsKey(x)))
                    {
                        var copy = (Array)array.Clone();
                        for (int i = 0; i < copy.Length; i++) if (copy.GetValue(i) is object x && map.TryGetValue(x, out var y)) copy.SetValue(y, i);
                        f.SetValue(target, copy);
                    }
                }
        }

        internal static GameObject Primitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            g.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            g.AddComponent<MeshRenderer>().sharedMaterial = Material.Default;
            switch (type)
            {
                case PrimitiveType.Cube: g.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Sphere: g.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: g.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cylinder: g.AddComponent<CapsuleCollider>(); break;
                default: g.AddComponent<MeshCollider>(); break;
            }
            return g;
        }

        /// <summary>Brings async continuations back to the main thread in the next frame.</summary>
        sealed class FrameContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) { lock (queue) queue.Enqueue((d, state)); }
            /// <summary>
            /// Send only queues the callback and returns at once, like Post. Unity's
            /// synchronization context runs it straight away on the main thread and, from other
            /// threads, blocks until it has run.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => Post(d, state);
            public void Clear() { lock (queue) queue.Clear(); }
            public void Run()
            {
                (SendOrPostCallback, object)[] work;
                lock (queue) { work = queue.ToArray(); queue.Clear(); }
                foreach (var (d, state) in work) { try { d(state); } catch (Exception e) { Debug.LogException(e); } }
            }
        }
    }
}
