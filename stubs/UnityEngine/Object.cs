// Stand-in of the Unity engine, for running the game's scripts without Unity: Object and GameObject.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int _nextId;
        int _id = ++_nextId;
        internal bool destroyed;

        public virtual string name { get; set; }

        public int GetInstanceID() { return _id; }

        public override string ToString() { return name + " (" + GetType().Name + ")"; }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return _id; }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }

        public static void Destroy(Object obj, float t = 0) { PlayerLoop.Destroy(obj, t); }
        public static void DestroyObject(Object obj, float t = 0) { PlayerLoop.Destroy(obj, t); }

        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null); }

        /// <summary>Copies the object tree and its components; references inside the tree point at the copies.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)original.MemberwiseClone();
                copy._id = ++_nextId;
                return (T)copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone = source.CopyTree(map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Value is Component c && !(c is Transform)) c.Remap(map);
            if (parent != null) clone.transform.SetParent(parent, false);
            clone.Awaken();
            return (T)map[original];
        }

        internal Object CloneShallow()
        {
            Object copy = (Object)MemberwiseClone();
            copy._id = ++_nextId;
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal string sceneName;
        internal bool isAsset;
        bool _activeSelf = true;

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            // This stub gives every object, not only a UI one, a RectTransform as its first
            // component, and the transform getter reads it from index 0. Unity gives a plain
            // GameObject a Transform.
            components.Add(new RectTransform { gameObject = this });
            if (!asset) PlayerLoop.AddRoot(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeSelf { get { return _activeSelf; } }
        internal bool activeInHierarchy { get { return _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            var active = transform.Behaviours().Where(b => b.gameObject.activeInHierarchy).ToList();
            _activeSelf = value;
            if (was == activeInHierarchy || isAsset) return;
            if (value) Awaken();
            else foreach (var b in active) b.Disable();
        }

        /// <summary>Finds an active object by name or path; a blank root object of that name if the scene would have held it.</summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.Trim('/').Split('/');
            // As in Unity, a path is looked for under every active root of that name.
            GameObject held = PlayerLoop.Roots().Where(g => g.name == parts[0] && g.activeInHierarchy)
                .Select(g => parts.Skip(1).Aggregate(g.transform, (t, p) => t?.FindLoaded(p, false)))
                .FirstOrDefault(t => t != null)?.gameObject;
            if (held != null) return held;
            // When no active root object matches, this stub falls back to a blank new root object
            // of that name and looks up the rest of the path from it. Unity's GameObject.Find
            // returns null when nothing is found.
            GameObject root = PlayerLoop.Roots().FirstOrDefault(g => g.name == parts[0] && g.activeInHierarchy)
                ?? PlayerLoop.Roots().Select(g => g.transform.FindLoaded(parts[0], true)).FirstOrDefault(t => t != null)?.gameObject
                ?? new GameObject(parts[0]);
            return parts.Length == 1 ? root : root.transform.Find(string.Join("/", parts.Skip(1))).gameObject;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        internal Component GetComponent(Type type)
        {
            Component found = components.FirstOrDefault(c => type.IsInstanceOfType(c));
            if (found != null || type.IsAbstract || type.IsInterface) return found;
            // For a concrete type, this stub adds the missing component and returns it. Unity's
            // GetComponent returns null when the object has no such component. Abstract and
            // interface types still give null here.
            found = AddComponent(type);
            // A script that the unwritten scene or prefab holds woke with it, even if its object
            // has since been put under an inactive parent.
            if (found is MonoBehaviour b && !b.awoken && WokeWithAncestor()) { b.awoken = true; b.Call("Awake"); }
            return found;
        }

        public T GetComponentInChildren<T>() { return transform.GetComponentInChildren<T>(); }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform) || componentType == typeof(Transform)) return transform;
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b && !isAsset)
            {
                PlayerLoop.behaviours.Add(b);
                if (activeInHierarchy) b.Wake();
            }
            return c;
        }

        public void SendMessage(string methodName, object value = null)
        {
            bool found = false;
            foreach (var b in components.OfType<MonoBehaviour>().ToList())
                found |= b.Call(methodName, value);
            if (!found) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>Awake and OnEnable for the behaviours of an object that has become active.</summary>
        internal void Awaken()
        {
            if (isAsset || !activeInHierarchy) return;
            woken = true;
            foreach (var b in transform.Behaviours().Where(b => b.gameObject.activeInHierarchy).ToList()) b.Wake();
        }

        bool woken;

        bool WokeWithAncestor()
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.gameObject.woken) return true;
            return false;
        }

        internal GameObject CopyTree(Dictionary<Object, Object> map)
        {
            var copy = new GameObject(name, true) { _activeSelf = _activeSelf };
            Transform t = transform, ct = copy.transform;
            ct.localPosition = t.localPosition; ct.localScale = t.localScale; ct.rotation = t.rotation;
            ((RectTransform)ct).sizeDelta = ((RectTransform)t).sizeDelta;
            map[this] = copy; map[t] = ct;
            foreach (var c in components.Skip(1))
            {
                var cc = (Component)c.CloneShallow();
                cc.gameObject = copy;
                cc.OnCloned();
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in t)
                child.gameObject.CopyTree(map).transform.SetParent(ct, false);
            copy.isAsset = false;
            PlayerLoop.AddRoot(copy);
            foreach (var b in copy.components.OfType<MonoBehaviour>()) PlayerLoop.behaviours.Add(b);
            return copy;
        }
    }
}
