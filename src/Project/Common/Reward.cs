namespace Project.Common
{
    /// <summary>An item and points given for a clear.</summary>
    public class Reward
    {
        public int itemType;
        public int itemId;
        public int itemNum;
        public int pointType;
        public int pointNum;
    }
}
