// Stand-in for the phone's microphone as the speech recogniser plug-in hears it: the host (the player's
// `say TEXT`) says a line into it, and the line sounds for SecondsPerCharacter a character of simulated time.
using System;

namespace UnityEngine
{
    /// <summary>The host's side of the microphone: what is said into it, and who listens.</summary>
    public static class MicrophoneFeed
    {
        /// <summary>How long saying one character takes, in simulated seconds.</summary>
        public const float SecondsPerCharacter = 0.06f;

        /// <summary>The recogniser listening to the microphone: it takes the words, the time they began and
        /// how long they sound, and answers whether it was listening.</summary>
        internal static Func<string, float, float, bool> Listener;

        /// <summary>Run when the engine starts afresh, so the listener forgets an earlier run.</summary>
        internal static event Action Cleared;

        /// <summary>Says the text into the microphone now; true when a recogniser was listening and heard it.</summary>
        public static bool Say(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return false;
            text = text.Trim();
            return Listener != null && Listener(text, Time.time, text.Length * SecondsPerCharacter);
        }

        /// <summary>Forgets what the listener heard in an earlier run.</summary>
        public static void Clear() => Cleared?.Invoke();
    }
}
