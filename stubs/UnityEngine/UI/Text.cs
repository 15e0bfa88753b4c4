// Stand-in for the Unity engine's UI Text and its enums: it keeps its text and font settings; its preferred
// width is an estimate (the longest line's characters x fontSize x 0.5). Nothing is drawn.
using System.Linq;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter }
    public enum HorizontalWrapMode { Wrap, Overflow }
}

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        [SerializeField] float m_LineSpacing = 1f;

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public Font font { get => m_Font; set => m_Font = value; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        public TextAnchor alignment { get => m_Alignment; set => m_Alignment = value; }
        public HorizontalWrapMode horizontalOverflow { get => m_HorizontalOverflow; set => m_HorizontalOverflow = value; }
        public float lineSpacing { get => m_LineSpacing; set => m_LineSpacing = value; }
        public virtual float preferredWidth => m_Text.Split('\n').Max(l => l.Length) * m_FontSize * 0.5f;
    }
}
