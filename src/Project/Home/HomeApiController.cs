using UnityEngine;

namespace Project.Home
{
    /// <summary>The home being visited: the friend's shop number, its name and its interior.</summary>
    public class HomeApiController : MonoBehaviour
    {
        public int shopNo;
        public string shopName = "";
        public InteriorData isInteriorData;
    }
}
