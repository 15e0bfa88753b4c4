using UnityEngine;

namespace Project.Home
{
    /// <summary>A visited friend's shop: its room is made from the friend's interior and taken away on leaving.</summary>
    public class InteriorViewController : MonoBehaviour
    {
        public InteriorView isInteriorView { get; private set; }

        public void Create(InteriorData interiorData)
        {
            GameObject room = new GameObject("FriendInterior");
            room.transform.SetParent(transform, false);
            isInteriorView = room.AddComponent<InteriorView>();
            isInteriorView.isInteriorData = interiorData;
        }

        public void Destroy()
        {
            if (isInteriorView != null)
            {
                Object.Destroy(isInteriorView.gameObject);
                isInteriorView = null;
            }
        }
    }
}
