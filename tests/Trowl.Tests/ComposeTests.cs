/*
 * Drives the NewTweet compose window for an account opened with TwitterStandIn. It covers the
 * location offered from LOCATION_FIX, the @ name list, a direct-message task without a source
 * tweet, and link shortening on paste. Each test runs on the shared UI thread through Gui.Run,
 * reads private controls by reflection and calls handlers directly instead of sending real input.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Trowl.Tests
{
    [Collection("Twitter")]
    public class ComposeTests
    {
        /// <summary>
        /// Opens a TrowlLoad for one account with two names, shows the window and pumps pending
        /// messages once before the test acts. Settings are reset after both are disposed, so the
        /// next test starts from defaults.
        /// </summary>
        private static void Compose(Action<NewTweet> act)
        {
            Gui.Run(() =>
            {
                using (TrowlLoad load = TwitterStandIn.Start(TwitterStandIn.Account("alice", 101, "bob", "carol")))
                using (NewTweet compose = new NewTweet())
                {
                    compose.Show();
                    Application.DoEvents();
                    act(compose);
                }
                Properties.Settings.Default.Reset();
            });
        }

        [Fact]
        public void Location_FromTheDeviceIsOffered_AndTheTweetCarriesIt()
        {
            // The fix is set before Compose opens the window and cleared in the finally, so later
            // tests see no device.
            Environment.SetEnvironmentVariable("LOCATION_FIX", "52.3731,4.8922,Amsterdam,North Holland,Netherlands");
            try
            {
                // A random suffix makes the text unique, so the Single lookup below finds only
                // this tweet.
                string text = "canal " + Guid.NewGuid().ToString("N").Substring(0, 6);
                Compose(compose =>
                {
                    ToolStripButton location = Gui.Private<ToolStripButton>(compose, "btnLocation");
                    // The watcher reports through a post to the UI thread's context, so the button
                    // is pumped for rather than checked at once.
                    Assert.True(Gui.PumpUntil(() => location.Enabled));
                    Assert.Equal("Include your location:\nAmsterdam North Holland Netherlands", location.Text);

                    location.Checked = true;
                    Gui.Private<TextBox>(compose, "txtTweet").Text = text;
                    // A locale with a decimal comma still sends the coordinates with a point.
                    CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                    try
                    {
                        Assert.True(compose.SendTweet());
                    }
                    finally
                    {
                        Thread.CurrentThread.CurrentCulture = culture;
                    }
                });
                // The tweet is read back through a second account's timeline. The place name is
                // the coordinates at two decimals: 52.3731 gives 52.37 and 4.8922 gives 4.89.
                UserStatus sent = TwitterStandIn.Account("bob", 102).GetFriendsTimeline(0).Single(s => s.Status == text);
                Assert.Equal("52.37, 4.89", sent.PlaceName);
            }
            finally
            {
                Environment.SetEnvironmentVariable("LOCATION_FIX", null);
            }
        }

        [Fact]
        public void Location_WithoutADeviceSaysItIsDisabled()
        {
            Compose(compose =>
            {
                ToolStripButton location = Gui.Private<ToolStripButton>(compose, "btnLocation");
                // Without LOCATION_FIX the watcher posts a Disabled status. The result of
                // PumpUntil goes unchecked because the next line asserts the same text.
                Gui.PumpUntil(() => location.Text == Properties.Resources.LocationDisabled);
                Assert.Equal(Properties.Resources.LocationDisabled, location.Text);
                Assert.False(location.Enabled);
            });
        }

        [Fact]
        public void TypingAt_OpensTheListOfNames()
        {
            Compose(compose =>
            {
                ListBox names = Gui.Private<ListBox>(compose, "lstUsernames");
                // Key handlers are invoked by reflection, so the text box's contents are set by
                // hand where a real keystroke would have typed them.
                Gui.Call(compose, "txtTweet_KeyPress", null, new KeyPressEventArgs('@'));
                Assert.True(names.Visible);
                Assert.Equal(new[] { "bob", "carol" }, names.Items.Cast<string>());

                // A prefix left behind by Escape is not part of the next one.
                TextBox text = Gui.Private<TextBox>(compose, "txtTweet");
                // Typing b and then Escape leaves a prefix behind. The later @c must still
                // complete to carol, not to a name matching b followed by c.
                Gui.Call(compose, "txtTweet_KeyPress", null, new KeyPressEventArgs('b'));
                Gui.Call(compose, "txtTweet_KeyDown", null, new KeyEventArgs(Keys.Escape));
                text.Text = "@b @c";
                text.SelectionStart = text.Text.Length;
                Gui.Call(compose, "txtTweet_KeyPress", null, new KeyPressEventArgs('@'));
                Gui.Call(compose, "txtTweet_KeyPress", null, new KeyPressEventArgs('c'));
                Gui.Call(compose, "txtTweet_KeyPress", null, new KeyPressEventArgs(' '));
                Assert.Equal("@b @carol", text.Text);

                // The same name again is completed too.
                text.Text += " @c";
                text.SelectionStart = text.Text.Length;
                Gui.Call(compose, "txtTweet_KeyPress", null, new KeyPressEventArgs('@'));
                Gui.Call(compose, "txtTweet_KeyPress", null, new KeyPressEventArgs('c'));
                Gui.Call(compose, "txtTweet_KeyPress", null, new KeyPressEventArgs(' '));
                Assert.Equal("@b @carol @carol", text.Text);
            });
        }

        [Fact]
        public void DirectMessageTask_WithoutASourceTweet_OpensEmpty()
        {
            Gui.Run(() =>
            {
                // No source tweet is given. This test builds its own window because Compose always
                // uses the parameterless constructor.
                using (TrowlLoad load = TwitterStandIn.Start(TwitterStandIn.Account("alice", 101, "bob")))
                using (NewTweet compose = new NewTweet("DMESSAGE", null))
                    Assert.Equal("", Gui.Private<TextBox>(compose, "txtTweet").Text);
                Properties.Settings.Default.Reset();
            });
        }

        [Fact]
        public void PastedLink_IsShortened()
        {
            Compose(compose =>
            {
                TextBox text = Gui.Private<TextBox>(compose, "txtTweet");
                // The paste goes through the text box's ProcessCmdKey with Control+V. Only the
                // is.gd prefix of the result is checked.
                Clipboard.SetText("http://example.com/a/long/path?page=2");
                Message paste = Message.Create(text.Handle, 0x100, IntPtr.Zero, IntPtr.Zero);
                Gui.Call(text, "ProcessCmdKey", paste, Keys.Control | Keys.V);
                Assert.StartsWith("http://is.gd/", text.Text);
            });
        }
    }
}
