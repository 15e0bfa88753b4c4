// Stand-in for the Unity engine's Input: a phone's touch screen with one finger, which also shows as mouse
// button 0 (as Unity does on a phone). Nothing touches it unless the host's input (EventSystems.PointerInput)
// presses, moves or releases the pointer; such a change shows in the next frame (and at once, to the event
// handlers it calls between frames).
using System;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary }

    public struct Touch
    {
        readonly TouchPhase m_Phase;
        readonly Vector2 m_Position;
        internal Touch(TouchPhase phase, Vector2 position) { m_Phase = phase; m_Position = position; }
        public TouchPhase phase => m_Phase;
        public Vector2 position => m_Position;
    }

    public static class Input
    {
        static bool s_Down;
        static Vector2 s_Position;
        static int s_PressFrame = -10, s_MoveFrame = -10, s_ReleaseFrame = -10, s_Stamp;

        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition { get { Sync(); return s_Position; } }
        public static bool GetMouseButton(int button) { Sync(); return button == 0 && s_Down; }
        public static bool GetMouseButtonDown(int button) => button == 0 && Now(s_PressFrame);
        public static bool GetMouseButtonUp(int button) => button == 0 && Now(s_ReleaseFrame);
        public static int touchCount { get { Sync(); return s_Down ? 1 : 0; } }
        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touchCount) throw new ArgumentException("Index out of bounds.");
            return new Touch(Now(s_PressFrame) ? TouchPhase.Began : Now(s_MoveFrame) ? TouchPhase.Moved : TouchPhase.Stationary, s_Position);
        }

        // ---- the host's side (PointerInput) ----
        internal static void Press(Vector2 position) { Sync(); s_Down = true; s_Position = position; s_PressFrame = Next(); }
        internal static void Move(Vector2 position) { Sync(); s_Position = position; s_MoveFrame = Next(); }
        internal static void Release() { Sync(); if (!s_Down) return; s_Down = false; s_ReleaseFrame = Next(); }

        /// <summary>A change made now belongs to the next frame.</summary>
        static int Next() { s_Stamp = Time.frameCount; return Time.frameCount + 1; }
        static bool Now(int frame) { Sync(); return Time.frameCount == frame || Time.frameCount == frame - 1; }
        /// <summary>Forgets the pointer when the clock went back (EngineHost.Reset).</summary>
        static void Sync()
        {
            if (Time.frameCount >= s_Stamp) return;
            s_Down = false; s_Position = Vector2.zero; s_PressFrame = s_MoveFrame = s_ReleaseFrame = -10; s_Stamp = 0;
        }
    }
}
