using UnityEngine;

namespace Project.Home
{
    /// <summary>The owner's shop: its room.</summary>
    public class InteriorController : MonoBehaviour
    {
        public InteriorView isInteriorView;
    }
}
