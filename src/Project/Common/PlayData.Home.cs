namespace Project.Common
{
    /// <summary>The general user's home: the owner's shop, and whether a shop was visited from the guild member list.</summary>
    public partial class PlayData
    {
        public int isStoreNo;
        public string isStoreName = "";
        public bool isGuildMemberView;
    }
}
