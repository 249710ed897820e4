// Plain stand-in of the engine's object model (objects, game objects, components, transforms,
// behaviours) so the game's scripts run on .NET. Written from how the scripts use it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string menuName; }
    /// <summary>
    /// These three attribute constructors drop their arguments. Unity's HeaderAttribute,
    /// MinAttribute and RangeAttribute keep them in public fields (header, min, max).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class MinAttribute : Attribute { public MinAttribute(float min) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public readonly Type m_Type0; public RequireComponent(Type type) { m_Type0 = type; } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DefaultExecutionOrder : Attribute { public readonly int order; public DefaultExecutionOrder(int order) { this.order = order; } }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane }

    public class Object
    {
        static int nextId;
        int id = ++nextId;
        internal bool destroyed, destroyQueued;
        string objectName = "";
        public virtual string name { get => objectName; set => objectName = value; }
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>
        /// The delay is ignored, so the target is always queued for the end of the current frame.
        /// Unity destroys it only once delay seconds have passed.
        /// </summary>
        public static void Destroy(Object target, float delay = 0) { if (target) Engine.QueueDestroy(target); }
        internal virtual void OnDestroyObject() { }
        internal Object CloneShallow() { var o = (Object)MemberwiseClone(); o.id = ++nextId; o.destroyed = o.destroyQueued = false; return o; }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays = false) where T : Object => (T)Engine.Clone(original, parent, worldPositionStays);
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectsByType<T>().FirstOrDefault();
        public static T[] FindObjectsByType<T>() where T : Object
        {
            if (typeof(GameObject) == typeof(T)) return Engine.Scene.Where(g => g.activeInHierarchy).Cast<T>().ToArray();
            return Engine.Scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().Where(c => c).ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { var o = Activator.CreateInstance<T>(); o.name = ""; Engine.Invoke(o, "Awake"); Engine.Invoke(o, "OnEnable"); return o; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool asset;
        bool active = true;
        public Transform transform { get; private set; }
        /// <summary>
        /// Any value is accepted here, while Unity logs an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag, while Unity throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name; asset = Engine.LoadingAsset;
            transform = (Transform)Attach(types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            if (!asset) Engine.Scene.Add(this);
            foreach (var type in types) if (type != typeof(Transform) && type != typeof(RectTransform)) AddComponent(type);
        }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (value == active) return;
            var before = Engine.ActiveBehaviours(this);
            active = value;
            Engine.ActivationChanged(this, before);
        }
        internal void SetActiveRaw(bool value) => active = value;
        Component Attach(Component c) { c.gameObject = this; components.Add(c); return c; }
        internal void Detach(Component c) => components.Remove(c);
        internal void ReplaceTransform(Transform t) { components[components.IndexOf(transform)] = t; t.gameObject = this; transform = t; }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && !(transform is RectTransform)) { Engine.SwapToRect(this); return transform; }
            foreach (RequireComponent need in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(need.m_Type0) == null) AddComponent(need.m_Type0);
            var c = Attach((Component)Activator.CreateInstance(type, true));
            c.OnAdded();
            Engine.Added(c);
            return c;
        }
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault(c => (c as Object));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => c && type.IsInstanceOfType(c));
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public static GameObject CreatePrimitive(PrimitiveType type) => Engine.Primitive(type);
        /// <summary>
        /// A name containing '/' is matched whole against each object's name here. Unity walks such
        /// a name as a path through the hierarchy instead.
        /// </summary>
        public static GameObject Find(string name) => Engine.Scene.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public bool CompareTag(string value) => gameObject.tag == value;
        internal virtual void OnAdded() { }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool on = true;
        public bool enabled
        {
            get => on;
            set { if (on == value) return; bool was = isActiveAndEnabled; on = value; Engine.EnabledChanged(this, was); }
        }
        public bool isActiveAndEnabled => on && gameObject && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal int order, sequence;
        internal Action update, fixedUpdate, lateUpdate;
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos, localScl = Vector3.one;
        Quaternion localRot = Quaternion.identity;
        Matrix4x4 world = Matrix4x4.identity;
        Quaternion worldRot = Quaternion.identity;
        bool dirty;
        public int hierarchyVersion { get; private set; }

        void Changed() { hierarchyVersion++; if (dirty) return; dirty = true; foreach (var c in children) c.Changed(); }
        void Refresh()
        {
            if (!dirty) return;
            var local = Matrix4x4.TRS(localPos, localRot, localScl);
            if (parentTransform == null) { world = local; worldRot = localRot; }
            else { parentTransform.Refresh(); world = parentTransform.world * local; worldRot = parentTransform.worldRot * localRot; }
            dirty = false;
        }
        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
        public Vector3 localPosition { get => localPos; set { localPos = value; Changed(); } }
        public Quaternion localRotation { get => localRot; set { localRot = value; Changed(); } }
        public Vector3 localScale { get => localScl; set { localScl = value; Changed(); } }
        public Matrix4x4 localToWorldMatrix { get { Refresh(); return world; } }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;
        public Vector3 position
        {
            get { Refresh(); return new Vector3(world.m03, world.m13, world.m23); }
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get { Refresh(); return worldRot; }
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }
        public Vector3 lossyScale
        {
            get { var p = parentTransform == null ? Vector3.one : parentTransform.lossyScale; return new Vector3(p.x * localScl.x, p.y * localScl.y, p.z * localScl.z); }
        }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public void LookAt(Vector3 target, Vector3 worldUp) { var d = target - position; if (d.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(d, worldUp); }
        public void LookAt(Vector3 target) => LookAt(target, Vector3.up);
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentTransform) return;
            for (var t = p; t != null; t = t.parentTransform) if (t == this) return;
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            var before = Engine.ActiveBehaviours(gameObject);
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                localPosition = p == null ? wp : p.InverseTransformPoint(wp);
                localRotation = p == null ? wr : Quaternion.Inverse(p.rotation) * wr;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(ps.x == 0 ? 0 : ws.x / ps.x, ps.y == 0 ? 0 : ws.y / ps.y, ps.z == 0 ? 0 : ws.z / ps.z);
            }
            else Changed();
            Engine.ActivationChanged(gameObject, before);
        }
        /// <summary>
        /// A root transform keeps its place here, while Unity moves a root object among the scene's
        /// root objects.
        /// </summary>
        public void SetSiblingIndex(int index) { if (parentTransform == null) return; var list = parentTransform.children; list.Remove(this); list.Insert(Mathf.Clamp(index, 0, list.Count), this); }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (var part in path.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.gameObject.name == part);
                if (current == null) return null;
            }
            return current;
        }
        /// <summary>This object and its descendants, skipping inactive ones (by activeSelf; ancestors are not read).</summary>
        internal IEnumerable<Transform> Walk(bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeSelf) yield break;
            yield return this;
            foreach (var c in children.ToList()) foreach (var t in c.Walk(includeInactive)) yield return t;
        }
        public new T GetComponentInChildren<T>(bool includeInactive = false)
        {
            foreach (var t in Walk(includeInactive)) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        public new T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return Walk(includeInactive).SelectMany(t => t.gameObject.components.OfType<T>().Where(c => (c as Object))).ToArray();
        }
        internal void CopyLocal(Transform from) { localPos = from.localPos; localRot = from.localRot; localScl = from.localScl; Changed(); }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waiting;
        internal int frame;
        internal bool done;
    }
    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float seconds; float until = -1;
        public WaitForSecondsRealtime(float time) { seconds = time; }
        public override bool keepWaiting { get { if (until < 0) until = Time.realtimeSinceStartup + seconds; if (Time.realtimeSinceStartup < until) return true; until = -1; return false; } }
    }
}
