namespace Project.Common
{
    /// <summary>A notice shown in the news popup.</summary>
    public class News
    {
        public int newsType;
        public string newsTitle;
        public string newsText;
        public string updateDate;
        public bool isNew;
    }
}
