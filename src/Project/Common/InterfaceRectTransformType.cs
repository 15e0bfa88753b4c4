namespace Project.Common
{
    /// <summary>How InterfaceRectTransform places a UI element in its parent.</summary>
    public enum InterfaceRectTransformType
    {
        /// <summary>Stretched over the parent; position and size are the offsets from its edges.</summary>
        Free,
        /// <summary>Anchored at the parent's upper left corner.</summary>
        UpperLeft,
        /// <summary>Anchored at the parent's upper right corner.</summary>
        UpperRight,
    }
}
