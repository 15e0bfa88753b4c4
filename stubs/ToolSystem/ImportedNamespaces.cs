// Stand-in for the maker's ToolSystem namespaces that the app imports without using a type from them
// (ToolSystem.Network): a namespace exists once it holds a type.
namespace ToolSystem.Network { public static class ImportedNamespace { } }
