// Stand-in for the maker's in-house layout library (ToolSystem.Gfx): LayoutUGUIHitOnly, an area that takes the
// pointer without drawing anything; enabled switches it on and off.
using UnityEngine.UI;

namespace ToolSystem.Gfx
{
    public class LayoutUGUIHitOnly : Graphic
    {
    }
}
