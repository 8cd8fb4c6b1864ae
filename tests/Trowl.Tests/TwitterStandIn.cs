using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Trowl.Properties;
using Xunit;

namespace Trowl.Tests
{
    [CollectionDefinition("Twitter")]
    public class TwitterCollection : ICollectionFixture<TwitterStandIn>
    {
    }

    /// <summary>
    /// Starts the Twitter stand-in (stubs/twitter/run.sh) with its example seed on a free port and
    /// sends this process's web requests through it, as http_proxy does for the program.
    /// </summary>
    public sealed class TwitterStandIn : IDisposable
    {
        public static readonly string Root = FindRoot();
        public readonly int Port;
        private readonly Process process;

        public TwitterStandIn()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            ProcessStartInfo start = new ProcessStartInfo("bash", "stubs/twitter/run.sh")
            {
                WorkingDirectory = Root,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["PORT"] = Port.ToString();
            process = Process.Start(start);
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("listening"))
            {
            }
            if (line == null)
                throw new InvalidOperationException("The Twitter stand-in did not start.");
            process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", Port);
        }

        /// <summary>
        /// A connection acting as a user of the example seed.
        /// </summary>
        public static TwitterConnection As(string user)
        {
            string seed = File.ReadAllText(Path.Combine(Root, "stubs/twitter/seed.json"));
            Match m = Regex.Match(seed, "\"screen_name\": \"" + user + "\".*?\"token\": \"([^\"]+)\", \"token_secret\": \"([^\"]+)\"", RegexOptions.Singleline);
            return new TwitterConnection { Token = m.Groups[1].Value, TokenSecret = m.Groups[2].Value };
        }

        public static TrowlTwitterAccount Account(string user, long id, params string[] friends)
        {
            TrowlTwitterAccount account = new TrowlTwitterAccount(As(user), user, id, "http://pbs.twimg.com/profile_images/" + id + "/" + user + "_normal.png");
            account.AddFriends(new List<string>(friends));
            return account;
        }

        /// <summary>
        /// Fresh settings holding the given account, and the program's login window made with
        /// them and shown.
        /// </summary>
        public static TrowlLoad Start(TrowlTwitterAccount account)
        {
            Settings.Default.Reset();
            Settings.Default.account_data = "<accounts>" + account.GenerateXml() + "</accounts>";
            TrowlLoad load = new TrowlLoad();
            load.Show();
            Gui.PumpUntil(() => load.Visible);
            return load;
        }

        public static void Login(TrowlLoad load)
        {
            Gui.Call(load, "btnLogin_Click", null, EventArgs.Empty);
            // The stream's first line, the friends' ids, shows that it is connected.
            Gui.PumpUntil(() => TrowlLoad.TwitterAccountList.All(a => Gui.Private<List<long>>(a, "FriendIds").Count > 0));
        }

        /// <summary>
        /// Goes through the PIN flow for the user once the AuthorizeAccount dialog shows its link.
        /// </summary>
        public static void AuthorizeWhenAsked(string user)
        {
            Gui.OnOpen("AuthorizeAccount", dialog =>
            {
                string link = Gui.Private<LinkLabel>(dialog, "lnkTwitterAuthorize").Text;
                WebClient browser = new WebClient();
                browser.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                string page = browser.UploadString(link.Substring(0, link.IndexOf('?')), link.Substring(link.IndexOf('?') + 1) + "&screen_name=" + user);
                TextBox pin = Gui.Private<TextBox>(dialog, "txtPIN");
                pin.Enabled = true;
                pin.Text = Regex.Match(page, "id=\"pin\">(\\d+)<").Groups[1].Value;
                Gui.Private<Button>(dialog, "btnAuthorize").PerformClick();
            }, dialog => Gui.Private<LinkLabel>(dialog, "lnkTwitterAuthorize").Visible);
        }

        public static void LogOff(TrowlLoad load)
        {
            Gui.Call(load, "miLogOff_Click", null, EventArgs.Empty);
            // The stream workers end a little later; until then they would take the next test's
            // tweets too.
            Gui.PumpUntil(() => TrowlLoad.TwitterAccountList.All(a => !a.IsStreamActive && !(Gui.Private<BackgroundWorker>(a, "bgWatchTwitterStream") ?? new BackgroundWorker()).IsBusy), 30000);
            load.Dispose();
            Settings.Default.Reset();
        }

        public void Dispose()
        {
            try { process.Kill(); } catch { }
        }

        private static string FindRoot()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Trowl.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }
    }
}
