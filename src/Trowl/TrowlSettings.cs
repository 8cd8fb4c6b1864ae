/*
 * Backs the settings dialog. The constructor copies stored application settings into the controls,
 * and Save writes them back to Settings.Default, while the per-account controls write straight
 * onto the selected TrowlTwitterAccount as they change. Selecting an account cancels and waits out
 * any running fetch, then starts bgRetrieveFriends. Its DoWork gathers that account's friends and
 * lists from caches or paged server calls, and its RunWorkerCompleted fills both checklists,
 * reconciles the account's saved choices, updates the caches, loads trends once and re-enables the
 * form. The search tab edits TrowlLoad.TwitterSearchList, and the hotkey box keeps its key
 * combination as markup in its Tag, which Save stores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Web;

using Growl.Connector;
using Trowl.Properties;
using MovablePython;

using Application = System.Windows.Forms.Application;

namespace Trowl {
    public partial class TrowlSettings : Form
    {
        /// <summary>
        /// Hands the caller the account list that this dialog edited in place, including accounts
        /// added, replaced or removed here.
        /// </summary>
        public List<TrowlTwitterAccount> AccountResults {
            get {
                return TwitterAccounts;
            }
        }

        /// <summary>
        /// Static, so cached friend lists outlive the dialog and are shared by every TrowlSettings
        /// instance, keyed by username. DoWork only reads it, and RunWorkerCompleted writes it only
        /// after the worker has finished.
        /// </summary>
        static Dictionary<String, FollowingCache> ServerFriendCache = new Dictionary<string, FollowingCache>();

        /// <summary>
        /// Holds one account's friends, with an expiry reset each time the Friends setter runs.
        /// </summary>
        private class FollowingCache
        {
            /// <summary>
            /// Starts as DateTime.MinValue, so a cache whose Friends was never assigned counts as
            /// expired at once.
            /// </summary>
            private DateTime _expiresAt;
            private List<TwitterUser> _friends;

            public List<TwitterUser> Friends {
                get {
                    return _friends;
                }
                // Assigning a list stamps it fresh for 30 minutes from now. A list cached at 10:00
                // expires at 10:30, whatever is later added through AddNewFriendToCache.
                set {
                    _friends = value;
                    _expiresAt = DateTime.Now.AddMinutes( 30 );
                }
            }

            /// <summary>
            /// Expired from the expiry instant onward, because the test is &gt;=.
            /// </summary>
            public bool IsExpired {
                get {
                    if ( DateTime.Now >= _expiresAt ) {
                        return true;
                    }
                    return false;
                }
            }

            /// <summary>
            /// Adds a user to a loaded, unexpired cache unless a friend with the same UserName is
            /// already there. It writes _friends directly, so the expiry is not extended.
            /// </summary>
            public void AddNewFriendToCache( user newUser ) {
                var tu = new TwitterUser( newUser );

                if ( _friends != null && !IsExpired && !_friends.Any( f => f.UserName == tu.UserName ) ) {
                    _friends.Add( tu );
                }
            }
        }

        /// <summary>
        /// Bound to lstAccounts in Load. Add and Remove Account change it and then refresh the
        /// binding by hand.
        /// </summary>
        private List<TrowlTwitterAccount> TwitterAccounts;
        /// <summary>
        /// Per dialog instance and without expiry, unlike the static friend cache, so lists are
        /// fetched from the server at most once per account while the dialog is open.
        /// </summary>
        private Dictionary<String, List<TwitterList>> ServerListCache;

        /// <summary>
        /// The high-order bit of a byte in a Win32 keyboard-state array marks that key as pressed.
        /// </summary>
        private const byte HighBit = 128;
        /// <summary>
        /// Chooses which list endpoint GetListsOfType pages through.
        /// </summary>
        private enum ListTypes {
            Personal,
            Subscribed
        }

        /// <summary>
        /// Win32 translation of a virtual-key code plus a 256-byte keyboard state into characters.
        /// The return value is the number of characters written.
        /// </summary>
        [System.Runtime.InteropServices.DllImport( "user32.dll" )]
        static extern int ToAscii(uint uVirtKey, uint uScanCode, byte[] lpKeyState, [System.Runtime.InteropServices.Out]StringBuilder lpChar, uint uFlags);

        /// <summary>
        /// Runs before any account is bound, so SelectedAccount is null here. The change handlers
        /// that these assignments raise either check for a null account or touch no account at all.
        /// </summary>
        public TrowlSettings()
        {
            InitializeComponent();

            // Every account edit in this dialog happens on the list obtained here.
            TwitterAccounts = TrowlLoad.TwitterAccountList;
            ServerListCache = new Dictionary<string, List<TwitterList>>();

            // fill in settings options
            comboMissedTweets.SelectedIndex = 0;
            // Settings are read through Settings.Default. Only the interval fallback below calls
            // Save from the constructor.
            txtInterval.Text = Settings.Default.check_interval.ToString();

            // if it's somehow 0, show the default, 15
            if ( txtInterval.Text == "" || txtInterval.Text == "0" ) {
                // An empty or zero interval is replaced by 15 and persisted at once, before the
                // user presses Save. A 0 typed and saved earlier is corrected this way the next
                // time the dialog opens.
                txtInterval.Text = "15";
                Settings.Default.check_interval = 15;
                Settings.Default.Save();
            }

            chkAutoLogin.Checked = Settings.Default.autologin;
            chkNewVersionCheck.Checked = Settings.Default.auto_checkupdates;
            chkShowAccountName.Checked = Settings.Default.show_source_account_name;
            chkShowAccountImage.Checked = Settings.Default.show_source_account_image;

            // The designer limits both spinners to 1 through 10. NumericUpDown throws if a stored
            // value falls outside that range.
            numConcurrent.Value = Settings.Default.concurrent_notifications;
            numConcurrentSearch.Value = Settings.Default.concurrent_notifications_search;
            chkAlwaysCheckTweets.Checked = Settings.Default.always_check_tweets;
            chkMultiNewTweetGrowls.Checked = Settings.Default.multi_account_new_tweet;
            chkAutoSilence.Checked = Settings.Default.auto_silence;
            chkHotkey.Checked = Settings.Default.use_hotkey;
            // Tag holds the hotkey markup and must be set before PopulateHotkeyTextbox, which
            // reads it.
            txtHotkey.Tag = Settings.Default.hotkey_keys;
            chkForceTweetInterval.Checked = Settings.Default.force_tweet_interval;
            chkPauseOnIdle.Checked = Settings.Default.use_idle;
            // Checking the box raises chkFlagSpam_CheckedChanged, which enables the criteria
            // panel. When the stored value is false, no event fires and the panel keeps its
            // designer state of disabled.
            chkFlagSpam.Checked = Settings.Default.flag_spam;
            chkFlagZeroZero.Checked = Settings.Default.report_zerozero;
            chkShowGrowlAlert.Checked = Settings.Default.show_growl_alert;

            PopulateHotkeyTextbox();

            // version number
            lblVersion.Text += TrowlLoad.AppVersion;
        }

        private void SaveFriendList()
        {
            string strFriendListXml = "<friends>";

            foreach ( TwitterUser friend in lstFriendChecklist.CheckedItems ) {
                strFriendListXml += "<user>" + friend.UserName + "</user>";
            }

            strFriendListXml += "</friends>";

            Settings.Default.friend_list = strFriendListXml;
        }

        /// <summary>
        /// The interval is parsed first. On failure the method returns before any other setting is
        /// assigned, and the dialog stays open. The values are assigned to Settings.Default here,
        /// and this method does not call Save.
        /// </summary>
        private void btnSave_Click( object sender, EventArgs e )
        {
            // Convert.ToInt32 throws on an empty string, on non-digits that got past the KeyPress
            // filter, or on overflow. Leading and trailing spaces are accepted.
            try {
                Settings.Default.check_interval = Convert.ToInt32( txtInterval.Text );
            }
            catch {
                MessageBox.Show( "Please enter a valid number for the interval.", "Invalid Entry", MessageBoxButtons.OK, MessageBoxIcon.Error );
                return;
            }

            Settings.Default.autologin = chkAutoLogin.Checked;
            Settings.Default.auto_checkupdates = chkNewVersionCheck.Checked;
            Settings.Default.show_source_account_name = chkShowAccountName.Checked;
            Settings.Default.show_source_account_image = chkShowAccountImage.Checked;

            Settings.Default.concurrent_notifications = (int)numConcurrent.Value;
            Settings.Default.concurrent_notifications_search = (int)numConcurrentSearch.Value;
            Settings.Default.always_check_tweets = chkAlwaysCheckTweets.Checked;
            Settings.Default.multi_account_new_tweet = chkMultiNewTweetGrowls.Checked;
            Settings.Default.auto_silence = chkAutoSilence.Checked;
            Settings.Default.use_hotkey = chkHotkey.Checked;
            // Stores the markup that textBox1_KeyDown last placed in the Tag, or the value loaded
            // in the constructor if no new combination was pressed.
            Settings.Default.hotkey_keys = (string)txtHotkey.Tag;
            Settings.Default.use_idle = chkPauseOnIdle.Checked;
            Settings.Default.force_tweet_interval = chkForceTweetInterval.Checked;
            Settings.Default.flag_spam = chkFlagSpam.Checked;
            Settings.Default.report_zerozero = chkFlagZeroZero.Checked;
            Settings.Default.show_growl_alert = chkShowGrowlAlert.Checked;

            // Setting DialogResult before Close is what the caller of ShowDialog sees as OK.
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// CancelAsync only asks the worker to stop and returns at once. Per-account edits already
        /// written to SelectedAccount are not restored here.
        /// </summary>
        private void btnCancel_Click( object sender, EventArgs e )
        {
            bgRetrieveFriends.CancelAsync();
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Binding lstAccounts can select an account, and its SelectedIndexChanged handler starts
        /// the first fetch.
        /// </summary>
        private void TrowlSettings_Load( object sender, EventArgs e )
        {
            lstAccounts.DataSource = TwitterAccounts;
            lstSearchTerms.DataSource = TrowlLoad.TwitterSearchList;
        }

        /// <summary>
        /// Runs on a worker thread. Result slot 0 receives the friend list and slot 1 the list of
        /// lists. Cancellation is checked before each fetch, and a skipped fetch leaves its slot
        /// null.
        /// </summary>
        private void bgRetrieveFriends_DoWork( object sender, DoWorkEventArgs e )
        {
            TrowlTwitterAccount ta = (TrowlTwitterAccount)e.Argument;
            // TryGetValue overwrites this with the cached entry, or with null when the username
            // has no entry.
            FollowingCache fc = new FollowingCache();
            List<TwitterList> ListCache = new List<TwitterList>();
            // Both slots are there even when a cancel skips a fetch, which leaves its slot null.
            ArrayList CachedLists = new ArrayList { null, null };

            // A cached friend list is used only while unexpired. Otherwise it is fetched again,
            // with duplicates removed by Distinct using the items' own equality.
            if ( ServerFriendCache.TryGetValue( ta.Username, out fc ) && fc != null && !fc.IsExpired ) {
                CachedLists[0] = fc.Friends;
            }
            else if ( !bgRetrieveFriends.CancellationPending ) {
                List<TwitterUser> friendlist = GetFullFriendList( ta );
                CachedLists[0] = friendlist.Distinct().ToList();
            }

            // Cached lists have no expiry, so a hit here always skips the server.
            if ( ServerListCache.TryGetValue( ta.Username, out ListCache ) && ListCache != null ) {
                CachedLists[1] = ListCache;
            }
            else if ( !bgRetrieveFriends.CancellationPending ) {
                List<TwitterList> saveLists = GetFullListList( ta );
                // Personal and subscribed lists are fetched back to back, and Distinct drops a
                // list that appears in both.
                CachedLists[1] = saveLists.Distinct().ToList();
            }

            e.Result = CachedLists;
        }

        /// <summary>
        /// Runs on the UI thread. It fills the checklists for whichever account is selected now, so
        /// the CancellationPending checks below keep a cancelled fetch for one account from being
        /// applied to the next selection.
        /// </summary>
        private void bgRetrieveFriends_RunWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
        {
            ArrayList CachedLists = (ArrayList)e.Result;

            // Remove Account clears the selection while a fetch may run. With no account there is
            // nothing to fill, and only the disabling is undone.
            if ( SelectedAccount == null ) {
                pictureBox1.Visible = false;
                btnSave.Enabled = true;
                lstAccounts.Enabled = true;
                return;
            }

            // Starts as every friend name saved on the account. Names matched against the fetched
            // list are struck off, and whatever is left is removed from the account.
            List<String> friendsToRemove = new List<String>( SelectedAccount.Friends );

            List<TwitterUser> friends = (List<TwitterUser>)CachedLists[0];
            List<TwitterList> listsToRemove = new List<TwitterList>( SelectedAccount.Lists );

            List<TwitterList> lists = (List<TwitterList>)CachedLists[1];

            // A pending cancel means lstAccounts_SelectedIndexChanged is waiting to clear the
            // lists for another account, so the data is dropped.
            if ( friends != null && !bgRetrieveFriends.CancellationPending ) {
                // Only a missing or expired entry is replaced, so results served from cache keep
                // their original expiry time.
                if ( !ServerFriendCache.ContainsKey( SelectedAccount.Username ) || ServerFriendCache[SelectedAccount.Username].IsExpired ) {
                    var newCache = new FollowingCache { Friends = friends };
                    ServerFriendCache[SelectedAccount.Username] = newCache;
                }

                // populate
                lstFriendChecklist.BeginUpdate();

                // Example: saved friends {a, b, c} and fetched {a, c, d}. The list shows a and c
                // checked and d unchecked, and b is removed from the account because it is no
                // longer fetched.
                foreach ( TwitterUser friend in friends ) {
                    // Keeps the form responsive while a long list is added.
                    Application.DoEvents();
                    bool CheckedFriend = false;

                    //if someone removes you from their friends list, remove their tweets as friends first
                    CheckedFriend = SelectedAccount.Friends.Contains( friend.UserName );
                    // Every fetched friend is passed to AddOtherUser, checked or not.
                    SelectedAccount.AddOtherUser( friend.UserName );

                    //remember which friends no longer are friends with the account
                    if ( CheckedFriend ) {
                        friendsToRemove.Remove( friend.UserName );
                    }

                    lstFriendChecklist.Items.Add( friend, CheckedFriend );
                }

                foreach ( String name in friendsToRemove ) {
                    SelectedAccount.RemoveFriend( name );
                }

                lstFriendChecklist.EndUpdate();
            }

            // Lists are reconciled the same way as friends, by Contains on the account's saved
            // lists, so it depends on TwitterList equality.
            if ( lists != null && !bgRetrieveFriends.CancellationPending ) {
                // The first list result for a username is kept for the life of the dialog and
                // never replaced.
                if ( !ServerListCache.ContainsKey( SelectedAccount.Username ) ) {
                    ServerListCache.Add( SelectedAccount.Username, lists );
                }

                lstListChecklist.BeginUpdate();

                foreach ( TwitterList list in lists ) {
                    Application.DoEvents();
                    bool CheckedList = false;

                    CheckedList = SelectedAccount.Lists.Contains( list );

                    //remember which lists are no longer available to the account
                    if ( CheckedList ) {
                        listsToRemove.Remove( list );
                    }

                    lstListChecklist.Items.Add( list, CheckedList );
                }

                foreach ( TwitterList list in listsToRemove ) {
                    SelectedAccount.RemoveList( list );
                }

                lstListChecklist.EndUpdate();
            }

            // Syncs the Select All/None box and enables the visible checklist now that items
            // exist.
            InitializeFriendListTabs();

            pictureBox1.Visible = false;
            pnlAccountSettings.Enabled = true;
            btnSave.Enabled = true;
            lstAccounts.Enabled = true;

            //grab trends while you're at it
            if ( pnlTrends.Controls.Count == 0 ) {
                // Trends are loaded only while pnlTrends is still empty, so at most once per
                // dialog. The call runs synchronously on the UI thread, and any exception is
                // swallowed and leaves the trends hidden.
                TwitterTrends trends = null;

                try { trends = SelectedAccount.GetTwitterTrends(); }
                catch { }

                if ( trends != null ) {
                    foreach ( TwitterTrends.Trend trend in trends.Trends ) {
                        Label lblTrend = new Label();

                        lblTrend.AutoSize = true;
                        lblTrend.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                        lblTrend.TextAlign = ContentAlignment.MiddleCenter;
                        lblTrend.ForeColor = Color.SlateBlue;
                        lblTrend.Font = new Font( "Arial", 10f );
                        lblTrend.Cursor = Cursors.Hand;

                        lblTrend.ContextMenuStrip = cmenuTrends;
                        lblTrend.Click += new EventHandler( lblTrend_Click );

                        // The Trend object rides in Tag so the context-menu handlers can recover
                        // its query later.
                        lblTrend.Tag = trend;
                        lblTrend.Text = trend.Name;

                        pnlTrends.Controls.Add( lblTrend );
                    }

                    // Converts the timestamp to local time for display.
                    lblTrendsLastUpdated.Text = "Last Updated: " + trends.CurrentAsOf.ToLocalTime();

                    pnlTrends.Visible = lblTrendsLastUpdated.Visible = true;
                }
            }

            // Shown only once a rate-limit cap is known. Example text: "Stream is Active. API: 140
            // out of 150 calls remaining."
            if ( SelectedAccount.RateLimitCap > 0 ) {
                lblAPI.Text = "Stream is " + (SelectedAccount.IsStreamActive ? "Active." : "Inactive.");

                lblAPI.Text += " API: " + SelectedAccount.RateLimitRemaining + " out of " + SelectedAccount.RateLimitCap + " calls remaining.";

                // The reset tooltip is added only when a real reset time has been recorded,
                // meaning later than DateTime.MinValue.
                if ( SelectedAccount.RateLimitReset > DateTime.MinValue ) {
                    tipGeneric.SetToolTip( lblAPI, "Resets at " + SelectedAccount.RateLimitReset.ToString() );
                    tipGeneric.Active = true;
                }

                lblAPI.Visible = true;
            }

            Cursor = Cursors.Default;
        }

        /// <summary>
        /// ItemCheck fires before the state changes, so CheckedIndices still counts the old state.
        /// Example: 5 items with 4 checked; checking the fifth matches Count == 4 + 1 with
        /// Unchecked to Checked, so the toggle turns on.
        /// </summary>
        private void lstFriendChecklist_ItemCheck( object sender, ItemCheckEventArgs e )
        {
            if ( lstFriendChecklist.Items.Count == lstFriendChecklist.CheckedIndices.Count ) {
                //Uncheck, all were checked
                if ( e.CurrentValue == CheckState.Checked && e.NewValue == CheckState.Unchecked )
                    chkAllFriendsToggle.Checked = false;
                //We're checking the last one left
                else if ( e.CurrentValue == CheckState.Checked && e.NewValue == CheckState.Checked )
                    chkAllFriendsToggle.Checked = true;
            }
            else if ( lstFriendChecklist.Items.Count == lstFriendChecklist.CheckedIndices.Count + 1 ) {
                //Checking the last one
                if ( e.CurrentValue == CheckState.Unchecked && e.NewValue == CheckState.Checked )
                    chkAllFriendsToggle.Checked = true;
                //Unchecking when all were checked
                else if ( e.CurrentValue == CheckState.Unchecked && e.NewValue == CheckState.Unchecked )
                    chkAllFriendsToggle.Checked = false;
            }

            // The change goes straight to the selected account by UserName.
            if ( e.NewValue == CheckState.Checked ) {
                SelectedAccount.AddFriend( ((TwitterUser)lstFriendChecklist.Items[e.Index]).UserName );
            }
            else if ( e.NewValue == CheckState.Unchecked ) {
                SelectedAccount.RemoveFriend( ((TwitterUser)lstFriendChecklist.Items[e.Index]).UserName );
            }
        }

        /// <summary>
        /// Mirrors the friend handler for lists. It drives the same shared Select All/None box,
        /// which always refers to the visible tab.
        /// </summary>
        private void lstListChecklist_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (lstListChecklist.Items.Count == lstListChecklist.CheckedIndices.Count)
            {
                //Uncheck, all were checked
                if (e.CurrentValue == CheckState.Checked && e.NewValue == CheckState.Unchecked)
                    chkAllFriendsToggle.Checked = false;
                //We're checking the last one left
                else if (e.CurrentValue == CheckState.Checked && e.NewValue == CheckState.Checked)
                    chkAllFriendsToggle.Checked = true;
            }
            else if (lstListChecklist.Items.Count == lstListChecklist.CheckedIndices.Count + 1)
            {
                //Checking the last one
                if (e.CurrentValue == CheckState.Unchecked && e.NewValue == CheckState.Checked)
                    chkAllFriendsToggle.Checked = true;
                //Unchecking when all were checked
                else if (e.CurrentValue == CheckState.Unchecked && e.NewValue == CheckState.Unchecked)
                    chkAllFriendsToggle.Checked = false;
            }

            if (e.NewValue == CheckState.Checked)
            {
                SelectedAccount.AddList((TwitterList) lstListChecklist.Items[e.Index]);
            }
            else if (e.NewValue == CheckState.Unchecked)
            {
                SelectedAccount.RemoveList((TwitterList) lstListChecklist.Items[e.Index]);
            }
        }

        /// <summary>
        /// Hooked to Click rather than CheckedChanged. Assigning Checked from the ItemCheck
        /// handlers therefore does not re-run this and re-check every item.
        /// </summary>
        private void chkAllFriendsToggle_Click( object sender, EventArgs e )
        {
            CheckedListBox lst;
            // By the time Click is raised, CheckBox has already toggled Checked, so this holds the
            // new state.
            bool isChecked = chkAllFriendsToggle.Checked;

            if (FriendsTabSelected)
            {
                lst = lstFriendChecklist;
            }
            else
            {
                lst = lstListChecklist;
            }

            lst.BeginUpdate();

            for ( int i = 0; i < lst.Items.Count; i++ ) {
                // Each SetItemChecked raises the list's ItemCheck handler, which writes the change
                // onto the selected account.
                lst.SetItemChecked( i, isChecked );
            }

            lst.EndUpdate();
        }

        /// <summary>
        /// Blocks letters, punctuation and symbols. Digits, whitespace and control characters such
        /// as Backspace still get through, so '-' can't be typed and the interval can't go
        /// negative.
        /// </summary>
        private void txtInterval_KeyPress( object sender, KeyPressEventArgs e )
        {
            if ( char.IsLetter( e.KeyChar ) || char.IsPunctuation( e.KeyChar ) || char.IsSymbol( e.KeyChar ) ) {
                // Stop the character from being entered into the control since it is illegal.
                e.Handled = true;
            }
        }

        #region account list handling

        /// <summary>
        /// Draws each account as its avatar followed by its username. The selected row gets a light
        /// gray background and bold text.
        /// </summary>
        private void lstAccounts_DrawItem( object sender, DrawItemEventArgs e )
        {
            TrowlTwitterAccount ta = (TrowlTwitterAccount)lstAccounts.Items[e.Index];

            try {
                Font stringFont;

                //handle color changing
                if ( (e.State & DrawItemState.Selected) == DrawItemState.Selected ) {
                    // Draw the background of the ListBox control for each item.
                    e.Graphics.FillRectangle( Brushes.LightGray, e.Bounds );
                    stringFont = new Font( e.Font, FontStyle.Bold );
                }
                else {
                    e.Graphics.FillRectangle( SystemBrushes.Window, e.Bounds );
                    stringFont = (Font)e.Font.Clone();
                }

                // Draw the current item.
                Image icon;
                // Uses the cached avatar at LocalAppData\ImageCache\<AccountId>.png when the id is
                // positive and the file exists. Otherwise it falls back to the default avatar.
                if ( ta.AccountId > 0 && File.Exists( Path.Combine( TrowlLoad.LocalAppDataLocation, "ImageCache", ta.AccountId.ToString() + ".png" ) ) ) {
                    icon = new Bitmap( Path.Combine( TrowlLoad.LocalAppDataLocation, "ImageCache", ta.AccountId.ToString() + ".png" ) );
                }
                else {
                    icon = new Bitmap( TrowlLoad.DEFAULT_AVATAR );
                }

                // The icon area is the row inset by 3 pixels on each side. A 45-pixel row gives a
                // height of 39.
                Rectangle bounds = new Rectangle( e.Bounds.X + 3, e.Bounds.Y + 3, e.Bounds.Width - 6, e.Bounds.Height - 6 );
                // The width keeps the image's aspect ratio. A 48x48 icon in a 39-pixel-high box
                // becomes round(48 * 39 / 48) = 39 wide.
                bounds.Width = (int)Math.Round( icon.Width * ((double)bounds.Height / icon.Height) );
                e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                e.Graphics.DrawImage( icon, bounds );
                e.Graphics.DrawString( ((TrowlTwitterAccount)lstAccounts.Items[e.Index]).Username, stringFont, Brushes.Black, e.Bounds.Left + 50, e.Bounds.Top + 13 );

                // misc
                // A Bitmap loaded from a file keeps that file locked until it is disposed.
                icon.Dispose();
                stringFont.Dispose();
            }
            catch ( Exception ex ) {
                MessageBox.Show( ex.Message );
            }

            // The focus rectangle is drawn even if drawing the item failed.
            e.DrawFocusRectangle();
        }

        private void lstAccounts_MeasureItem( object sender, MeasureItemEventArgs e )
        {
            e.ItemHeight = 150;
        }

        /// <summary>
        /// Order matters: stop any running fetch, clear both checklists, load the account's flags
        /// into the controls, then start a new fetch. The form stays disabled until
        /// RunWorkerCompleted re-enables it.
        /// </summary>
        private void lstAccounts_SelectedIndexChanged( object sender, EventArgs e )
        {
            bgRetrieveFriends.CancelAsync();
            // BackgroundWorker posts its completion to this UI thread. DoEvents lets that posted
            // call run, and without it IsBusy would never clear and this loop would never end.
            while ( bgRetrieveFriends.IsBusy ) {
                Application.DoEvents();
            }

            lstFriendChecklist.Items.Clear();
            lstListChecklist.Items.Clear();

            // Assigning the controls below raises their change handlers, which write the same
            // values back onto this account.
            if ( SelectedAccount != null ) {
                pictureBox1.Visible = true;
                pnlAccountSettings.Enabled = false;
                btnSave.Enabled = false;
                lstAccounts.Enabled = false;
                lblAPI.Visible = false;

                //load info
                chkAllReplies.Checked = SelectedAccount.ShowAllReplies;
                // The checkbox means the opposite of OnlyRepliesToMe, hence the negation.
                chkOtherReplies.Checked = !SelectedAccount.OnlyRepliesToMe;
                chkDM.Checked = SelectedAccount.ShowAllDms;
                chkGrowlMissedTweets.Checked = SelectedAccount.ShowMissedTweets;
                chkUnsilenceToo.Checked = SelectedAccount.ShowMissedTweetsUnsilence;

                // The first matching case wins. An account with both ShowOnlyMissedMentions and
                // UseTweetMarker set lands on index 1, and that index's handler then clears
                // UseTweetMarker. With ShowMissedTweets off, the combo keeps its previous index.
                if ( SelectedAccount.ShowMissedTweets && SelectedAccount.ShowOnlyMissedMentions ) {
                    comboMissedTweets.SelectedIndex = 1;
                }
                else if ( SelectedAccount.ShowMissedTweets && SelectedAccount.UseTweetMarker ) {
                    comboMissedTweets.SelectedIndex = 2;
                }
                else if ( SelectedAccount.ShowMissedTweets ) {
                    comboMissedTweets.SelectedIndex = 0;
                }

                // "anyone" (index 1) is shown only when all replies are on as well. Otherwise
                // index 0 is shown, and a change to it clears ShowNonfollowerReplies through its
                // handler.
                if ( SelectedAccount.ShowAllReplies && SelectedAccount.ShowNonfollowerReplies ) {
                    comboNonfollowerReplies.SelectedIndex = 1;
                }
                else {
                    comboNonfollowerReplies.SelectedIndex = 0;
                }

                chkMonitorDMs.Checked = SelectedAccount.CheckForDMCommunication;
                chkRetweets.Checked = SelectedAccount.ShowRetweets;

                if ( lblChooseAccount.Visible ) {
                    lblChooseAccount.Visible = false;
                    lblChooseAccount.SendToBack();
                }

                // The account is passed as the worker argument, so DoWork never reads the list box
                // from its thread.
                bgRetrieveFriends.RunWorkerAsync( SelectedAccount );

            }
            else {
                // With no selection, as after Remove Account, the panel is disabled and covered by
                // the "Select an Account" label.
                pnlAccountSettings.Enabled = false;
                lblChooseAccount.Visible = true;
                lblChooseAccount.BringToFront();
            }
        }

        private void btnAddAccount_Click( object sender, EventArgs e )
        {
            AuthorizeAccount frmNewAccount = new AuthorizeAccount();

            // empty connection means that we didn't get anything acceptable
            DialogResult result = frmNewAccount.ShowDialog();
            // Only an OK result with a connection counts as a new authorization. Anything else
            // leaves the account list untouched.
            if ( result == DialogResult.OK && frmNewAccount.AuthorizedTwitterConnection != null ) {
                // save it on our list
                TwitterConnection newConn = frmNewAccount.AuthorizedTwitterConnection;
                string strUsername = frmNewAccount.AuthorizedUsername;
                long intId = frmNewAccount.AuthorizedAccountId;
                string strImage = frmNewAccount.AuthorizedUserAvatar;

                frmNewAccount.Dispose();

                // Accounts are matched by exact Username.
                var intAccountIndex = -1;
                for ( int i = 0; i < TwitterAccounts.Count; i++ ) {
                    if ( strUsername == TwitterAccounts[i].Username ) {
                        intAccountIndex = i;
                        break;
                    }
                }

                // already exists, replace credentials
                if ( intAccountIndex >= 0 ) {
                    // A re-authorized account is rebuilt from its old settings plus the new
                    // connection and put back at the same index, so the list order is kept.
                    TrowlTwitterAccount editedAccount = new TrowlTwitterAccount( TwitterAccounts[intAccountIndex], newConn );
                    TwitterAccounts.RemoveAt( intAccountIndex );
                    TwitterAccounts.Insert( intAccountIndex, editedAccount );
                }
                else {
                    TrowlTwitterAccount addAccount = new TrowlTwitterAccount( newConn, strUsername, intId, strImage );

                    TwitterAccounts.Add( addAccount );
                }

                ((CurrencyManager)lstAccounts.BindingContext[lstAccounts.DataSource]).Refresh();
                // Under Mono the refresh drops the selection without raising SelectedIndexChanged,
                // while a fetch it started is running; this selects the current account again, as
                // Windows keeps it. Remove Account does the same.
                lstAccounts.SelectedIndex = lstAccounts.BindingContext[lstAccounts.DataSource].Position;
            }
        }

        /// <summary>
        /// Writes without a null check. The only programmatic change comes from
        /// lstAccounts_SelectedIndexChanged after an account is selected.
        /// </summary>
        private void chkAllReplies_CheckedChanged( object sender, EventArgs e )
        {
            SelectedAccount.ShowAllReplies = chkAllReplies.Checked;

            if ( chkAllReplies.Checked ) {
                comboNonfollowerReplies.Enabled = true;
            }
            else {
                comboNonfollowerReplies.Enabled = false;
            }
        }

        private void chkOtherReplies_CheckedChanged( object sender, EventArgs e )
        {
            SelectedAccount.OnlyRepliesToMe = !chkOtherReplies.Checked;
        }

        private void chkDM_CheckedChanged( object sender, EventArgs e )
        {
            SelectedAccount.ShowAllDms = chkDM.Checked;
        }

        private void lblDMHelp_Click( object sender, EventArgs e )
        {
            tipDMHelp.Show( "If this option is enabled, Trowl will watch this account for DMs you've sent to yourself.\nIf you send the DM '@trowl silence on', Trowl will go into silent mode.\nLikewise, if you send the DM '@trowl silence off', silent mode will be turned off.", lblDMHelp );
        }

        private void chkMonitorDMs_CheckedChanged( object sender, EventArgs e )
        {
            SelectedAccount.CheckForDMCommunication = chkMonitorDMs.Checked;
        }

        private void chkGrowlMissedTweets_CheckedChanged( object sender, EventArgs e )
        {
            // The combo and the "coming out of Silence" box only apply while missed tweets are
            // enabled, so they follow this checkbox.
            SelectedAccount.ShowMissedTweets = chkGrowlMissedTweets.Checked;

            comboMissedTweets.Enabled = chkUnsilenceToo.Enabled = chkGrowlMissedTweets.Checked;
        }

        private void chkRetweets_CheckedChanged( object sender, EventArgs e )
        {
            SelectedAccount.ShowRetweets = chkRetweets.Checked;
        }

        /// <summary>
        /// Removal needs at least two accounts and a Yes answer. Any other answer returns without
        /// changes.
        /// </summary>
        private void btnRemoveAccount_Click( object sender, EventArgs e )
        {
            if ( lstAccounts.Items.Count > 1 ) {
                DialogResult result = MessageBox.Show( "Are you sure you wish to remove the account '" + SelectedAccount.Username + "'?", "Account List", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question );

                if ( result == DialogResult.Yes ) {
                    // An active user stream is closed before the account leaves the list.
                    if ( SelectedAccount.IsStreamActive ) {
                        SelectedAccount.CloseUserStream();
                    }

                    TwitterAccounts.Remove( SelectedAccount );
                    ((CurrencyManager)lstAccounts.BindingContext[lstAccounts.DataSource]).Refresh();
                    // After the rebinding, the current position is reselected and then cleared.
                    // ClearSelected leaves no account selected, which shows the choose-account
                    // overlay.
                    lstAccounts.SelectedIndex = lstAccounts.BindingContext[lstAccounts.DataSource].Position;
                    lstAccounts.ClearSelected();
                }
                else
                    return;
            }
            else {
                MessageBox.Show( "You cannot remove the last account.", "Account List", MessageBoxButtons.OKCancel, MessageBoxIcon.Error );
            }
        }

        #endregion

        #region about tab

        /// <summary>
        /// The address is chosen by the sender's Name, so renaming one of these link controls in
        /// the designer stops it from matching.
        /// </summary>
        private void LinkLabel_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
        {
            String linkUrl = "";
            if ( ((LinkLabel)sender).Name == "lblLink" )
                linkUrl = "http://dorvira.example/trowl";
            else if ( ((LinkLabel)sender).Name == "lnkTwitter" )
                linkUrl = "http://twitter.com/TrowlForWindows";
            else if ( ((LinkLabel)sender).Name == "lnkGoogleGroup" )
                linkUrl = "http://groups.google.com/group/trowl-for-windows";

            TrowlLoad.OpenURL( linkUrl );
        }

        #endregion

        #region friends and lists tab

        /// <summary>
        /// The selected tab is marked only by its BackColor, which FriendsTabSelected reads back.
        /// The one-pixel lblTabBlend line moves under the chosen tab to hide its bottom border.
        /// </summary>
        private void lblFriendsTab_Click( object sender, EventArgs e )
        {
            lblFriendsTab.BackColor = SystemColors.Window;
            lblListsTab.BackColor = SystemColors.Control;
            // Friends tab at Left 12 puts the blend at 13. The Lists tab at 86 puts it at 87.
            lblTabBlend.Left = lblFriendsTab.Left + 1;

            // Both checklists sit at the same spot, so bringing one to the front is what switches
            // the visible list.
            lstFriendChecklist.BringToFront();
            lblTabBlend.BringToFront();

            this.InitializeFriendListTabs();
            Application.DoEvents();
        }

        private void lblListsTab_Click( object sender, EventArgs e )
        {
            lblFriendsTab.BackColor = SystemColors.Control;
            lblListsTab.BackColor = SystemColors.Window;
            lblTabBlend.Left = lblListsTab.Left + 1;

            lstListChecklist.BringToFront();
            lblTabBlend.BringToFront();

            this.InitializeFriendListTabs();
            Application.DoEvents();
        }

        private Boolean FriendsTabSelected
        {
            get
            {
                return lblFriendsTab.BackColor == SystemColors.Window;
            }
        }

        private Boolean ListsTabSelected
        {
            get
            {
                return lblListsTab.BackColor == SystemColors.Window;
            }
        }

        /// <summary>
        /// Null whenever nothing is selected in lstAccounts, including before binding in the
        /// constructor.
        /// </summary>
        private TrowlTwitterAccount SelectedAccount
        {
            get
            {
                return (TrowlTwitterAccount)lstAccounts.SelectedItem;
            }
        }

        /// <summary>
        /// Applies to whichever checklist is visible. With 0 items, 0 == 0 marks the toggle checked
        /// but leaves it disabled. This method never disables the list itself.
        /// </summary>
        private void InitializeFriendListTabs()
        {
            CheckedListBox lst;

            if (FriendsTabSelected)
            {
                lst = lstFriendChecklist;
            }
            else
            {
                lst = lstListChecklist;
            }

            chkAllFriendsToggle.Checked = (lst.Items.Count == lst.CheckedIndices.Count);

            if (lst.Items.Count > 0)
            {
                lst.Enabled = true;
                chkAllFriendsToggle.Enabled = true;
            }
            else
            {
                chkAllFriendsToggle.Enabled = false;
            }
        }

        #endregion

        /// <summary>
        /// If the server call fails with a web or XML error, it falls back to the account's saved
        /// friend names as bare TwitterUsers. All saved friends then show checked and none are
        /// removed by the reconciliation in RunWorkerCompleted. Other exceptions pass up to DoWork.
        /// </summary>
        private List<TwitterUser> GetFullFriendList( TrowlTwitterAccount ta )
        {
            List<TwitterUser> resultUsers = new List<TwitterUser>();

            try {
                resultUsers = ta.RetrieveAllFriends();
            }
            catch ( WebException w ) {
                MessageBox.Show( "There was a problem retrieving your friends list from Twitter. Please try again later.\n(" + TwitterConnection.GetError( w ) + ")", "Twitter Server Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
                // Each fallback user carries only a UserName.
                resultUsers = ta.Friends.Select( f => new TwitterUser { UserName = f } ).ToList();
            }
            catch ( XmlException ) {
                MessageBox.Show( "An unexpected response was retrieved from Twitter. Please try again later.", "Twitter Response Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
                resultUsers = ta.Friends.Select( f => new TwitterUser { UserName = f } ).ToList();
            }

            return resultUsers;
        }

        /// <summary>
        /// Personal lists come first, then subscribed ones, and duplicates are left for DoWork's
        /// Distinct.
        /// </summary>
        private List<TwitterList> GetFullListList(TrowlTwitterAccount ta)
        {
            List<TwitterList> resultLists = new List<TwitterList>();

            resultLists.AddRange(GetListsOfType(ta, ListTypes.Personal));
            resultLists.AddRange(GetListsOfType(ta, ListTypes.Subscribed));

            return resultLists;
        }

        /// <summary>
        /// Pages through one list type with string cursors. The first request uses "-1", and each
        /// later one uses the returned next cursor.
        /// </summary>
        private List<TwitterList> GetListsOfType(TrowlTwitterAccount ta, ListTypes lt)
        {
            lists_cursor resultedLists = null;
            bool hasMoreLists = true;
            string nextCursor = "-1";

            List<TwitterList> newLists = new List<TwitterList>();

            // Paging stops on a "0" cursor, an empty page, an error, or a cancel request between
            // pages.
            while (nextCursor != "0" && hasMoreLists && !bgRetrieveFriends.CancellationPending)
            {
                try
                {
                    if (lt == ListTypes.Personal)
                    {
                        resultedLists = ta.RetrieveLists(nextCursor);
                    }
                    else if (lt == ListTypes.Subscribed)
                    {
                        resultedLists = ta.RetrieveSubscribedLists(nextCursor);
                    }
                }
                catch (WebException w)
                {
                    MessageBox.Show("There was a problem retrieving your lists from Twitter. Please try again later.\n(" + TwitterConnection.GetError(w) + ")", "Twitter Server Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // An error discards every page already gathered for this type and ends the
                    // loop, so the result is all of this type or none.
                    newLists.Clear();
                    resultedLists = null;
                }
                catch (XmlException)
                {
                    MessageBox.Show("An unexpected response was retrieved from Twitter. Please try again later.", "Twitter Response Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    newLists.Clear();
                    resultedLists = null;
                }

                if (resultedLists != null)
                {
                    if (resultedLists.lists.Count() > 0)
                    {
                        newLists.AddRange(resultedLists.lists.Select(l => new TwitterList(l)));

                        // Example: pages come back with next cursors "123" and then "0". That
                        // makes two requests, and the loop ends before a third.
                        nextCursor = resultedLists.next_cursor_str;
                    }
                    else
                    {
                        hasMoreLists = false;
                    }
                }
                else
                {
                    hasMoreLists = false;
                }
            }

            return newLists;
        }

        /// <summary>
        /// Reached through the list checklist's context menu. It needs both a highlighted list and
        /// an account.
        /// </summary>
        private void mnuDetail_Click(object sender, EventArgs e)
        {
            if (lstListChecklist.SelectedItem != null && SelectedAccount != null)
            {
                ListMemberships frmLists = new ListMemberships((TwitterList)lstListChecklist.SelectedItem, SelectedAccount);
                frmLists.ShowDialog();
                frmLists.Dispose();
            }
        }

        private void btnAdd_Click( object sender, EventArgs e )
        {
            TrowlSettingsAddSearch tsas = new TrowlSettingsAddSearch();

            if ( tsas.ShowDialog() == DialogResult.OK ) {
                // A new query is added with 0 as its second argument, and the list box is then
                // rebound to show it.
                TrowlLoad.TwitterSearchList.Add( new TwitterSearchQuery( tsas.ChosenSearch, 0 ) );

                this.RefreshSearchList();
            }

            tsas.Dispose();
        }

        private void btnRemove_Click( object sender, EventArgs e )
        {
            // With nothing highlighted, SelectedItem is null and Remove finds nothing to take out.
            TrowlLoad.TwitterSearchList.Remove( (TwitterSearchQuery)lstSearchTerms.SelectedItem );
            this.RefreshSearchList();
        }

        /// <summary>
        /// A left click stores the clicked label in the menu's Tag before showing it. That Tag is
        /// how the menu items know which trend to act on.
        /// </summary>
        private void lblTrend_Click(object sender, EventArgs e)
        {
            Label curLabel = (Label)sender;

            curLabel.ContextMenuStrip.Tag = curLabel;
            curLabel.ContextMenuStrip.Show( Control.MousePosition );
        }

        /// <summary>
        /// If the menu was opened by right-click, which does not set Tag, GetLabelFromMenu returns
        /// null and nothing is added.
        /// </summary>
        private void addToSearchListToolStripMenuItem_Click( object sender, EventArgs e )
        {
            Label curLabel = this.GetLabelFromMenu((ToolStripMenuItem)sender);

            if ( curLabel != null && curLabel.Tag != null ) {
                TwitterTrends.Trend curTrend = (TwitterTrends.Trend)curLabel.Tag;
                // The trend query is URL-decoded before being stored as a search term.
                TrowlLoad.TwitterSearchList.Add( new TwitterSearchQuery( HttpUtility.UrlDecode( curTrend.QueryForSearch ), 0 ) );

                this.RefreshSearchList();
            }
        }

        /// <summary>
        /// Unlike Add, this passes the raw, still-encoded query to the search URL builder.
        /// </summary>
        private void viewSearchResultsToolStripMenuItem_Click( object sender, EventArgs e )
        {
            Label curLabel = this.GetLabelFromMenu( (ToolStripMenuItem)sender );

            if ( curLabel != null && curLabel.Tag != null ) {
                TrowlLoad.OpenURL( TwitterConnection.GetTwitterSearchUrl( ((TwitterTrends.Trend)curLabel.Tag).QueryForSearch ) );
            }
        }

        /// <summary>
        /// List&lt;T&gt; raises no change notifications, so the binding is refreshed by hand after
        /// each edit to the search list.
        /// </summary>
        private void RefreshSearchList()
        {
            ((CurrencyManager)lstSearchTerms.BindingContext[lstSearchTerms.DataSource]).Refresh();
        }

        /// <summary>
        /// Reads the label stored by lblTrend_Click and clears it. A later right-click then finds
        /// null and does not reuse a stale label.
        /// </summary>
        private Label GetLabelFromMenu( ToolStripMenuItem menu )
        {
            Label curLabel = (Label)menu.Owner.Tag;
            menu.Owner.Tag = null;

            return curLabel;
        }

        /// <summary>
        /// The trend labels are created in code, so they are detached and disposed here.
        /// Controls.Clear removes controls without disposing them.
        /// </summary>
        private void TrowlSettings_FormClosed( object sender, FormClosedEventArgs e )
        {
            // Copied out first so that clearing and disposing don't modify the collection being
            // enumerated.
            List<Label> lstLabels = new List<Label>();

            foreach ( Control ctrl in pnlTrends.Controls ) {
                if ( ctrl is Label ) {
                    lstLabels.Add( (Label)ctrl );
                }
            }

            pnlTrends.Controls.Clear();

            foreach ( Label lbl in lstLabels ) {
                lbl.Tag = null;
                lbl.ContextMenuStrip = null;
                // Dropping Tag and ContextMenuStrip first releases the labels' references to the
                // Trend objects and the shared menu.
                lbl.Dispose();
            }

            lstLabels.Clear();
        }

        /// <summary>
        /// Guarded because the control can change while no account is selected.
        /// </summary>
        private void chkUnsilenceToo_CheckedChanged( object sender, EventArgs e )
        {
            if ( SelectedAccount != null ) {
                SelectedAccount.ShowMissedTweetsUnsilence = chkUnsilenceToo.Checked;
            }
        }

        /// <summary>
        /// Maps the three entries to the flags: 0 means all missed tweets, 1 means mentions only,
        /// and 2 means TweetMarker. Each choice clears the other flag. The null guard covers the
        /// constructor setting index 0 before any account exists.
        /// </summary>
        private void comboMissedTweets_SelectedIndexChanged( object sender, EventArgs e )
        {
            if ( SelectedAccount != null ) {
                if ( comboMissedTweets.SelectedIndex == 0 ) {
                    SelectedAccount.ShowMissedTweets = true;
                    SelectedAccount.ShowOnlyMissedMentions = SelectedAccount.UseTweetMarker = false;
                }
                else if ( comboMissedTweets.SelectedIndex == 1 ) {
                    SelectedAccount.ShowMissedTweets = SelectedAccount.ShowOnlyMissedMentions = true;
                    SelectedAccount.UseTweetMarker = false;
                }
                else if ( comboMissedTweets.SelectedIndex == 2 ) {
                    SelectedAccount.ShowMissedTweets = SelectedAccount.UseTweetMarker = true;
                    SelectedAccount.ShowOnlyMissedMentions = false;
                }
            }
        }

        /// <summary>
        /// Keeps the combo right after the auto-sized checkbox text, at 25 + 139 = 164 with the
        /// designer sizes.
        /// </summary>
        private void chkGrowlMissedTweets_SizeChanged( object sender, EventArgs e )
        {
            comboMissedTweets.Left = chkGrowlMissedTweets.Right;
        }

        /// <summary>
        /// Backs up the values currently in Settings.Default, not unsaved control states, so
        /// backing up before Save captures the previous values.
        /// </summary>
        private void SaveSettingsBackup()
        {
            string backupXML = "<SettingsBackup>";

            backupXML += "<autologin>" + Settings.Default.autologin.ToString() + "</autologin>";
            backupXML += "<check_interval>" + Settings.Default.check_interval.ToString() + "</check_interval>";
            backupXML += "<auto_checkupdates>" + Settings.Default.auto_checkupdates.ToString() + "</auto_checkupdates>";
            // String-valued settings are HTML-encoded so their own markup can't break the wrapper
            // element. Booleans and numbers are written with ToString.
            backupXML += "<account_data>" + HttpUtility.HtmlEncode( Settings.Default.account_data.ToString() ) + "</account_data>";
            backupXML += "<show_source_account_name>" + Settings.Default.show_source_account_name.ToString() + "</show_source_account_name>";
            backupXML += "<show_source_account_image>" + Settings.Default.show_source_account_image.ToString() + "</show_source_account_image>";
            backupXML += "<last_account_used>" + HttpUtility.HtmlEncode( Settings.Default.last_account_used.ToString() ) + "</last_account_used>";
            backupXML += "<shorten_urls>" + Settings.Default.shorten_urls.ToString() + "</shorten_urls>";
            backupXML += "<concurrent_notifications_search>" + Settings.Default.concurrent_notifications_search.ToString() + "</concurrent_notifications_search>";
            backupXML += "<always_check_tweets>" + Settings.Default.always_check_tweets.ToString() + "</always_check_tweets>";
            backupXML += "<searches>" + HttpUtility.HtmlEncode( Settings.Default.searches.ToString() ) + "</searches>";
            backupXML += "<multi_account_new_tweet>" + Settings.Default.multi_account_new_tweet.ToString() + "</multi_account_new_tweet>";
            backupXML += "<auto_silence>" + Settings.Default.auto_silence.ToString() + "</auto_silence>";
            backupXML += "<hotkey_keys>" + HttpUtility.HtmlEncode( Settings.Default.hotkey_keys.ToString() ) + "</hotkey_keys>";
            backupXML += "<use_hotkey>" + Settings.Default.use_hotkey.ToString() + "</use_hotkey>";
            backupXML += "<use_idle>" + Settings.Default.use_idle.ToString() + "</use_idle>";
            // The force_tweet_interval setting is written under the tag name force_interval.
            backupXML += "<force_interval>" + Settings.Default.force_tweet_interval.ToString() + "</force_interval>";
            backupXML += "<flag_spam>" + Settings.Default.flag_spam.ToString() + "</flag_spam>";
            backupXML += "<report_zerozero>" + Settings.Default.report_zerozero.ToString() + "</report_zerozero>";

            backupXML += "</SettingsBackup>";

            StreamWriter objBackupWriter;
            // Overwrites settings_backup.txt in the local app data folder. Any failure while
            // creating or writing it shows the error box instead.
            try {
                // save to ~\Local Settings\Application Data
                objBackupWriter = new StreamWriter(TrowlLoad.LocalAppDataLocation + "\\settings_backup.txt", false);
                objBackupWriter.WriteLine(backupXML);
                objBackupWriter.Close();

                objBackupWriter.Dispose();

                MessageBox.Show( "Settings backup successfully created.", "Backup", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch {
                MessageBox.Show( "There was an error creating your backup. Your settings are NOT backed up!", "Backup Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
        }

        private void btnBackupSettings_Click( object sender, EventArgs e ) {
            this.SaveSettingsBackup();
        }

        /// <summary>
        /// Swallows every typed character, so txtHotkey's text changes only through
        /// textBox1_KeyDown.
        /// </summary>
        private void textBox1_KeyPress( object sender, KeyPressEventArgs e ) {
            e.Handled = true;
        }

        /// <summary>
        /// Records a combination only when a letter, digit or punctuation key is pressed with at
        /// least one modifier held. It builds the hotkey markup for the Tag and a readable label
        /// for the box.
        /// </summary>
        private void textBox1_KeyDown( object sender, KeyEventArgs e ) {
            // The key code is tested as a char, so the filter below looks at the virtual-key value
            // rather than at typed text.
            Char key = (Char)e.KeyValue;
        
            if ( Char.IsLetterOrDigit( key ) || Char.IsPunctuation( key ) ) {
                if ( ModifierKeys != Keys.None ) {
                    Hotkey h = new Hotkey();

                    string keys = "<hotkey>";

                    if ( e.Control ) {
                        keys += "<modifier>Control</modifier>";
                        h.Control = true;
                    }

                    if ( e.Alt ) {
                        keys += "<modifier>Alt</modifier>";
                        h.Alt = true;
                    }

                    if ( e.Shift ) {
                        keys += "<modifier>Shift</modifier>";
                        h.Shift = true;
                    }

                    // The trigger is stored as the numeric key code. Ctrl+Shift+A gives
                    // <hotkey><modifier>Control</modifier><modifier>Shift</modifier><trigger>65</trigger></hotkey>.
                    keys += "<trigger>" + ((int)e.KeyCode).ToString() + "</trigger></hotkey>";

                    h.KeyCode = e.KeyCode;

                    txtHotkey.Tag = keys;

                    txtHotkey.Text = ModifierKeys.ToString() + "+";
                    try {
                        // The key is translated with no modifiers pressed, so letters appear in
                        // lower case. A key that ToAscii can't map shows "?".
                        txtHotkey.Text += ToAscii( e.KeyCode, Keys.None );
                    }
                    catch {
                        txtHotkey.Text += "?";
                    }

                    // The exclamation icon, with its tooltip about a possible conflict, appears
                    // when this form can't register the combination. It is hidden again once a
                    // usable one is entered.
                    if ( !h.GetCanRegister( this ) ) {
                        picExclamation.Visible = true;
                    }
                    else if ( picExclamation.Visible ) {
                        picExclamation.Visible = false;
                    }

                    e.Handled = true;
                }
            }
        }

        private void chkHotkey_CheckedChanged( object sender, EventArgs e ) {
            txtHotkey.Enabled = chkHotkey.Checked;
        }

        /// <summary>
        /// Clears the box on focus so a new combination can be entered. The stored Tag is unchanged
        /// until a valid key is pressed.
        /// </summary>
        private void txtHotkey_Enter( object sender, EventArgs e ) {
            txtHotkey.Text = "";
        }

        /// <summary>
        /// Rebuilds the display from the Tag. Example: Control, Shift and A give "Control,Shift+a".
        /// Any exception, including ToAscii's "Invalid key", is swallowed, and whatever text was in
        /// the box stays.
        /// </summary>
        private void PopulateHotkeyTextbox() {
            try {
                String modifiers = "";
                var keys = TrowlLoad.ReadHotKey( (string)txtHotkey.Tag );

                foreach ( Keys k in keys ) {
                    if ( k == Keys.Alt ) {
                        modifiers += "Alt,";
                    }
                    else if ( k == Keys.Control ) {
                        modifiers += "Control,";
                    }
                    else if ( k == Keys.Shift ) {
                        modifiers += "Shift,";
                    }
                    else {
                        // The last non-modifier key wins and is written before the modifiers are
                        // prepended below.
                        txtHotkey.Text = ToAscii( k, Keys.None ).ToString();
                    }
                }

                txtHotkey.Text = modifiers.TrimEnd( new Char[] { ',' } ) + "+" + txtHotkey.Text;
            }
            catch { }
        }

        /// <summary>
        /// Leaving the box empty restores the text of the stored combination.
        /// </summary>
        private void txtHotkey_Leave( object sender, EventArgs e ) {
            if ( txtHotkey.Text == string.Empty && txtHotkey.Tag != null ) {
                PopulateHotkeyTextbox();
            }
        }

        /// <summary>
        /// Maps a key code to its character. Numeric-keypad and Oem keys get explicit mappings, and
        /// other codes are cast directly.
        /// </summary>
        public static char GetCharFromKeys( Keys keyData ) {
            char retVal;

            switch ( keyData ) {
                case Keys.Add:
                case Keys.Oemplus: retVal = '+'; break;
                case Keys.Subtract:
                case Keys.OemMinus: retVal = '-'; break;
                case Keys.OemQuestion:
                case Keys.Divide: retVal = '/'; break;
                case Keys.OemQuestion | Keys.Shift: retVal = '?'; break;
                default:
                    // Keypad digits are shifted down by 48. NumPad0 (96) becomes 48, which is '0'.
                    if ( Keys.NumPad0 <= keyData && keyData <= Keys.NumPad9 )
                        retVal = (char)(keyData - 48);
                    else
                        retVal = (char)keyData;
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Throws unless the key translates to exactly one character.
        /// </summary>
        public static char ToAscii( Keys key, Keys modifiers ) {
            byte[] keyboardState = GetKeyState( modifiers );
            StringBuilder outputChar = new StringBuilder( 2 );
            // A scan code of 0 and flags of 0 leave the translation to the virtual-key code and
            // the supplied key state.
            int result = ToAscii( (uint)key, 0, keyboardState, outputChar, 0 );

            if ( result == 1 ) {
                return outputChar[0];
            }
            else {
                throw new Exception( "Invalid key" );
            }
        }

        /// <summary>
        /// Gives the high bit to each Keys value whose bits all lie within modifiers. With
        /// Keys.None, as every call here passes, only entry 0 is set, so no real key counts as
        /// held.
        /// </summary>
        private static byte[] GetKeyState( Keys modifiers ) {
            byte[] keyState = new byte[256];

            foreach(Keys k in Enum.GetValues(typeof(Keys))) {
                if((modifiers & k) == k) {
                    keyState[(int)k] = TrowlSettings.HighBit;
                }
            }

            return keyState;
        }

        /// <summary>
        /// Decides by the displayed text, so renaming the "anyone" item changes the behaviour.
        /// </summary>
        private void comboNonfollowerReplies_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboNonfollowerReplies.Text == "anyone")
            {
                SelectedAccount.ShowNonfollowerReplies = true;
            }
            else
            {
                SelectedAccount.ShowNonfollowerReplies = false;
            }
        }

        /// <summary>
        /// The criteria panel is usable only while spam detection is on.
        /// </summary>
        private void chkFlagSpam_CheckedChanged( object sender, EventArgs e ) {
            pnlSpamCriteria.Enabled = chkFlagSpam.Checked;
        }
    }
}
