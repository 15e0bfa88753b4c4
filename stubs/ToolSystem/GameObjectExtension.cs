// Stand-in for the maker's ToolSystem.Unity helpers: GameObject.SetParent, putting an object under another
// object's transform as Transform.SetParent does.
using UnityEngine;

namespace ToolSystem.Unity
{
    public static class GameObjectExtension
    {
        public static void SetParent(this GameObject gameObject, GameObject parent, bool worldPositionStays = true)
        {
            gameObject.transform.SetParent(parent != null ? parent.transform : null, worldPositionStays);
        }
    }
}
