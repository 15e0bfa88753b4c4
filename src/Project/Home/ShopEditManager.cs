using UnityEngine;

namespace Project.Home
{
    /// <summary>The shops' rooms: the owner's, a visited friend's, and the item selected on the map (-1 for none).</summary>
    public class ShopEditManager : MonoBehaviour
    {
        public static ShopEditManager Instance { get; private set; }

        public InteriorController isInteriorController;
        public InteriorViewController isInteriorViewController;
        public int m_selectedItemIdOnMap = -1;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
