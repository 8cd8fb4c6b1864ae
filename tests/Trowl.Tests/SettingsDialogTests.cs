/*
 * Tests the TrowlSettings dialog and the dialogs it opens, over alice's account with bob and carol
 * as her friends, against the local Twitter service. WithSettings prepares the shared state
 * through TwitterStandIn.Start and logs in when asked. It then shows the dialog and waits for its
 * account panel to be enabled before running the test body. It always logs off in finally, so the
 * stream and settings are cleared for the next test. The tests set private controls and invoke
 * private handlers by name. They then check both the controls and the account, search and list
 * state that TrowlLoad holds statically.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Trowl.Properties;
using Xunit;

namespace Trowl.Tests
{
    /// <summary>
    /// Shares the "Twitter" collection fixture and runs in sequence with the other classes that use
    /// the same static state.
    /// </summary>
    [Collection("Twitter")]
    public class SettingsDialogTests
    {
        /// <summary>
        /// The settings dialog over alice's account, once it has read her friends and lists.
        /// </summary>
        private static void WithSettings(Action<TrowlLoad, TrowlSettings> act, bool login = false)
        {
            Gui.Run(() =>
            {
                TrowlLoad load = TwitterStandIn.Start(TwitterStandIn.Account("alice", 101, "bob", "carol"));
                // With login set, alice's stream runs during the test, which the search polling
                // and reauthorization tests rely on.
                if (login)
                    TwitterStandIn.Login(load);
                try
                {
                    // The using block disposes the dialog before LogOff runs in the finally block.
                    using (TrowlSettings settings = new TrowlSettings())
                    {
                        settings.Show();
                        // The account panel is enabled once friends and lists have been read. If
                        // that never happens, the assertion fails here rather than inside the test
                        // body.
                        Assert.True(Gui.PumpUntil(() => Gui.Private<Panel>(settings, "pnlAccountSettings").Enabled));
                        act(load, settings);
                    }
                }
                finally
                {
                    TwitterStandIn.LogOff(load);
                }
            });
        }

        [Fact]
        public void MissedTweets_TweetsAndMentionsTurnsTweetMarkerOff()
        {
            WithSettings((load, settings) =>
            {
                TrowlTwitterAccount alice = TrowlLoad.TwitterAccountList.Single();
                // The missed-tweets box is checked first, then the combo is moved from index 2 to
                // index 0.
                Gui.Private<CheckBox>(settings, "chkGrowlMissedTweets").Checked = true;
                ComboBox missed = Gui.Private<ComboBox>(settings, "comboMissedTweets");
                // Index 2 turns TweetMarker on, so the later switch to index 0 can be seen turning
                // it off.
                missed.SelectedIndex = 2;
                Assert.True(alice.UseTweetMarker);
                // Index 0 means tweets and mentions: missed tweets are shown, not only mentions,
                // and TweetMarker is off.
                missed.SelectedIndex = 0;
                Assert.True(alice.ShowMissedTweets);
                Assert.False(alice.UseTweetMarker);
                Assert.False(alice.ShowOnlyMissedMentions);
            });
        }

        [Fact]
        public void TrendAddedToTheSearches_IsThePlainQuery_AndFindsItsTweets()
        {
            WithSettings((load, settings) =>
            {
                TableLayoutPanel trends = Gui.Private<TableLayoutPanel>(settings, "pnlTrends");
                // The trends panel shows each trend as a label, and #coffee is one of the trends
                // the service returns.
                Label coffee = trends.Controls.OfType<Label>().Single(l => l.Text == "#coffee");
                ToolStripMenuItem add = Gui.Private<ToolStripMenuItem>(settings, "addToSearchListToolStripMenuItem");
                // The handler is expected to read the chosen trend from the Tag of the menu's
                // owner, so the label is stored there before the handler is called.
                add.Owner.Tag = coffee;
                Gui.Call(settings, "addToSearchListToolStripMenuItem_Click", add, EventArgs.Empty);

                // The new query is the last entry in the static search list. It must keep the
                // leading "#" with nothing added.
                TwitterSearchQuery query = TrowlLoad.TwitterSearchList.Last();
                Assert.Equal("#coffee", query.QueryString);
                // Running the query against the service shows that the stored text actually finds
                // tweets.
                Assert.NotEmpty(TrowlLoad.TwitterAccountList.Single().GetTwitterSearchResults(query));
            });
        }

        [Fact]
        public void AddedSearch_IsSavedAndPolled()
        {
            WithSettings((load, settings) =>
            {
                // Answers the add-search dialog that btnAdd_Click opens.
                Gui.OnOpen("TrowlSettingsAddSearch", dialog =>
                {
                    Button ok = Gui.Private<Button>(dialog, "btnOK");
                    TextBox search = Gui.Private<TextBox>(dialog, "txtSearch");
                    // Text made only of spaces must leave OK disabled.
                    search.Text = "   ";
                    Assert.False(ok.Enabled);
                    // Surrounding spaces are trimmed, so the saved query is just "lunch".
                    search.Text = "  lunch ";
                    ok.PerformClick();
                });
                Gui.Call(settings, "btnAdd_Click", null, EventArgs.Empty);
                TwitterSearchQuery query = TrowlLoad.TwitterSearchList.Single();
                Assert.Equal("lunch", query.QueryString);

                // One tick of the check timer polls the searches, and the results move the query's
                // LastId above 0.
                Gui.Call(load, "tmrTwitterCheck_Tick", null, null);
                Assert.True(query.LastId > 0);
                // Each search is stored in the settings string as XML together with its last id,
                // so the polling position is kept along with the query.
                Assert.Equal("<searches><search lastid='" + query.LastId + "'>lunch</search></searches>", Settings.Default.searches);
            }, login: true);
        }

        [Fact]
        public void ListDetails_ShowTheMembersFromTwitter()
        {
            WithSettings((load, settings) =>
            {
                // alice has exactly one list, which the dialog reads into its checklist.
                TwitterList list = Gui.Private<CheckedListBox>(settings, "lstListChecklist").Items.Cast<TwitterList>().Single();
                using (ListMemberships details = new ListMemberships(list, TrowlLoad.TwitterAccountList.Single()))
                {
                    details.Show();
                    ListBox members = Gui.Private<ListBox>(details, "lstMembers");
                    // ListMemberships fills its members after it is shown, so the test waits for
                    // the first item.
                    Assert.True(Gui.PumpUntil(() => members.Items.Count > 0));
                    // Members are listed in order, each as the screen name followed by the full
                    // name in brackets.
                    Assert.Equal(new[] { "bob (Bob Example)", "carol (Carol Example)" }, members.Items.Cast<TwitterUser>().Select(u => u.ToString()));
                    Assert.Equal("2 members", Gui.Private<Label>(details, "lblStatus").Text);
                }
            });
        }

        [Fact]
        public void FriendFetch_CancelledBeforeTheLists_LeavesTheDialogUsable()
        {
            WithSettings((load, settings) =>
            {
                // The friends come from the cache; the cancel skips the lists' fetch.
                Gui.Private<IDictionary>(settings, "ServerListCache").Clear();
                // The worker itself is never started; its DoWork and completion handlers are
                // called directly on this thread. CancelAsync sets CancellationPending beforehand,
                // and DoWork is expected to see it before fetching the lists.
                BackgroundWorker fetch = Gui.Private<BackgroundWorker>(settings, "bgRetrieveFriends");
                fetch.CancelAsync();
                DoWorkEventArgs work = new DoWorkEventArgs(TrowlLoad.TwitterAccountList.Single());
                // DoWork receives alice's account as its argument and leaves its output in
                // work.Result.
                Gui.Call(settings, "bgRetrieveFriends_DoWork", fetch, work);
                // Completion is reported with DoWork's result, no error and the cancelled flag
                // false.
                Gui.Call(settings, "bgRetrieveFriends_RunWorkerCompleted", fetch, new RunWorkerCompletedEventArgs(work.Result, null, false));
                // Save must be enabled again, which shows the dialog left its busy state even
                // though the lists were skipped.
                Assert.True(Gui.Private<Button>(settings, "btnSave").Enabled);
            });
        }

        [Fact]
        public void HotkeyBox_ShowsTheStoredCombination()
        {
            // The stored hotkey is shown as the comma-separated modifiers, then "+", then the key.
            WithSettings((load, settings) => Assert.Equal("Control,Shift+t", Gui.Private<TextBox>(settings, "txtHotkey").Text));
        }

        [Fact]
        public void AddedAccount_CanBeSelected_LoadsItsFriends_AndCanBeRemoved()
        {
            WithSettings((load, settings) =>
            {
                // The added account will be carol, authorized through the PIN flow.
                TwitterStandIn.AuthorizeWhenAsked("carol");
                Gui.Call(settings, "btnAddAccount_Click", null, EventArgs.Empty);

                ListBox accounts = Gui.Private<ListBox>(settings, "lstAccounts");
                // The account list is disabled while the new account is added and enabled again
                // afterwards; 5 seconds allows for the network calls.
                Assert.True(Gui.PumpUntil(() => accounts.Enabled, 5000));
                // Index 1 is the newly added carol, after alice.
                accounts.SelectedIndex = 1;
                CheckedListBox friends = Gui.Private<CheckedListBox>(settings, "lstFriendChecklist");
                Assert.True(Gui.PumpUntil(() => accounts.Enabled && friends.Items.Count > 0));
                Assert.Equal("carol", TrowlLoad.TwitterAccountList[1].Username);
                // carol's only friend is alice, which shows the friends were loaded for the newly
                // selected account.
                Assert.Equal(new[] { "alice" }, friends.Items.Cast<TwitterUser>().Select(u => u.UserName));

                // Answers Yes to the removal question, whose form is found by the type name
                // MessageBoxForm.
                Gui.OnOpen("MessageBoxForm", question => question.Controls.OfType<Button>().Single(b => b.Text == "Yes").PerformClick());
                // Removes the selected account, carol, which should leave only alice.
                Gui.Call(settings, "btnRemoveAccount_Click", null, EventArgs.Empty);
                Assert.True(Gui.PumpUntil(() => accounts.Enabled, 5000));
                Assert.Equal("alice", TrowlLoad.TwitterAccountList.Single().Username);
                Assert.True(Gui.Private<Button>(settings, "btnSave").Enabled);
            });
        }

        [Fact]
        public void ReauthorizedAccount_WithAnOpenStream_CanLogOff()
        {
            WithSettings((load, settings) =>
            {
                // Authorizing alice again while she is logged in replaces her account object with
                // a new one.
                TwitterStandIn.AuthorizeWhenAsked("alice");
                TrowlTwitterAccount before = TrowlLoad.TwitterAccountList.Single();
                Gui.Call(settings, "btnAddAccount_Click", null, EventArgs.Empty);

                TrowlTwitterAccount after = TrowlLoad.TwitterAccountList.Single();
                Assert.NotSame(before, after);
                // The replacement account must take over the open stream.
                Assert.True(after.IsStreamActive);
                Gui.Call(load, "miLogOff_Click", null, EventArgs.Empty);
                // Log-off must also stop the replacement's stream. The stream worker can take a
                // while to end, hence the 30-second limit.
                Assert.True(Gui.PumpUntil(() => !after.IsStreamActive, 30000));
            }, login: true);
        }
    }
}
