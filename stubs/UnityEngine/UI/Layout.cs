// Stand-in for the Unity engine's UI layout parts: layout groups, ContentSizeFitter, CanvasScaler, RectMask2D,
// LayoutRebuilder and LayoutUtility. They keep the settings the code gives them; layout itself is not computed
// (the rebuild calls do nothing), except LayoutUtility's preferred width of a Text.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Holds layout settings as plain fields; LayoutGroup's padding is copied per owner so clones
    /// don't share one.
    /// </summary>
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] RectOffset m_Padding = new RectOffset();

        /// <summary>Each component has its own RectOffset (Instantiate would otherwise share the original's).</summary>
        public RectOffset padding
        {
            get { if (m_Padding == null || !ReferenceEquals(m_Padding.m_Owner, this)) m_Padding = (m_Padding ?? new RectOffset()).CopyFor(this); return m_Padding; }
            set => m_Padding = value;
        }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual void SetLayoutVertical() { }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] float m_Spacing;
        [SerializeField] bool m_ChildForceExpandWidth = true;
        [SerializeField] bool m_ChildForceExpandHeight = true;
        [SerializeField] bool m_ChildControlWidth = true;
        [SerializeField] bool m_ChildControlHeight = true;

        public float spacing { get => m_Spacing; set => m_Spacing = value; }
        public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set => m_ChildForceExpandWidth = value; }
        public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set => m_ChildForceExpandHeight = value; }
        public bool childControlWidth { get => m_ChildControlWidth; set => m_ChildControlWidth = value; }
        public bool childControlHeight { get => m_ChildControlHeight; set => m_ChildControlHeight = value; }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField] Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] int m_ConstraintCount = 2;

        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
        public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = Mathf.Max(1, value); }
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, PreferredSize }

        [SerializeField] FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] FitMode m_VerticalFit = FitMode.Unconstrained;

        public FitMode horizontalFit { get => m_HorizontalFit; set => m_HorizontalFit = value; }
        public FitMode verticalFit { get => m_VerticalFit; set => m_VerticalFit = value; }
        public virtual void SetLayoutVertical() { }
    }

    public class CanvasScaler : UIBehaviour
    {
        /// <summary>
        /// Default 1080x1920 in this stub; Unity's CanvasScaler defaults to 800x600.
        /// </summary>
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(1080f, 1920f);
        public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }
    }

    public class RectMask2D : UIBehaviour
    {
        [SerializeField] Vector4 m_Padding;
        public Vector4 padding { get => m_Padding; set => m_Padding = value; }
    }

    public class LayoutRebuilder
    {
        LayoutRebuilder() { }
        /// <summary>
        /// Empty in this stub, so sizes stay as set; Unity recomputes the layout under layoutRoot
        /// at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public static class LayoutUtility
    {
        /// <summary>The preferred width of the Text on the rect's object (the estimate Text gives), else 0.</summary>
        public static float GetPreferredWidth(RectTransform rect)
        {
            // Only a Text counts in this stub; Unity weighs every layout element on the object by
            // priority.
            var text = rect != null ? rect.GetComponent<Text>() : null;
            return text != null && text.isActiveAndEnabled ? text.preferredWidth : 0f;
        }
    }
}
