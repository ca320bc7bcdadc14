using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace LinkerClicker.Tests
{
    /// <summary>
    /// Runs the program once, as it starts, against the site stand-in: Program keeps its state
    /// in static fields, so Main can't start twice in one process.
    /// </summary>
    public class ProgramTests
    {
        private static readonly Type Program = typeof(MessageForm).Assembly.GetType("LinkerClicker.Program");
        private readonly string config = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        [Fact]
        public void LogsInAtStartOnTimerAndOnReauthNowShowingEachOutcomeThenExits()
        {
            string site = StartSite("alice:secret"), formsOff = StartSite(), closed = FreeUrl();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            WriteSettings(site, "secret");
            // Program's statics, its hidden form among them, are made on Main's thread, as when it runs alone.
            ManualResetEvent initialized = new ManualResetEvent(false);
            Thread main = new Thread(() =>
            {
                // Running the class constructor here makes the statics on this thread. initialized
                // is set even if it throws, so the test thread never waits forever.
                try { RuntimeHelpers.RunClassConstructor(Program.TypeHandle); }
                finally { initialized.Set(); }
                typeof(MessageForm).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            });
            main.Start();
            // Field reads only after this point. Reading a static field earlier could run the
            // class constructor on the test thread instead.
            initialized.WaitOne();
            WaitForBalloon("reauthenticated as alice on " + site + ".");
            // The timer logs in again after AuthDelay, 1 second here, with the settings reloaded.
            WriteSettings(site, "wrong");
            Reload();
            WaitForBalloon("reauthentication as alice on " + site + " failed. Username or password mismatch");
            // Stops the timer so that later balloons come only from Reauth Now clicks.
            Field<System.Threading.Timer>("tmr").Change(Timeout.Infinite, Timeout.Infinite);
            Thread.Sleep(1000); // lets the timer's last login finish
            foreach (string[] outcome in new[]
            {
                new[] { formsOff, "reauthentication as alice on " + formsOff + " failed; Server is not in Forms Authentication Mode." },
                new[] { "", "invalid or missing URL in INI File." },
                new[] { closed, "An Error occured attempted to reauthenticate the Sharepoint Server:\n" },
            })
            {
                // An empty URL writes "URL=", expected to give the missing-URL message. For
                // closed, only the text before the exception's message is matched, since
                // WaitForBalloon uses StartsWith.
                WriteSettings(outcome[0], "secret");
                Reload();
                OnUIThread(() => Click("Reauth Now"));
                WaitForBalloon(outcome[1]);
            }
            bool trayIconDisposed = false;
            Field<NotifyIcon>("ni").Disposed += delegate { trayIconDisposed = true; };
            OnUIThread(() => Click("Exit"));
            Assert.True(main.Join(10000));
            Assert.True(trayIconDisposed); // else Mono's finalizer crashes on it at the process's end
        }

        private void WriteSettings(string url, string password)
        {
            Directory.CreateDirectory(Path.Combine(config, "LinkClicker"));
            File.WriteAllLines(Path.Combine(config, "LinkClicker", "LinkClicker.ini"),
                new[] { "[Settings]", "URL=" + url, "username=alice", "password=" + password, "AuthDelay=1" });
        }

        private static void Reload()
        {
            Program.GetMethod("reload", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        private static T Field<T>(string name)
        {
            return (T)Program.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        private static bool OnUIThread(Func<bool> call)
        {
            MessageForm mf = Field<MessageForm>("mf");
            // Control.Invoke throws while the form has no handle, so this waits until the handle
            // exists.
            while (!mf.IsHandleCreated)
                Thread.Sleep(50);
            return (bool)mf.Invoke(call);
        }

        private static bool Click(string item)
        {
            // Single fails the test if the item is missing or doubled. PerformClick runs its
            // handler at once on the UI thread, where this is invoked.
            Field<NotifyIcon>("ni").ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == item).PerformClick();
            return true;
        }

        /// <summary>
        /// Under Mono a shown balloon is an open form whose Text is the balloon's text.
        /// </summary>
        private static void WaitForBalloon(string text)
        {
            bool shown = false;
            // Checks up to 200 times, 50 ms apart, for about 10 seconds in all. The check runs on
            // the UI thread and counts only forms that thread owns.
            for (int i = 0; i < 200 && !(shown = OnUIThread(() => Application.OpenForms.Cast<Form>().Any(f => f.Text.StartsWith(text) && !f.InvokeRequired))); i++)
                Thread.Sleep(50);
            Assert.True(shown, text);
        }

        private static string StartSite(params string[] accounts)
        {
            string url = FreeUrl();
            MethodInfo main = Assembly.Load("SharePointServer").EntryPoint;
            // The thread is a background thread, so the server's endless loop doesn't keep the
            // test process alive.
            new Thread(() => main.Invoke(null, new object[] { new[] { url }.Concat(accounts).ToArray() })) { IsBackground = true }.Start();
            return url;
        }

        private static string FreeUrl()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            return url;
        }
    }
}
