// Stand-in for Unity's object model (Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform): a plain replacement that does the host's part for what the game's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objName = "";
        internal bool destroyed;
        public virtual string name { get => objName; set => objName = value; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object b ? this == b : o == null && !this;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Cloner.Clone(original, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Cloner.Clone(original, position, rotation);
        public static void Destroy(Object obj) => Engine.DestroyAtFrameEnd(obj);
        public static void Destroy(Object obj, float t) => Engine.Schedule(null, t, 0, null, () => Engine.DestroyAtFrameEnd(obj));
        public static void DontDestroyOnLoad(Object target)
            => ((target as GameObject) ?? ((Component)target).gameObject).transform.Root().gameObject.kept = true;
    }

    public sealed class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, asset, kept;
        public Transform transform { get; }

        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool register)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            if (register) Engine.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool InScene => !destroyed && !transform.Root().gameObject.asset;

        public void SetActive(bool value)
        {
            // Activating sends only Awake, and only to components not yet awoken; Unity also sends
            // OnEnable on activation and OnDisable on deactivation, which never happen here.
            active = value;
            if (value) Engine.Wake(transform);
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T();
            Attach(c);
            Engine.Wake(transform);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        /// <summary>
        /// A tag that is not defined gives null or an empty array in this stub, unlike Unity, which
        /// throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject[] FindGameObjectsWithTag(string tag)
            => Engine.objects.Where(o => o.tag == tag && o.InScene && o.activeInHierarchy).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal bool awoken, started;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            void Walk(Transform t)
            {
                if (!t.gameObject.activeInHierarchy) return;
                found.AddRange(t.gameObject.components.OfType<T>());
                foreach (var child in t.children) Walk(child);
            }
            Walk(transform);
            return found.ToArray();
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field: switching it sends no OnEnable or OnDisable, unlike Unity's property.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public void Invoke(string methodName, float time)
            => Engine.Schedule(this, time, 0, methodName, () => Engine.Send(this, methodName));
        public void InvokeRepeating(string methodName, float time, float repeatRate)
            => Engine.Schedule(this, time, repeatRate, methodName, () => Engine.Send(this, methodName));
        public void CancelInvoke(string methodName) => Engine.timers.RemoveAll(t => t.owner == (object)this && t.name == methodName);

        public void StartCoroutine(string methodName)
        {
            var routine = Engine.Send(this, methodName) as IEnumerator;
            if (routine != null) Engine.Step(this, routine);
        }

        public static void print(object message) => Console.Error.WriteLine(message);
    }

    public class Transform : Component
    {
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get => parentT; set => SetParent(value); }
        internal Transform Root() => parentT == null ? this : parentT.Root();

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 position
        {
            get => parentT == null ? localPos : parentT.position + parentT.rotation * localPos;
            set => localPos = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * (value - parentT.position);
        }
        public Quaternion rotation
        {
            get => parentT == null ? localRot : parentT.rotation * localRot;
            set => localRot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;

        public void LookAt(Transform target)
        {
            if (target) LookAt(target.position);
        }
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        /// <summary>
        /// worldUp is passed to LookRotation, which ignores it, so the result never rolls toward it
        /// as Unity's LookAt does.
        /// </summary>
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir.magnitude > 1e-6f) rotation = Quaternion.LookRotation(dir, worldUp);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) => localRot = localRot * Quaternion.Euler(xAngle, yAngle, zAngle);
        /// <summary>
        /// Transforms here have no scale, so this and the position setters apply only rotation and
        /// translation, where Unity also applies the lossy scale.
        /// </summary>
        public Vector3 TransformPoint(float x, float y, float z) => position + rotation * new Vector3(x, y, z);

        public void SetParent(Transform p)
        {
            var pos = position;
            var rot = rotation;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            position = pos;
            rotation = rot;
        }
    }

    /// <summary>Instantiate: copies a whole hierarchy; references inside it point at the copies.</summary>
    static class Cloner
    {
        public static T Clone<T>(T original, Vector3? position, Quaternion? rotation) where T : Object
        {
            var source = (original as GameObject) ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var copy = CopyTree(source.transform, null, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
            if (position.HasValue) copy.position = position.Value;
            if (rotation.HasValue) copy.rotation = rotation.Value;
            Engine.Wake(copy);
            return (T)map[original];
        }

        static Transform CopyTree(Transform from, Transform parent, Dictionary<object, object> map)
        {
            var src = from.gameObject;
            // The copy keeps the source's name, whereas Unity's Instantiate adds "(Clone)" to the
            // name of the root copy.
            var go = new GameObject(src.name, true) { tag = src.tag, layer = src.layer, active = src.active };
            map[src] = go;
            map[from] = go.transform;
            go.transform.SetParent(parent);
            go.transform.localPosition = parent != null ? from.localPosition : from.position;
            go.transform.localRotation = parent != null ? from.localRotation : from.rotation;
            foreach (var c in src.components.Where(c => !(c is Transform)))
            {
                var made = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(made);
                map[c] = made;
            }
            foreach (var child in from.children.ToList()) CopyTree(child, go.transform, map);
            return go.transform;
        }

        static bool IsEngineType(Type t) => t.Assembly == typeof(Cloner).Assembly;

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (var t = from.GetType(); t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsEngineType(t) || (f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute))))
                        f.SetValue(to, Copy(f.GetValue(from), map));
        }

        static object Copy(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Copy(a.GetValue(i), map), i);
                    return arr;
                case IList l:
                    var list = (IList)Activator.CreateInstance(l.GetType());
                    foreach (var item in l) list.Add(Copy(item, map));
                    return list;
                // Dictionaries are copied entry by entry. Unity does not serialize dictionaries,
                // so a Unity copy keeps whatever its field initializer sets.
                case IDictionary d:
                    var dict = (IDictionary)Activator.CreateInstance(d.GetType());
                    foreach (DictionaryEntry e in d) dict[e.Key] = Copy(e.Value, map);
                    return dict;
            }
            var type = value.GetType();
            if (type.IsValueType || !type.IsDefined(typeof(SerializableAttribute), false)) return value;
            var made = Activator.CreateInstance(type, true);
            CopyFields(value, made, map);
            return made;
        }
    }
}
