// Stand-in for the Unity engine's events: the persistent calls a scene or prefab wires (a method of a component,
// with an optional fixed argument), then the listeners added in code, invoked in order.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_Listeners = new List<Delegate>();
        internal readonly List<(Object target, MethodInfo method, object argument)> m_PersistentCalls = new List<(Object, MethodInfo, object)>();
        public void RemoveAllListeners() => m_Listeners.Clear();

        /// <summary>Runs the persistent calls; a method with a parameter gets the fixed argument, else the event's.</summary>
        internal void InvokePersistent(object eventArgument)
        {
            foreach (var (target, method, argument) in m_PersistentCalls.ToArray())
                if (target) method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { argument ?? eventArgument });
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => m_Listeners.Add(call);
        public void RemoveListener(UnityAction call) => m_Listeners.Remove(call);
        public void Invoke() { InvokePersistent(null); foreach (UnityAction l in m_Listeners.ToArray()) l(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => m_Listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => m_Listeners.Remove(call);
        public void Invoke(T0 arg0) { InvokePersistent(arg0); foreach (UnityAction<T0> l in m_Listeners.ToArray()) l(arg0); }
    }
}
