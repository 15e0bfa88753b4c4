namespace Project.Common
{
    /// <summary>A question of a mini game as its end reports it: the word's id, the time taken in ms, and 1 if answered right (else 0).</summary>
    public class OrgGame
    {
        public int Id;
        public int timeUp;
        public int Count;
    }
}
