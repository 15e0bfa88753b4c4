// Stand-in for the Unity engine's Application, Screen and SystemInfo: a portrait phone whose folders the host
// chooses. OpenURL records the address (the host shows it) instead of opening a browser or a mail client.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static string s_Persistent = Path.Combine(Path.GetTempPath(), "unity-persistent");
        public static string persistentDataPath { get => s_Persistent; internal set { s_Persistent = value; Directory.CreateDirectory(value); } }
        public static string temporaryCachePath { get { var p = Path.Combine(persistentDataPath, "cache"); Directory.CreateDirectory(p); return p; } }
        /// <summary>The folder of the app's shipped data (Resources, AssetBundles); the host sets it.</summary>
        public static string dataPath { get; set; } = "data";
        public static string identifier => "jp.example.englishstudy";
        public static string version { get; set; } = "1.0.0";
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>Every address the app asked to open, oldest first.</summary>
        public static List<string> OpenedUrls { get; } = new List<string>();
        public static void OpenURL(string url) { OpenedUrls.Add(url); Debug.Log("OpenURL " + url); }
        public static void Quit() => EngineHost.Quit();
    }

    public static class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
    }

    public static class SystemInfo
    {
        public static string deviceModel => "Stand-in Phone";
        public static string operatingSystem => "Android OS 13 / API-33";
        public static string deviceUniqueIdentifier => "0000-stand-in-device";
    }
}
