// Stand-in of the Unity engine, for running the game's scripts without Unity: Component, Behaviour, Transform, RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return transform.FindInTree<T>() ?? gameObject.GetComponent<T>(); }
        /// <summary>
        /// Inactive objects are included here, unlike Unity's default, which skips them.
        /// </summary>
        public T[] GetComponentsInChildren<T>() { return transform.Tree().SelectMany(t => t.gameObject.components.OfType<T>()).ToArray(); }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.components.OfType<T>().FirstOrDefault();
                if (found != null) return found;
            }
            return gameObject.GetComponent<T>();
        }

        /// <summary>After a copy by Instantiate: fields that pointed into the copied tree point at the copies.</summary>
        internal void Remap(Dictionary<Object, Object> map)
        {
            for (Type type = GetType(); type != typeof(Component); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(this);
                    if (v is Object o && map.TryGetValue(o, out Object copy)) f.SetValue(this, copy);
                    else if (v is Object[] arr && arr.Any(e => e is not null && map.ContainsKey(e)))
                    {
                        var na = (Object[])arr.Clone();
                        for (int i = 0; i < na.Length; i++)
                            if (na[i] is not null && map.TryGetValue(na[i], out Object c)) na[i] = c;
                        f.SetValue(this, na);
                    }
                }
        }

        /// <summary>After a copy by Instantiate: engine state that must not be shared with the original.</summary>
        internal virtual void OnCloned() { }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour b && gameObject.activeInHierarchy && b.awoken)
                    b.Call(value ? "OnEnable" : "OnDisable");
            }
        }
        internal bool isActiveAndEnabled { get { return _enabled && gameObject.activeInHierarchy; } }
    }

    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> _children = new List<Transform>();
        Transform _parent;

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Vector3 position
        {
            // Only the parents' offsets are added, and their rotation and scale are ignored,
            // unlike Unity.
            get { return _parent == null ? localPosition : _parent.position + localPosition; }
            set { localPosition = _parent == null ? value : value - _parent.position; }
        }

        public Transform parent { get { return _parent; } }
        public int childCount { get { return _children.Count; } }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            bool wasActive = gameObject.activeInHierarchy;
            if (_parent != null) _parent._children.Remove(this);
            else PlayerLoop.RemoveRoot(gameObject);
            _parent = newParent;
            if (_parent != null) _parent._children.Add(this);
            else if (!gameObject.isAsset) PlayerLoop.AddRoot(gameObject);
            if (worldPositionStays) position = world;
            if (!wasActive && gameObject.activeInHierarchy) gameObject.Awaken();
        }

        /// <summary>The child at that path; a blank one, made now, where the unwritten scene would hold it.</summary>
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
                t = t.FindLoaded(part, false) ?? new GameObject(part).transform.With(c => c.SetParent(t, false));
            return t;
        }

        public Transform GetChild(int index)
        {
            while (_children.Count <= index) new GameObject("Child" + _children.Count).transform.SetParent(this, false);
            return _children[index];
        }

        public void LookAt(Vector3 worldPosition) { }  // rotation is not simulated: nothing is drawn

        public IEnumerator GetEnumerator() { return _children.ToList().GetEnumerator(); }

        internal Transform FindLoaded(string name, bool deep)
        {
            foreach (var c in _children)
            {
                if (c.name == name) return c;
                Transform found = deep ? c.FindLoaded(name, true) : null;
                if (found != null) return found;
            }
            return null;
        }

        internal IEnumerable<Transform> Tree()
        {
            yield return this;
            foreach (var c in _children.ToList())
                foreach (var t in c.Tree()) yield return t;
        }

        internal IEnumerable<MonoBehaviour> Behaviours()
        {
            return Tree().SelectMany(t => t.gameObject.components.OfType<MonoBehaviour>());
        }

        internal T FindInTree<T>()
        {
            return Tree().Where(t => t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.components.OfType<T>()).FirstOrDefault();
        }

        internal void Detach(Transform child) { _children.Remove(child); }

        Transform With(Action<Transform> action) { action(this); return this; }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        /// <summary>
        /// The rect is always centred on the pivot, with its size taken straight from sizeDelta,
        /// whereas Unity's rect also depends on the pivot and anchors.
        /// </summary>
        public Rect rect { get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); } }
    }
}
