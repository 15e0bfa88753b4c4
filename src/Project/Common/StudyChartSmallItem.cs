namespace Project.Common
{
    /// <summary>A study map's lowest-level entry: cleared out of all, under a label.</summary>
    public class StudyChartSmallItem
    {
        public int mapIndex;
        public string labelName;
        public int denominator;
        public int molecule;
    }
}
