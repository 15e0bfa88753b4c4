namespace Project.Common.UI
{
    /// <summary>The app's UI namespace, which the practice screens import without using a type from it: a namespace exists once it holds a type.</summary>
    public static class ImportedNamespace
    {
    }
}
