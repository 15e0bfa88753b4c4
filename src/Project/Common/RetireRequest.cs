namespace Project.Common
{
    /// <summary>What a lesson given up reports: the part it was given up at and the mode.</summary>
    public class RetireRequest
    {
        public int retirePart;
        public int lpt;
    }
}
