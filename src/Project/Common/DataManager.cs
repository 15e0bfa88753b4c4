using UnityEngine;

namespace Project.Common
{
    /// <summary>
    /// Hands out the app's data and art: prefabs and texts from Resources, lesson data from AssetBundles.
    /// Boot creates it once; it is kept across scene loads.
    /// </summary>
    public partial class DataManager : MonoBehaviour
    {
        public static DataManager Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>The letterbox image that frames the Envision screens.</summary>
        public GameObject GetLeterBoxEnvision()
        {
            return Resources.Load<GameObject>("Prefabs/UI/envision_letterbox");
        }
    }
}
