// Stand-in for UniTask's async LINQ namespace (Cysharp.Threading.Tasks.Linq): the app imports it and uses none of it.
namespace Cysharp.Threading.Tasks.Linq
{
    internal static class Placeholder { }
}
