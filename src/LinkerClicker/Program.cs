/*
 * Runs a tray-icon program that repeatedly logs into a SharePoint server with forms
 * authentication, using a URL, user name, password and interval read from an INI file. Main builds
 * the icon and menu, calls reload, then CreateTimer; each timer tick or "Reauth Now" click calls
 * TimerCall, which runs the login on a new thread and passes the result to finishlogin. Outcomes
 * and errors appear as balloon tips posted through a hidden form. "Exit" only sets a shared flag,
 * which a watcher thread turns into Application.Exit.
 */
using JaltaVan.Configuration;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Application;
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace LinkerClicker
{
    internal class Program
    {
        /// <summary>
        /// Written by the menu handler on the UI thread and polled by the watcher thread in Main;
        /// volatile makes the spinning loop see the new value.
        /// </summary>
        private static volatile bool quitapp = false;
        private static INIFile ifile = null;
        private static NotifyIcon ni = null;
        private static ContextMenuStrip rightclickmenu = null;
        /// <summary>
        /// Resolves to LinkClicker\LinkClicker.ini inside the current user's roaming
        /// application-data folder.
        /// </summary>
        private static string minifile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LinkClicker" + Path.DirectorySeparatorChar + "LinkClicker.ini");
        private static MessageForm mf = new MessageForm();
        private static TimeSpan AuthDelay;
        private static Uri ServerUri;
        private static string loginName;
        private static string loginpassword;
        private static FormsAuthenticationLoginInfo authinfo;
        private static System.Threading.Timer tmr = null;

        /// <summary>
        /// Rebuilds every connection setting from the INI file; it must run before CreateTimer,
        /// because the timer period and each login read these fields.
        /// </summary>
        private static void reload()
        {
            ifile = new INIFile(minifile);
            string Server = ifile["Settings"]["URL"].Value;
            // An empty URL leaves ServerUri null; a non-empty one must parse as an absolute URI or
            // the Uri constructor throws out of reload.
            if (Server.Length == 0)
                ServerUri = null;
            else
                ServerUri = new Uri(Server);
            loginName = ifile["Settings"]["username"].GetValue<string>("username");
            loginpassword = ifile["Settings"]["password"].GetValue<string>("password");
            // The setting is whole seconds: 900 gives TimeSpan(0,0,0,900), a 15-minute period.
            AuthDelay = new TimeSpan(0, 0, 0, ifile["Settings"]["AuthDelay"].GetValue<int>(900));
            authinfo = new FormsAuthenticationLoginInfo(loginName, loginpassword);
        }



        
        private static void CreateTimer()
        {
            // Disposing any earlier timer first keeps only one timer firing.
            if (tmr != null)
            {
                tmr.Dispose();
                tmr = null;
            }
            // The call below logs in at once; the timer logs in again every AuthDelay on a pool
            // thread.
            tmr = new System.Threading.Timer(
                TimerCall,
                null,
                AuthDelay,
                AuthDelay);

            TimerCall(null);

        }


        private static void TimerCall(object o)
        {
            // Each call starts its own thread, so the timer callback and the menu handler return
            // at once while the network login runs.
            new Thread(delegate()
            {
                try
                {
                    Authentication auth = new Authentication(ServerUri);
                    LoginResult result = auth.Login(loginName, loginpassword);
                    finishlogin(result);
                }
                catch (NullReferenceException)
                {
                    // Any NullReferenceException is reported as a bad URL; other failures,
                    // including the ArgumentOutOfRangeException from finishlogin, show their own
                    // message. Both balloons are posted through the hidden form's BeginInvoke so
                    // they run on the UI thread.
                    mf.BeginInvoke((MethodInvoker)delegate { ni.ShowBalloonTip(10000, "Error", "invalid or missing URL in INI File.", ToolTipIcon.Error); });
                }
                catch (Exception ex)
                {
                    mf.BeginInvoke((MethodInvoker)delegate { ni.ShowBalloonTip(10000, "Error", "An Error occured attempted to reauthenticate the Sharepoint Server:\n"+ex.Message, ToolTipIcon.Error); });
                }
            }).Start();
        }

        private static void finishlogin(LoginResult resultitem)
        {
            string format;
            string title;
            ToolTipIcon icon = ToolTipIcon.Info;
            // Only three result codes are handled; any other throws, and TimerCall's general catch
            // turns that into an error balloon.
            switch (resultitem.ErrorCode)
            {
                case LoginErrorCode.NoError:
                    icon = ToolTipIcon.Info;
                    title = "Sharepoint reauthenticated.";
                    format = "reauthenticated as {0} on {1}.";
                    break;

                case LoginErrorCode.NotInFormsAuthenticationMode:
                    icon = ToolTipIcon.Error;
                    title = "reauthentication failure";
                    format = "reauthentication as {0} on {1} failed; Server is not in Forms Authentication Mode.";
                    break;

                case LoginErrorCode.PasswordNotMatch:
                    icon = ToolTipIcon.Error;
                    title = "reauthentication failure";
                    format = "reauthentication as {0} on {1} failed. Username or password mismatch";
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
            // {0} becomes the configured user name and {1} the server URI, so a password mismatch
            // for user "jo" reads "reauthentication as jo on <server> failed. Username or password
            // mismatch".
            string text = string.Format(format, loginName, ServerUri.ToString());
            mf.BeginInvoke((MethodInvoker)delegate { ni.ShowBalloonTip(10000, title, text, icon); });
        }

        private static void Main(string[] args)
        {
            mf.Visible = false;
            // The hidden form's handle lets the login threads show their balloons on this UI thread.
            IntPtr mfhandle = mf.Handle;
            ni = new NotifyIcon();
            ni.Text = "Automatic Link Clicker";
            ni.Icon = Icon.FromHandle(SPAuth.lockicon.GetHicon());
            ni.Visible = true;
            rightclickmenu = new ContextMenuStrip();
            rightclickmenu.Items.Add("Reauth Now").Click+=new EventHandler(ReAuth_Click);
            rightclickmenu.Items.Add("Exit").Click += new System.EventHandler(Exit_Click);
            ni.ContextMenuStrip = rightclickmenu;
            reload();
            CreateTimer();
            // This thread spins until Exit_Click sets quitapp, then calls Application.Exit, which
            // makes Application.Run below return.
            Thread t = new Thread(delegate()
            {
                while (!quitapp)
                {
                }
                Application.Exit();
            });
            t.Start();
            Application.Run();
            // After the message loop ends, the timer is stopped and the tray icon disposed so it
            // leaves the notification area.
            tmr.Dispose();
            ni.Dispose();
        }





        private static void ReAuth_Click(object sender, EventArgs e)
        {
            // Runs the same login as a timer tick without changing the timer's schedule.
            TimerCall(null);
        }

        private static void Exit_Click(object sender, EventArgs e)
        {
            // Only sets the flag; the watcher thread started in Main performs the actual exit.
            quitapp = true;
        }


    }
}
