namespace Project.Common
{
    /// <summary>The reply to the cancel of an AI conversation (its ticket given back): [code].</summary>
    public class OrganizationChatgptCancelResponse : WebApiManager.CodeOnlyResponse<OrganizationChatgptCancelResponse>
    {
    }
}
