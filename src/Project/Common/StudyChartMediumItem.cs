namespace Project.Common
{
    /// <summary>A study map's middle-level entry: a content's clear rate.</summary>
    public class StudyChartMediumItem
    {
        public int contentsId;
        public int subContentsId;
        public int clearRate;
        public int nextView;
    }
}
