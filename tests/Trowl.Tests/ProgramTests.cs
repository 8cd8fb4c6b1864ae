/*
 * Drives the program end to end against the local Twitter service that the shared "Twitter"
 * collection fixture starts. It covers the login window, saved settings, the Growl check,
 * streaming, notifications and the hotkey. Each GUI test runs its body inside Gui.Run and builds a
 * TrowlLoad. It reaches private controls and handlers by name through Gui.Private and Gui.Call,
 * and it waits on asynchronous work with Gui.PumpUntil, asserting the result where the wait must
 * succeed. The tests share the static Settings.Default and TrowlLoad.TwitterAccountList, so most
 * of them begin or end with a settings reset or with TwitterStandIn.LogOff, which also resets
 * them. Handlers registered with Gui.OnOpen answer the dialogs that the code under test opens.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Trowl.Properties;
using Xunit;

namespace Trowl.Tests
{
    /// <summary>
    /// Joins the "Twitter" collection so these tests share one TwitterStandIn fixture. Because
    /// xUnit runs a collection's tests one after another, they never run alongside the other
    /// classes that touch the same static settings and account list.
    /// </summary>
    [Collection("Twitter")]
    public class ProgramTests
    {
        [Fact]
        public void LoginWindow_AsksToAuthorizeAnAccountFirst()
        {
            Gui.Run(() =>
            {
                // Resetting clears any account data left in the shared settings, so the window
                // opens with no authorized account.
                Settings.Default.Reset();
                using (TrowlLoad load = new TrowlLoad())
                {
                    Assert.Equal("Trowl", load.Text);
                    Assert.True(Gui.Private<Button>(load, "btnAuthorize").Enabled);
                    Assert.False(Gui.Private<Button>(load, "btnLogin").Enabled);
                    Assert.StartsWith("You have not yet authorized", Gui.Private<Label>(load, "lblOauthAccounts").Text);
                    // Only the end of the label is compared, so any text before the version number
                    // may change.
                    Assert.EndsWith("1.0.0", Gui.Private<Label>(load, "lblVersion").Text);
                }
            });
        }

        [Fact]
        public void LoginWindow_AfterAuthorizing_ShowsTheCachedAvatar()
        {
            Gui.Run(() =>
            {
                Settings.Default.Reset();
                // The cache file is named after the user id, and 102 is bob's id throughout these
                // tests. Deleting it first proves that the file checked below is written again
                // during this run.
                string cached = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Trowl", "ImageCache", "102.png");
                File.Delete(cached);
                using (TrowlLoad load = new TrowlLoad())
                {
                    load.Show();
                    // Registered before the click, so the handler is already in place when
                    // btnAuthorize_Click brings up the AuthorizeAccount dialog.
                    TwitterStandIn.AuthorizeWhenAsked("bob");
                    // After authorizing, a TrowlSettings window opens. The handler waits until its
                    // account panel is enabled, which means the account has finished loading, and
                    // then cancels the window.
                    Gui.OnOpen("TrowlSettings", settings =>
                    {
                        Gui.PumpUntil(() => Gui.Private<Panel>(settings, "pnlAccountSettings").Enabled);
                        Gui.Private<Button>(settings, "btnCancel").PerformClick();
                    });
                    Gui.Call(load, "btnAuthorize_Click", null, EventArgs.Empty);

                    // Exactly one avatar picture box is expected, because only bob has been
                    // authorized.
                    PictureBox shown = Gui.Private<TableLayoutPanel>(load, "pnlAvatarLayout").Controls.OfType<PictureBox>().Single();
                    // The avatar arrives asynchronously, so the test waits for it, and the
                    // assertion fails if PumpUntil gives up.
                    Assert.True(Gui.PumpUntil(() => shown.Image != null));
                    // WebClient uses WebRequest.DefaultWebProxy, which the fixture points at the
                    // local service, so this reference image comes from the same source as the
                    // program's download.
                    using (Bitmap avatar = new Bitmap(new WebClient().OpenRead("http://pbs.twimg.com/profile_images/102/bob_normal.png")))
                    {
                        // One pixel at (8, 8) is compared to show that both the displayed image
                        // and the cached file match the downloaded avatar.
                        Assert.Equal(avatar.GetPixel(8, 8), ((Bitmap)shown.Image).GetPixel(8, 8));
                        Assert.Equal(avatar.GetPixel(8, 8), new Bitmap(cached).GetPixel(8, 8));
                    }
                }
                // Reset again, because authorizing bob changed the shared settings.
                Settings.Default.Reset();
            });
        }

        [Fact]
        public void Settings_AreThereAfterASaveAndReload()
        {
            // hotkey_keys is never set here. Checking it after the reload shows that saving one
            // setting leaves the others as they were.
            string hotkey = Settings.Default.hotkey_keys;
            Settings.Default.check_interval = 12;
            Settings.Default.Save();
            Settings.Default.Reload();
            Assert.Equal(12, Settings.Default.check_interval);
            Assert.Equal(hotkey, Settings.Default.hotkey_keys);
            // Restores the defaults so that check_interval = 12 does not carry over into later
            // tests.
            Settings.Default.Reset();
        }

        [Fact]
        public void OldPassword_ShowsTheIntroAndIsForgotten()
        {
            Gui.Run(() =>
            {
                Settings.Default.Reset();
                // A stored password is expected to make the window show IntroForm and then clear
                // the password to an empty string.
                Settings.Default.password = "old";
                bool shown = false;
                // The handler records that the intro appeared and presses OK so that startup can
                // go on.
                Gui.OnOpen("IntroForm", intro => { shown = true; Gui.Private<Button>(intro, "btnOK").PerformClick(); });
                using (TrowlLoad load = new TrowlLoad())
                {
                    load.Show();
                    // Both conditions are polled together, so the test passes whichever happens
                    // first.
                    Assert.True(Gui.PumpUntil(() => shown && Settings.Default.password == ""));
                }
                Settings.Default.Reset();
            });
        }

        [Fact]
        public void GrowlNotRunning_LoginOffersToQuit()
        {
            // Environment variables are process-wide, so the finally block clears this one even
            // when an assertion fails. Later tests therefore never run with it set.
            Environment.SetEnvironmentVariable("GROWL_NOT_RUNNING", "1");
            try
            {
                Gui.Run(() =>
                {
                    // Start saves alice's account, with bob as her friend, into fresh settings and
                    // shows the login window.
                    TrowlLoad load = TwitterStandIn.Start(TwitterStandIn.Account("alice", 101, "bob"));
                    // Choosing Quit is expected to dispose the login window without starting
                    // alice's stream.
                    Gui.OnOpen("NoGrowl", dialog => Gui.Private<Button>(dialog, "btnQuit").PerformClick());
                    Gui.Call(load, "btnLogin_Click", null, EventArgs.Empty);
                    Assert.True(load.IsDisposed);
                    Assert.False(TrowlLoad.TwitterAccountList.Single().IsStreamActive);
                    Settings.Default.Reset();
                });
                Gui.Run(() =>
                {
                    // In this second run, choosing Continue must let the login go ahead, so the
                    // stream starts even though the variable is still set.
                    TrowlLoad load = TwitterStandIn.Start(TwitterStandIn.Account("alice", 101, "bob"));
                    Gui.OnOpen("NoGrowl", dialog => Gui.Private<Button>(dialog, "btnContinue").PerformClick());
                    TwitterStandIn.Login(load);
                    Assert.True(TrowlLoad.TwitterAccountList.Single().IsStreamActive);
                    TwitterStandIn.LogOff(load);
                });
            }
            finally
            {
                Environment.SetEnvironmentVariable("GROWL_NOT_RUNNING", null);
            }
        }

        [Fact]
        public void Login_AfterAFailedAttempt_AndRightAfterALogOff_StreamsWithEachHandlerOnce()
        {
            Gui.Run(() =>
            {
                TrowlLoad load = TwitterStandIn.Start(TwitterStandIn.Account("alice", 101, "bob"));
                TrowlTwitterAccount alice = TrowlLoad.TwitterAccountList.Single();
                // The current proxy is kept so it can be restored right after the failed attempt.
                IWebProxy proxy = WebRequest.DefaultWebProxy;
                // Binding to port 0 takes a free port, and stopping the listener at once leaves
                // that port closed. A proxy pointed at it therefore refuses every connection,
                // which makes the next login fail.
                TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
                closed.Start();
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)closed.LocalEndpoint).Port);
                closed.Stop();
                Gui.Call(load, "btnLogin_Click", null, EventArgs.Empty);
                WebRequest.DefaultWebProxy = proxy;
                // After the failure, the Login button must be enabled again so the user can retry.
                Assert.True(Gui.Private<Button>(load, "btnLogin").Enabled);

                // A successful login, then a log-off, then an immediate second login. The first
                // login's workers may still be ending while the second one starts.
                TwitterStandIn.Login(load);
                Gui.Call(load, "miLogOff_Click", null, EventArgs.Empty);
                TwitterStandIn.Login(load);
                try
                {
                    // Still streaming once the workers of the first login have had time to end.
                    Gui.PumpUntil(() => false, 6000);
                    Assert.True(alice.IsStreamActive);
                    // The stream worker must still be busy, which shows that the ending workers of
                    // the first login did not stop the second login's stream.
                    Assert.True(Gui.Private<System.ComponentModel.BackgroundWorker>(alice, "bgWatchTwitterStream").IsBusy);

                    // AfterNewTweetReceived is a private static delegate field, so it is read by
                    // reflection. The window must appear in its invocation list exactly once; a
                    // second entry would hand each tweet to the window twice.
                    Delegate statuses = (Delegate)typeof(TrowlTwitterAccount).GetField("AfterNewTweetReceived", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
                    Assert.Single(statuses.GetInvocationList(), handler => handler.Target == load);
                    // AfterStreamError belongs to alice's account and must hold a single handler
                    // after two logins.
                    Assert.Single(Gui.Private<Delegate>(alice, "AfterStreamError").GetInvocationList());
                }
                finally
                {
                    TwitterStandIn.LogOff(load);
                }
            });
        }

        [Fact]
        public void FriendsTweet_IsNotified_AndItsReplyButtonOpensAReplyToTheAuthor()
        {
            Gui.Run(() =>
            {
                // Both bob and carol are alice's friends here.
                TrowlLoad load = TwitterStandIn.Start(TwitterStandIn.Account("alice", 101, "bob", "carol"));
                Settings.Default.use_idle = true;
                TwitterStandIn.Login(load);
                try
                {
                    // A random six-character suffix makes the text unique, so the notification
                    // found below cannot be left over from another test or run.
                    string text = "lunch? " + Guid.NewGuid().ToString("N").Substring(0, 6);
                    // Bob posts through his own connection, and alice's stream is expected to
                    // deliver the post.
                    TwitterStandIn.Account("bob", 102).SendTweet(text, 0);

                    Form notification = null;
                    // Searches all open forms for one whose title is the author's name and which
                    // has a control showing the tweet's text, and keeps that form in notification.
                    Assert.True(Gui.PumpUntil(() => (notification = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "bob" && f.Controls.Cast<Control>().Any(c => c.Text == text))) != null));

                    string reply = null;
                    // Captures the compose box's starting text, then closes the form.
                    Gui.OnOpen("NewTweet", compose => { reply = Gui.Private<TextBox>(compose, "txtTweet").Text; compose.Close(); });
                    notification.Controls.OfType<Button>().Single(b => b.Text == "Reply").PerformClick();
                    Assert.True(Gui.PumpUntil(() => reply != null));
                    // A reply starts with the author's handle followed by a space.
                    Assert.Equal("@bob ", reply);
                }
                finally
                {
                    TwitterStandIn.LogOff(load);
                }
            });
        }

        [Fact]
        public void Hotkey_OpensTheComposeWindowWhileLoggedIn()
        {
            Gui.Run(() =>
            {
                TrowlLoad load = TwitterStandIn.Start(TwitterStandIn.Account("alice", 101, "bob"));
                Settings.Default.use_hotkey = true;
                // SetHotkey is invoked directly after use_hotkey is turned on, before the login.
                Gui.Call(load, "SetHotkey");
                TwitterStandIn.Login(load);
                try
                {
                    bool opened = false;
                    Gui.OnOpen("NewTweet", compose => { opened = true; compose.Close(); });
                    // xdotool sends Ctrl+Shift+T to the X display, which matches the stored
                    // combination that HotkeyBox_ShowsTheStoredCombination expects. WaitForExit
                    // makes sure the key has been sent before the test starts waiting for the
                    // form.
                    Process.Start("xdotool", "key ctrl+shift+t").WaitForExit();
                    Assert.True(Gui.PumpUntil(() => opened));
                }
                finally
                {
                    TwitterStandIn.LogOff(load);
                    Gui.Call(load, "TrowlLoad_FormClosing", null, null);
                }
            });
        }
    }
}
