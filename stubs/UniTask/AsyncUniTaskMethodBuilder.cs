// Stand-in for UniTask's async method builders, which let `async UniTask` and `async UniTask<T>` methods be
// written: a method that finishes without waiting costs no task; one that waits is backed by a .NET task.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace System.Runtime.CompilerServices
{
    /// <summary>The compiler finds a task type's builder through this attribute, matched by name (net48 lacks it).</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Delegate | AttributeTargets.Enum | AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    internal sealed class AsyncMethodBuilderAttribute : Attribute
    {
        public AsyncMethodBuilderAttribute(Type builderType) { BuilderType = builderType; }
        public Type BuilderType { get; }
    }
}

namespace Cysharp.Threading.Tasks.CompilerServices
{
    public struct AsyncUniTaskMethodBuilder
    {
        /// <summary>
        /// Backed by a .NET TaskCompletionSource, made on the first await or on an exception, where
        /// UniTask uses a pooled promise object; a method that finishes without waiting leaves it
        /// null.
        /// </summary>
        TaskCompletionSource<bool> m_Source;
        bool m_Done;

        public static AsyncUniTaskMethodBuilder Create() => default;

        public UniTask Task
        {
            get
            {
                if (m_Source == null && m_Done) return default;
                if (m_Source == null) m_Source = new TaskCompletionSource<bool>();
                return new UniTask(m_Source.Task);
            }
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }

        public void SetResult()
        {
            m_Done = true;
            m_Source?.TrySetResult(true);
        }

        public void SetException(Exception exception)
        {
            m_Done = true;
            if (m_Source == null) m_Source = new TaskCompletionSource<bool>();
            m_Source.TrySetException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            if (m_Source == null) m_Source = new TaskCompletionSource<bool>();
            awaiter.OnCompleted(Resumer.Of(ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            if (m_Source == null) m_Source = new TaskCompletionSource<bool>();
            awaiter.UnsafeOnCompleted(Resumer.Of(ref stateMachine));
        }
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        TaskCompletionSource<T> m_Source;
        bool m_Done;
        T m_Result;

        public static AsyncUniTaskMethodBuilder<T> Create() => default;

        public UniTask<T> Task
        {
            get
            {
                if (m_Source == null && m_Done) return new UniTask<T>(m_Result);
                if (m_Source == null) m_Source = new TaskCompletionSource<T>();
                return new UniTask<T>(m_Source.Task);
            }
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }

        public void SetResult(T result)
        {
            m_Done = true;
            m_Result = result;
            m_Source?.TrySetResult(result);
        }

        public void SetException(Exception exception)
        {
            m_Done = true;
            if (m_Source == null) m_Source = new TaskCompletionSource<T>();
            m_Source.TrySetException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            if (m_Source == null) m_Source = new TaskCompletionSource<T>();
            awaiter.OnCompleted(Resumer.Of(ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            if (m_Source == null) m_Source = new TaskCompletionSource<T>();
            awaiter.UnsafeOnCompleted(Resumer.Of(ref stateMachine));
        }
    }

    static class Resumer
    {
        /// <summary>Moves a waiting method on. The builder (holding the task) is set before the state machine is boxed here.</summary>
        internal static Action Of<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            // Each await boxes a fresh copy of the state machine, where UniTask boxes it once into
            // its runner; the copies still share m_Source because it is a reference.
            IAsyncStateMachine boxed = stateMachine;
            return boxed.MoveNext;
        }
    }
}
