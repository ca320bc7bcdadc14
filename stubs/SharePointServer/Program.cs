// Stand-in for a SharePoint site: answers only the forms authentication web service's Login.
// Usage: SharePointServer.exe <prefix> [user:password ...]; with no account the site is not
// in forms authentication mode.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace SharePointServer
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            XNamespace service = "http://schemas.microsoft.com/sharepoint/soap/";
            var accounts = args.Skip(1).Select(a => a.Split(new[] { ':' }, 2)).ToDictionary(a => a[0], a => a[1]);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("listening on " + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                if (context.Request.HttpMethod != "POST" || !context.Request.Url.AbsolutePath.EndsWith("/_vti_bin/authentication.asmx"))
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    continue;
                }
                XElement login = XDocument.Load(context.Request.InputStream).Descendants(service + "Login").Single();
                string username = (string)login.Element(service + "username");
                string password;
                string code = accounts.Count == 0 ? "NotInFormsAuthenticationMode"
                    : accounts.TryGetValue(username, out password) && password == (string)login.Element(service + "password") ? "NoError"
                    : "PasswordNotMatch";
                Console.WriteLine(username + " " + code);
                // The answer carries only ErrorCode and sets no cookie. SharePoint's Login, by
                // contrast, also returns CookieName and TimeoutSeconds in LoginResult and sets the
                // authentication cookie on success.
                XElement answer = new XElement(soap + "Envelope", new XElement(soap + "Body",
                    new XElement(service + "LoginResponse", new XElement(service + "LoginResult",
                        new XElement(service + "ErrorCode", code)))));
                byte[] body = Encoding.UTF8.GetBytes(answer.ToString());
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
