// Stand-in for the Unity engine's namespaces that the app imports without using a type from them
// (UnityEngine.Animations, UnityEngine.Audio, UnityEngine.Rendering, TMPro): a namespace exists once it holds a type.
namespace UnityEngine.Animations { public static class ImportedNamespace { } }
namespace UnityEngine.Audio { public static class ImportedNamespace { } }
namespace UnityEngine.Rendering { public static class ImportedNamespace { } }
namespace TMPro { public static class ImportedNamespace { } }
