// Stand-in for the OpenJTalk speech plug-in's namespace that the app imports without using a type from it
// (RalriTia.OpenJTalk): a namespace exists once it holds a type.
namespace RalriTia.OpenJTalk { public static class ImportedNamespace { } }
