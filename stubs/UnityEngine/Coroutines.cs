// Stand-in for the Unity engine's coroutine runner and yield instructions: a routine runs to its first yield
// when started, then resumes on later frames as its yield asks (null, WaitForSeconds on the simulated clock,
// WaitUntil/WaitWhile, WaitForEndOfFrame, a nested IEnumerator or Coroutine, an AsyncOperation).
// A routine stops with its owner's destruction or deactivation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Coroutines live in one static list that EngineHost.Frame steps twice a frame, once after
    /// Update and once after LateUpdate for WaitForEndOfFrame. Each keeps a stack of enumerators,
    /// so a yielded IEnumerator runs nested at once. A readiness check set at each yield decides
    /// when Step resumes it.
    /// </summary>
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal Func<bool> m_Ready;
        internal Coroutines.When m_When;
        internal bool m_Done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    /// <summary>
    /// Nothing here handles this yield specially, so Advance's default branch resumes the routine
    /// on the next frame, as with yield null, whereas Unity resumes it after the next physics step.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_IsDone;
        public bool isDone => m_IsDone;
        /// <summary>
        /// This only jumps from 0 to 1 when the load completes, unlike Unity, which also reports
        /// values in between.
        /// </summary>
        public float progress => m_IsDone ? 1f : 0f;
        public bool allowSceneActivation { get; set; } = true;
    }

    internal static class Coroutines
    {
        internal enum When { Update, EndOfFrame }
        static readonly List<Coroutine> s_All = new List<Coroutine>();

        internal static void Clear() => s_All.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { m_Owner = owner, m_Root = routine };
            co.m_Stack.Push(routine);
            s_All.Add(co);
            Advance(co);
            return co;
        }

        internal static void Stop(Coroutine co) { co.m_Done = true; s_All.Remove(co); }
        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in s_All.Where(c => c.m_Owner == owner && c.m_Root == routine).ToList()) Stop(co);
        }
        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in s_All.Where(c => ReferenceEquals(c.m_Owner, owner)).ToList()) Stop(co);
        }
        internal static void StopAll(GameObject go)
        {
            foreach (var co in s_All.Where(c => ReferenceEquals(c.m_Owner.m_GameObject, go)).ToList()) Stop(co);
        }

        internal static void Step(When when)
        {
            foreach (var co in s_All.ToArray())
            {
                if (co.m_Done || co.m_When != when) continue;
                if (!Object.IsAlive(co.m_Owner)) { Stop(co); continue; }
                bool ready;
                try { ready = co.m_Ready == null || co.m_Ready(); }
                catch (Exception e) { Debug.LogException(e); Stop(co); continue; }
                if (ready) Advance(co);
            }
        }

        /// <summary>Runs the routine up to its next yield and records what it waits for.</summary>
        static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                var top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(co); return; }
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) { Stop(co); return; }
                    continue;
                }
                int frame = Time.frameCount;
                co.m_When = When.Update;
                switch (top.Current)
                {
                    case WaitForSeconds w:
                        float until = Time.time + w.m_Seconds;
                        co.m_Ready = () => Time.frameCount > frame && Time.time >= until - 1e-4f;
                        return;
                    case WaitForEndOfFrame _:
                        co.m_When = When.EndOfFrame;
                        co.m_Ready = null;
                        return;
                    case Coroutine other:
                        co.m_Ready = () => other.m_Done;
                        return;
                    case AsyncOperation op:
                        co.m_Ready = () => op.isDone && Time.frameCount > frame;
                        return;
                    case CustomYieldInstruction custom:
                        co.m_Ready = () => Time.frameCount > frame && !custom.keepWaiting;
                        return;
                    case IEnumerator nested:
                        co.m_Stack.Push(nested);
                        continue;
                    default:
                        co.m_Ready = () => Time.frameCount > frame;
                        return;
                }
            }
        }
    }
}
