// Stand-in for the Unity engine (UnityEngine.Object): identity, the "destroyed object equals null" rule,
// Destroy at the end of the frame, DontDestroyOnLoad, Instantiate with remapped references, FindObjectOfType.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        internal int m_InstanceId = NewId();
        internal static int NewId() => System.Threading.Interlocked.Increment(ref s_NextId);
        internal bool m_Destroyed;
        string m_Name = "";

        public virtual string name { get => m_Name; set => m_Name = value ?? ""; }
        public int GetInstanceID() => m_InstanceId;

        internal static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.m_Destroyed;

        public static implicit operator bool(Object o) => IsAlive(o);
        public static bool operator ==(Object a, Object b)
        {
            bool an = !IsAlive(a), bn = !IsAlive(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);
        public override int GetHashCode() => m_InstanceId;
        public override string ToString() => IsAlive(this) ? $"{name} ({GetType().FullName})" : "null";

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (IsAlive(obj)) EngineHost.ScheduleDestroy(obj, t); }
        public static void DestroyObject(Object obj) => Destroy(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) EngineHost.MarkDontDestroy(go.transform.root.gameObject);
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);
        public static Object Instantiate(Object original) => Instantiate(original, null, false);
        public static Object Instantiate(Object original, Transform parent) => Instantiate(original, parent, false);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Instantiate(original, position, rotation, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            var copy = Instantiate(original, parent, false);
            var t = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return copy;
        }
        /// <summary>
        /// worldPositionStays is ignored, and the copy is handed over with only its parent. Unity,
        /// given true, instead adjusts the copy's local transform so that it keeps the original's
        /// world position under the new parent.
        /// </summary>
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            return SceneBuilder.Clone(original, parent);
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive) => FindObjectsOfType(type, includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T), false).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);
        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            var found = new List<Object>();
            foreach (var go in EngineHost.AllSceneObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (var c in go.m_Components)
                    if (IsAlive(c) && type.IsInstanceOfType(c)) found.Add(c);
            }
            return found.ToArray();
        }
    }
}
