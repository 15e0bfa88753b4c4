// Stand-in for the OpenCV for Unity plug-in's namespace that the app imports without using a type from it
// (OpenCVForUnity.CoreModule): a namespace exists once it holds a type.
namespace OpenCVForUnity.CoreModule { public static class ImportedNamespace { } }
