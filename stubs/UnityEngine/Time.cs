// Stand-in for the Unity engine's Time: a simulated clock that the frame loop advances by a fixed step.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime => EngineHost.FrameTime;
        public static int frameCount { get; internal set; }
    }
}
