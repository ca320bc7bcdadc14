// Stand-in for Microsoft's SharePoint client runtime, which no registry here serves:
// only the members that LinkerClicker calls.
namespace Microsoft.SharePoint.Client
{
    public class FormsAuthenticationLoginInfo
    {
        public FormsAuthenticationLoginInfo(string loginName, string password)
        {
        }
    }
}
