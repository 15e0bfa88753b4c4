// Stand-in for the maker's in-house layout library (ToolSystem.Gfx): TexUVFilePack, an asset naming the
// textures and UV rectangles a layout draws with, and TexUVListManager, the lookup made from it that a
// LayoutUGUIRuntime is initialised with. Art is a blank placeholder, so they only carry the pack.
using UnityEngine;

namespace ToolSystem.Gfx
{
    public class TexUVFilePack : ScriptableObject
    {
        public TexUVListManager CreateUvManager() => new TexUVListManager(this);
    }

    public class TexUVListManager
    {
        internal readonly TexUVFilePack Pack;
        internal TexUVListManager(TexUVFilePack pack) { Pack = pack; }
    }
}
