using UnityEngine;

namespace Project.Home
{
    /// <summary>
    /// A shop's room: the interior it shows, whether it is being edited or only viewed, and whether its items can
    /// be moved. The room's art is a blank placeholder.
    /// </summary>
    public class InteriorView : MonoBehaviour
    {
        public enum Edit
        {
            EditItem,
            View,
        }

        public InteriorData isInteriorData;
        public Edit isEdit { get; private set; } = Edit.View;
        /// <summary>True when every item of the room can be moved.</summary>
        public bool isFurnitureMove { get; private set; }

        public void SetView(Edit edit)
        {
            isEdit = edit;
        }

        /// <summary>Makes every item of the room movable, or none.</summary>
        public void SetFurniture(bool move)
        {
            isFurnitureMove = move;
        }
    }
}
