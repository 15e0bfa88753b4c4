// Stand-in for the natural-language platform's namespace that the app imports without using a type from it
// (Teltebex.NLPlatform): a namespace exists once it holds a type.
namespace Teltebex.NLPlatform { public static class ImportedNamespace { } }
