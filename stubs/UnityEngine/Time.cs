// Stand-in for the Unity engine's Time: a simulated clock that the frame loop advances by a fixed step.
namespace UnityEngine
{
    public static class Time
    {
        /// <summary>Counted in frames, so a second of frames is exactly one second.</summary>
        public static float time => (float)((double)frameCount / EngineHost.FramesPerSecond);
        public static float deltaTime => EngineHost.FrameTime;
        public static int frameCount { get; internal set; }
    }
}
