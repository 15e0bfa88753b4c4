namespace Project.Common
{
    /// <summary>Where a character stands on the screen: its centre, depth (sibling order), scale, and the position's name.</summary>
    [System.Serializable]
    public class Position
    {
        public string Name = "";
        public float CenterX;
        public float CenterY;
        public int Depth;
        public int ScaleX = 1;
        public int ScaleY = 1;
    }
}
