// Stand-in for the Unity engine's Resources and its asset types without art: prefabs come from the host's
// prefab table, text assets from the data folder (data/Resources/PATH.*), a ScriptableObject asset from its
// data file (data/Resources/PATH.json: its serialized fields, a reference to art given by the art's name); art
// that isn't there (sprites, textures, clips, fonts) is a blank placeholder named after its path.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            var prefab = SceneBuilder.GetPrefab(path);
            if (prefab != null && (type == typeof(Object) || type == typeof(GameObject))) return prefab;
            if (prefab != null && typeof(Component).IsAssignableFrom(type)) return prefab.GetComponent(type);
            var file = Assets.FindFile(Path.Combine(Application.dataPath, "Resources"), path);
            if (file != null && (type == typeof(Object) || type == typeof(TextAsset))) return Assets.Text(file);
            if (file != null && typeof(ScriptableObject).IsAssignableFrom(type)) return Assets.Scriptable(file, type);
            if (Assets.IsArt(type)) return Assets.Blank(type, Path.GetFileName(path));
            return null;
        }
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { m_IsDone = true };
    }

    public class TextAsset : Object
    {
        internal byte[] m_Bytes = new byte[0];
        public TextAsset() { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text); }
        public string text => Encoding.UTF8.GetString(m_Bytes).TrimStart('\uFEFF');
        public byte[] bytes => m_Bytes;
        /// <summary>The text, as Unity's TextAsset gives it.</summary>
        public override string ToString() => text;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    internal static class Assets
    {
        static readonly Type[] s_Art = { typeof(Texture), typeof(Sprite), typeof(AudioClip), typeof(Font), typeof(Material), typeof(AnimationClip), typeof(RuntimeAnimatorController) };
        internal static bool IsArt(Type t) => s_Art.Any(a => a.IsAssignableFrom(t));

        /// <summary>A blank asset of a type (a placeholder for art, an empty text, a new ScriptableObject).</summary>
        internal static Object Blank(Type type, string name)
        {
            if (type.IsAbstract) type = type == typeof(Texture) ? typeof(Texture2D) : null;
            if (type == null) return null;
            var o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }

        internal static Object Copy(Object original)
        {
            var copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
            copy.m_InstanceId = Object.NewId();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        /// <summary>The file at folder/path with any extension, if there is one.</summary>
        internal static string FindFile(string folder, string path)
        {
            var dir = Path.Combine(folder, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            var name = Path.GetFileName(path);
            return Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name || Path.GetFileName(f) == name);
        }

        internal static TextAsset Text(string file) => new TextAsset { name = Path.GetFileNameWithoutExtension(file), m_Bytes = File.ReadAllBytes(file) };

        /// <summary>A ScriptableObject asset from its data file: a JSON object of its serialized fields (an enum by
        /// its name or number); a reference to art is the art's name, a blank placeholder of that name.</summary>
        internal static Object Scriptable(string file, Type type)
        {
            var asset = (ScriptableObject)Activator.CreateInstance(type, true);
            asset.name = Path.GetFileNameWithoutExtension(file);
            var serializer = JsonSerializer.Create(new JsonSerializerSettings
            {
                ContractResolver = new SerializedFields(),
                Converters = { new ArtByName() },
                MissingMemberHandling = MissingMemberHandling.Ignore,
            });
            using (var reader = new JsonTextReader(new StringReader(File.ReadAllText(file)))) serializer.Populate(reader, asset);
            return asset;
        }

        /// <summary>The fields Unity serializes (public or [SerializeField]), no properties.</summary>
        sealed class SerializedFields : DefaultContractResolver
        {
            protected override System.Collections.Generic.IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var fields = new System.Collections.Generic.List<JsonProperty>();
                for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(SceneBuilder.IsSerialized))
                    {
                        var property = CreateProperty(f, MemberSerialization.Fields);
                        property.Readable = property.Writable = true;
                        fields.Add(property);
                    }
                return fields;
            }
        }

        /// <summary>Art given by its name: a blank placeholder of that name.</summary>
        sealed class ArtByName : JsonConverter
        {
            public override bool CanConvert(Type objectType) => IsArt(objectType);
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
                reader.TokenType == JsonToken.String ? Blank(objectType, (string)reader.Value) : null;
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteValue(((Object)value)?.name);
        }
    }
}
