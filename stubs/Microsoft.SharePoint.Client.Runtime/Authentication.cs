// Stand-in for Microsoft's SharePoint client runtime, which no registry here serves:
// a SOAP client of the site's forms authentication web service, with only the members
// that LinkerClicker calls.
using System;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client.Application
{
    public enum LoginErrorCode
    {
        NoError,
        NotInFormsAuthenticationMode,
        PasswordNotMatch
    }

    public class LoginResult
    {
        public LoginErrorCode ErrorCode { get; set; }
    }

    public class Authentication
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Service = "http://schemas.microsoft.com/sharepoint/soap/";
        private readonly Uri url;

        public Authentication(Uri site)
        {
            url = new Uri(site.AbsoluteUri.TrimEnd('/') + "/_vti_bin/authentication.asmx");
        }

        public LoginResult Login(string username, string password)
        {
            XElement request = new XElement(Soap + "Envelope", new XElement(Soap + "Body",
                new XElement(Service + "Login", new XElement(Service + "username", username), new XElement(Service + "password", password))));
            using (WebClient client = new WebClient())
            {
                client.Headers["Content-Type"] = "text/xml; charset=utf-8";
                client.Headers["SOAPAction"] = "\"" + Service + "Login\"";
                XDocument answer = XDocument.Parse(client.UploadString(url, request.ToString()));
                string code = answer.Descendants(Service + "LoginResult").Elements(Service + "ErrorCode").Single().Value;
                return new LoginResult { ErrorCode = (LoginErrorCode)Enum.Parse(typeof(LoginErrorCode), code) };
            }
        }
    }
}
