// Stand-in for the maker's in-house layout library (ToolSystem.Gfx): LayoutUGUINumber, a number drawn with the
// layout's digits. Here it is a UI Text holding the number's digits.
using UnityEngine.UI;

namespace ToolSystem.Gfx
{
    public class LayoutUGUINumber : Text
    {
        public void SetNumber(int number)
        {
            text = number.ToString();
        }
    }
}
