// Stand-in for UniTask's Unity awaiters: `await request.SendWebRequest()` gives the request back, or throws
// UnityWebRequestException when it failed (its message carries the error and the response text).
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;

namespace Cysharp.Threading.Tasks
{
    public static class UnityAsyncExtensions
    {
        public static UnityWebRequestAsyncOperationAwaiter GetAwaiter(this UnityWebRequestAsyncOperation asyncOperation) =>
            new UnityWebRequestAsyncOperationAwaiter(asyncOperation);

        public readonly struct UnityWebRequestAsyncOperationAwaiter : ICriticalNotifyCompletion
        {
            readonly UnityWebRequestAsyncOperation m_Operation;
            public UnityWebRequestAsyncOperationAwaiter(UnityWebRequestAsyncOperation asyncOperation) { m_Operation = asyncOperation; }

            public bool IsCompleted => m_Operation.isDone;

            public UnityWebRequest GetResult()
            {
                var request = m_Operation.m_WebRequest;
                if (request.error != null) throw new UnityWebRequestException(request);
                return request;
            }

            public void OnCompleted(Action continuation) => UnsafeOnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation)
            {
                var operation = m_Operation;
                // Polls isDone once per frame on the main thread and runs the continuation on the
                // first frame it sees the request done, where UniTask instead adds the
                // continuation to the operation's completed event.
                void Check() { if (operation.isDone) continuation(); else EngineHost.After(0f, Check); }
                UniTask.OnMainThread(() => EngineHost.After(0f, Check));
            }
        }
    }

    public class UnityWebRequestException : Exception
    {
        public UnityWebRequestException(UnityWebRequest unityWebRequest)
        {
            UnityWebRequest = unityWebRequest;
            Error = unityWebRequest.error;
            if (unityWebRequest.downloadHandler is DownloadHandlerBuffer buffer) Text = buffer.text;
        }

        public UnityWebRequest UnityWebRequest { get; }
        public string Error { get; }
        public string Text { get; }
        public override string Message => string.IsNullOrEmpty(Text) ? Error : Error + Environment.NewLine + Text;
    }
}
