using UnityEngine;

namespace Project.Common
{
    /// <summary>Carried by a character's model on the practice screens, which move characters in and out.</summary>
    public class CharMoveControl : MonoBehaviour
    {
    }
}
