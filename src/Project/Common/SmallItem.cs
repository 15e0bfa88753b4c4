namespace Project.Common
{
    /// <summary>The content being played: its id, name and the battery it takes.</summary>
    public class SmallItem
    {
        public int id;
        public string smallItemName = "";
        public int battery;
    }
}
