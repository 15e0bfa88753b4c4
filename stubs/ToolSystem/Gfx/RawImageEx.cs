// Stand-in for the maker's in-house layout library (ToolSystem.Gfx): RawImageEx, the layout's raw image; the
// engine's RawImage does all the callers ask of it.
using UnityEngine.UI;

namespace ToolSystem.Gfx
{
    public class RawImageEx : RawImage
    {
    }
}
