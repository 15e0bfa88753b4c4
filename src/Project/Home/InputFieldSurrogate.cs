using UnityEngine;

namespace Project.Home
{
    /// <summary>
    /// Put on an input field whose on-screen keyboard must not close the page's other input (the vocabulary
    /// book's search field). The device's keyboard is not part of this build, so it only marks the field.
    /// </summary>
    public class InputFieldSurrogate : MonoBehaviour
    {
    }
}
