// Stand-in for UniTask (Cysharp.Threading.Tasks): the UniTask and UniTask<T> awaitables, backed by .NET tasks.
// Awaiting one resumes on the thread that awaited it (the engine's main thread, through its
// SynchronizationContext); Delay counts the engine's simulated clock, not the wall clock.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming
    {
        Update = 8,
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        /// <summary>The work; null when it had already finished.</summary>
        readonly Task m_Task;
        internal UniTask(Task task) { m_Task = task; }

        public Awaiter GetAwaiter() => new Awaiter(m_Task);

        /// <summary>Finishes once the simulated clock has moved on by delayTimeSpan.</summary>
        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            var source = new TaskCompletionSource<bool>();
            if (cancellationToken.IsCancellationRequested) { source.SetCanceled(); return new UniTask(source.Task); }
            float seconds = (float)Math.Max(0, delayTimeSpan.TotalSeconds);
            OnMainThread(() => EngineHost.After(seconds, () => source.TrySetResult(true)));
            if (cancellationToken.CanBeCanceled)
            {
                var registration = cancellationToken.Register(() => source.TrySetCanceled());
                source.Task.ContinueWith(_ => registration.Dispose(), TaskContinuationOptions.ExecuteSynchronously);
            }
            return new UniTask(source.Task);
        }

        /// <summary>Finishes at the first frame the predicate holds (checked once a frame on the main thread).</summary>
        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            var source = new TaskCompletionSource<bool>();
            void Check()
            {
                if (cancellationToken.IsCancellationRequested) source.TrySetCanceled();
                else if (predicate()) source.TrySetResult(true);
                else EngineHost.After(0f, Check);
            }
            OnMainThread(Check);
            return new UniTask(source.Task);
        }

        internal static void OnMainThread(Action action)
        {
            if (Thread.CurrentThread.ManagedThreadId == EngineHost.MainThreadId) action();
            else EngineHost.Post(_ => action(), null);
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Task m_Task;
            internal Awaiter(Task task) { m_Task = task; }
            public bool IsCompleted => m_Task == null || m_Task.IsCompleted;
            public void GetResult() { if (m_Task != null) m_Task.GetAwaiter().GetResult(); }
            public void OnCompleted(Action continuation) => m_Task.GetAwaiter().OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => m_Task.GetAwaiter().UnsafeOnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        /// <summary>The work; null when it had already finished with m_Result.</summary>
        readonly Task<T> m_Task;
        readonly T m_Result;
        internal UniTask(T result) { m_Task = null; m_Result = result; }
        internal UniTask(Task<T> task) { m_Task = task; m_Result = default; }

        public Awaiter GetAwaiter() => new Awaiter(m_Task, m_Result);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Task<T> m_Task;
            readonly T m_Result;
            internal Awaiter(Task<T> task, T result) { m_Task = task; m_Result = result; }
            public bool IsCompleted => m_Task == null || m_Task.IsCompleted;
            public T GetResult() => m_Task == null ? m_Result : m_Task.GetAwaiter().GetResult();
            public void OnCompleted(Action continuation) => m_Task.GetAwaiter().OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => m_Task.GetAwaiter().UnsafeOnCompleted(continuation);
        }
    }

    public static class UniTaskExtensions
    {
        /// <summary>Lets the work run on unwatched; an exception it ends with is logged (a cancellation is not).</summary>
        public static void Forget(this UniTask task)
        {
            var awaiter = task.GetAwaiter();
            if (awaiter.IsCompleted) Observe(awaiter);
            else awaiter.OnCompleted(() => Observe(awaiter));
        }

        static void Observe(UniTask.Awaiter awaiter)
        {
            try { awaiter.GetResult(); }
            catch (OperationCanceledException) { }
            catch (Exception e) { UnityEngine.Debug.LogException(e); }
        }
    }
}
