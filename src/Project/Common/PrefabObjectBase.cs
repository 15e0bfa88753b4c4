using UnityEngine;

namespace Project.Common
{
    /// <summary>
    /// The base of the screen prefabs. Each prefab sets its options in OptionSetting, which runs when the
    /// prefab wakes, before any Start; a prefab sets isReady once it has set itself up, for the screen that
    /// watches it.
    /// </summary>
    public abstract class PrefabObjectBase : MonoBehaviour
    {
        /// <summary>True once the prefab has finished setting itself up.</summary>
        public bool isReady = false;

        protected virtual void Awake()
        {
            OptionSetting();
        }

        /// <summary>Sets the prefab's options; by default there are none.</summary>
        public virtual void OptionSetting()
        {
        }
    }
}
