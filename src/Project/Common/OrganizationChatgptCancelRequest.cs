namespace Project.Common
{
    /// <summary>What the cancel of an AI conversation sends: the uuid its start handed out.</summary>
    public class OrganizationChatgptCancelRequest
    {
        public string uuid = "";
    }
}
