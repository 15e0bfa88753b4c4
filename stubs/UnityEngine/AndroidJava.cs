// Stand-in for the Unity engine: the Android Java bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaProxy).
// There is no Java: every call is recorded, and a small table answers what the app's Android code needs (the
// activity, its package version, AudioManager volumes, builders, SoundPool loading and playing, whose
// load-complete listener proxy is called back on the next frame). Anything else answers a default value:
// 0, false, null, or a new object where an object is asked for.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        /// <summary>Every use of the bridge, oldest first: "new Class(args)", "Class.method(args)", "Class.field",
        /// and proxy callbacks as "Interface.method(args)". The host and tests read it.</summary>
        public static List<string> Calls { get; } = new List<string>();

        internal readonly string m_ClassName;
        internal readonly Dictionary<string, object> m_Fields = new Dictionary<string, object>();

        public AndroidJavaObject(string className, params object[] args) : this(className, false) => Calls.Add($"new {className}({Show(args)})");
        internal AndroidJavaObject(string className, bool unused) { m_ClassName = className ?? ""; }

        public void Call(string methodName, params object[] args) => Invoke(methodName, args);
        public T Call<T>(string methodName, params object[] args) => As<T>(Invoke(methodName, args));
        public T GetStatic<T>(string fieldName) => As<T>(Field(fieldName));
        public T Get<T>(string fieldName) => As<T>(Field(fieldName));
        public void Dispose() { }

        object Invoke(string method, object[] args)
        {
            args = args ?? new object[0];
            Calls.Add($"{m_ClassName}.{method}({Show(args)})");
            if (s_Answers.TryGetValue(m_ClassName + "." + method, out var answer)) return answer(this, args);
            if (m_ClassName.EndsWith("$Builder"))
                return method == "build" ? New(m_ClassName.Substring(0, m_ClassName.Length - "$Builder".Length)) : this;
            return null;
        }

        object Field(string field)
        {
            Calls.Add($"{m_ClassName}.{field}");
            if (m_Fields.TryGetValue(field, out var v)) return v;
            return s_Answers.TryGetValue(m_ClassName + "." + field, out var answer) ? answer(this, new object[0]) : null;
        }

        internal static AndroidJavaObject New(string className, params (string field, object value)[] fields)
        {
            var o = new AndroidJavaObject(className, false);
            foreach (var (f, v) in fields) o.m_Fields[f] = v;
            return o;
        }

        static T As<T>(object v)
        {
            if (v is T t) return t;
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)New("java.lang.Object");
            if (v is IConvertible && (typeof(T).IsPrimitive || typeof(T) == typeof(string)))
                return (T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture);
            return default;
        }

        internal static string Show(object[] args) => string.Join(", ", (args ?? new object[0]).Select(a => a switch
        {
            null => "null",
            string s => "\"" + s + "\"",
            bool b => b ? "true" : "false",
            AndroidJavaProxy p => p.javaInterface.m_ClassName,
            AndroidJavaObject o => o.m_ClassName,
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => a.ToString(),
        }));

        int Next(string counter)
        {
            int n = m_Fields.TryGetValue(counter, out var v) ? (int)v + 1 : 1;
            m_Fields[counter] = n;
            return n;
        }

        // ---- the answers: "Class.method" or "Class.field" ----

        const string Activity = "com.unity3d.player.UnityPlayerActivity";
        static readonly Dictionary<string, Func<AndroidJavaObject, object[], object>> s_Answers = new Dictionary<string, Func<AndroidJavaObject, object[], object>>
        {
            ["com.unity3d.player.UnityPlayer.currentActivity"] = (o, a) => New(Activity),
            [Activity + ".getPackageManager"] = (o, a) => New("android.content.pm.PackageManager"),
            [Activity + ".getSystemService"] = (o, a) => New(a.Length > 0 && a[0] as string == "audio" ? "android.media.AudioManager" : "java.lang.Object"),
            ["android.content.pm.PackageManager.getPackageInfo"] = (o, a) =>
                New("android.content.pm.PackageInfo", ("packageName", a.Length > 0 ? a[0] : null), ("versionCode", 1), ("versionName", Application.version)),
            ["android.media.AudioManager.getStreamVolume"] = (o, a) => 5,
            ["android.media.AudioManager.getStreamMaxVolume"] = (o, a) => 7,
            ["android.media.SoundPool.setOnLoadCompleteListener"] = (o, a) => { o.m_Fields["listener"] = a.Length > 0 ? a[0] : null; return null; },
            ["android.media.SoundPool.load"] = (o, a) => LoadSound(o, a.Length > 0 ? a[0] as string : null),
            ["android.media.SoundPool.play"] = (o, a) => a.Length > 0 && o.m_Fields.ContainsKey("loaded " + a[0]) ? o.Next("stream") : 0,
            ["android.media.SoundPool.unload"] = (o, a) => a.Length > 0 && o.m_Fields.Remove("loaded " + a[0]),
        };

        /// <summary>A readable file gets a new sound id, and the listener hears onLoadComplete(pool, id, 0) on the next
        /// frame; a missing file gets 0, as SoundPool.load does.</summary>
        static object LoadSound(AndroidJavaObject pool, string path)
        {
            if (path == null || !File.Exists(path)) return 0;
            int id = pool.Next("sound");
            pool.m_Fields["loaded " + id] = true;
            if (pool.m_Fields.TryGetValue("listener", out var l) && l is AndroidJavaProxy listener)
                EngineHost.After(0f, () => listener.Invoke("onLoadComplete", pool, id, 0));
            return id;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, false) { }
    }

    public class AndroidJavaProxy
    {
        public readonly AndroidJavaClass javaInterface;
        public AndroidJavaProxy(string javaInterface) { this.javaInterface = new AndroidJavaClass(javaInterface); }

        /// <summary>The Java side calling the interface: runs this proxy's method of that name and number of arguments.</summary>
        internal object Invoke(string methodName, params object[] args)
        {
            AndroidJavaObject.Calls.Add($"{javaInterface.m_ClassName}.{methodName}({AndroidJavaObject.Show(args)})");
            var m = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length == args.Length);
            if (m == null) { Debug.LogError($"No such proxy method: {GetType()}.{methodName}"); return null; }
            var ps = m.GetParameters();
            var values = args.Select((a, i) => a == null || ps[i].ParameterType.IsInstanceOfType(a) ? a : Convert.ChangeType(a, ps[i].ParameterType, CultureInfo.InvariantCulture)).ToArray();
            return EngineHost.Guard(() => m.Invoke(this, values));
        }
    }
}
