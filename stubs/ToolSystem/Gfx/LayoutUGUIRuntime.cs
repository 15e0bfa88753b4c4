// Stand-in for the maker's in-house layout library (ToolSystem.Gfx): LayoutUGUIRuntime, the component on a
// layout prefab's root. Layout.Root is the root view (the view of the UguiInfoComponent on the same object,
// else one of its own); the layout is ready once the runtime has started. The textures it collects and pastes
// are blank placeholders, one a pack.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ToolSystem.Gfx
{
    public class LayoutUGUIRuntime : MonoBehaviour
    {
        /// <summary>The texture a layout draws from one pack.</summary>
        public class TextureSet
        {
            internal readonly TexUVFilePack Pack;
            internal readonly Texture2D Texture;
            internal TextureSet(TexUVFilePack pack)
            {
                Pack = pack;
                Texture = (Texture2D)Assets.Blank(typeof(Texture2D), pack != null ? pack.name : "");
            }
        }

        /// <summary>The layout's view tree.</summary>
        public class LayoutTree
        {
            readonly LayoutUGUIRuntime m_Runtime;
            AbsoluteLayout m_Own;
            internal LayoutTree(LayoutUGUIRuntime runtime) { m_Runtime = runtime; }

            public AbsoluteLayout Root
            {
                get
                {
                    var info = m_Runtime.GetComponent<UguiInfoComponent>();
                    return info != null ? info.View : m_Own ?? (m_Own = new AbsoluteLayout(m_Runtime.gameObject));
                }
            }
        }

        [NonSerialized] LayoutTree m_Layout;
        [NonSerialized] bool m_Ready;
        [NonSerialized] TexUVListManager[] m_UvManagers = new TexUVListManager[0];
        [NonSerialized] TextureSet[] m_Pasted = new TextureSet[0];

        public LayoutTree Layout => m_Layout ?? (m_Layout = new LayoutTree(this));
        /// <summary>True once the runtime has started (its layout is built).</summary>
        public bool IsReady => m_Ready;
        /// <summary>Whether the layout redraws each frame; only kept.</summary>
        public bool IsUpdate { get; set; }

        void Start() => m_Ready = true;

        public void Initialize(TexUVListManager[] uvManagers) => m_UvManagers = uvManagers ?? new TexUVListManager[0];

        /// <summary>One texture set for each pack that this runtime was initialised with.</summary>
        public TextureSet[] CollectUseTextureSet(TexUVFilePack[] packs) =>
            (packs ?? new TexUVFilePack[0]).Where(p => m_UvManagers.Any(m => m != null && m.Pack == p)).Select(p => new TextureSet(p)).ToArray();

        public void PasteTexture(TextureSet[] textureSets) => m_Pasted = textureSets ?? new TextureSet[0];
    }
}
