// Stand-in for the Unity engine (UnityEngine.GameObject): components, active state and the lifecycle calls
// that follow from it, lookup by name or path.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        /// <summary>0: an asset (prefab), outside every scene; -1: kept across loads; else the scene it lives in.</summary>
        internal int m_Scene;
        /// <summary>False while a table or a clone is still being built: no lifecycle calls yet.</summary>
        internal bool m_Live;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, EngineHost.ActiveSceneHandle, true) { }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, int scene, bool live)
        {
            this.name = name;
            m_Scene = scene;
            m_Live = live;
            // Every object here gets a RectTransform as its transform, whereas a new GameObject in
            // Unity gets a plain Transform.
            m_Transform = new RectTransform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (scene != 0) EngineHost.AddRoot(this);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is kept here, whereas Unity takes only layers 0 to 31 and reports an error for
        /// any other value.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy);
        public UnityEngine.SceneManagement.Scene scene => new UnityEngine.SceneManagement.Scene(m_Scene);

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool before = activeInHierarchy;
            m_ActiveSelf = value;
            bool after = activeInHierarchy;
            if (m_Live && before != after) EngineHost.ActiveChanged(this, after);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return m_Transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            c.name = name;
            m_Components.Add(c);
            if (m_Live) EngineHost.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => m_Components.FirstOrDefault(c => IsAlive(c) && type.IsInstanceOfType(c));
        public Component GetComponent(string type) => m_Components.FirstOrDefault(c => IsAlive(c) && c.GetType().Name == type);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null && !component.Equals(null); }
        public T[] GetComponents<T>() => m_Components.Where(c => IsAlive(c) && c is T).Cast<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type type) => GetComponentsInChildren<Component>(false).FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }
        static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.GetComponents<T>());
            foreach (var child in go.m_Transform.m_Children.ToArray())
                if (IsAlive(child)) Collect(child.gameObject, includeInactive, found);
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
        /// <summary>Finds an active object by name, or by a path of names from a root ("uGuiCanvas/Main").</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name.StartsWith("/");
            var parts = name.Trim('/').Split('/');
            foreach (var root in EngineHost.AllSceneObjects().Where(g => g.m_Transform.m_Parent == null))
            {
                var hit = FindIn(root, parts, rooted);
                if (hit != null) return hit;
            }
            return null;
        }
        static GameObject FindIn(GameObject go, string[] parts, bool rootOnly)
        {
            if (!go.activeInHierarchy) return null;
            if (go.name == parts[0])
            {
                var t = go.m_Transform;
                for (int i = 1; i < parts.Length && t != null; i++)
                    t = t.m_Children.FirstOrDefault(c => IsAlive(c) && c.name == parts[i] && c.gameObject.activeInHierarchy);
                if (t != null) return t.gameObject;
            }
            if (rootOnly) return null;
            foreach (var child in go.m_Transform.m_Children.ToArray())
            {
                if (!IsAlive(child)) continue;
                var hit = FindIn(child.gameObject, parts, false);
                if (hit != null) return hit;
            }
            return null;
        }
    }
}
