/*
 * Composes and sends a new tweet, reply, retweet or direct message from one of the loaded
 * accounts. The constructors set TweetType and SourceTweet. InitializeTweetType then sets up the
 * text box, the retweet panel and the toolbar for that type, and NewTweet_Load starts or stops
 * location for the types it leaves alone. Each text change runs txtTweet_TextChanged, which
 * recomputes the adjusted length (URLs and attached photos counted at configured lengths) and
 * updates the counter, the send button and the tools that depend on whether the text is a DM. Key
 * handlers drive an @-username completion list built from the selected account's OtherUsers.
 * btnTweet_Click checks length and account, calls SendTweet, and saves settings and closes only on
 * success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.IO;
using System.Net;
using System.Drawing;
using System.Device.Location;

namespace Trowl
{
    public partial class NewTweet : Form
    {
        /// <summary>
        /// True when the text starts with "d" or "D", whitespace, a name of letters, digits or
        /// underscores, and more whitespace. So "d bob hi" and "d bob " match, but "d bob" and
        /// "dbob hi" do not. The regex is rebuilt on every read.
        /// </summary>
        private bool IsDm
        {
            get
            {
                Regex _rDm = new Regex("^[dD]\\s+[a-zA-Z0-9_]+\\s+");
                if (_rDm.IsMatch(txtTweet.Text))
                    return true;
                return false;
            }
        }

        /// <summary>
        /// The same list is bound as the account combo's DataSource, so an index into it is also a
        /// combo index, which SelectAccount relies on.
        /// </summary>
        private List<TrowlTwitterAccount> TwitterAccounts;
        /// <summary>
        /// Holds one of "NEWTWEET", "REPLY", "RETWEET" or "DMESSAGE". These strings are compared
        /// throughout, and the tweet-type menu switches between the middle two.
        /// </summary>
        private string TweetType;
        /// <summary>
        /// Set only when the source status wraps a retweet. It holds the retweeter's name, while
        /// SourceTweet holds the inner status.
        /// </summary>
        private string SourceTweetRetweetedBy;
        private UserStatus SourceTweet;
        /// <summary>
        /// Becomes true once a completion entry is selected. selectItem replaces the typed prefix
        /// only while it is true.
        /// </summary>
        private bool wordMatched;
        /// <summary>
        /// Stays null until EnableLocation first runs. SendTweet and DisableLocation both check for
        /// null.
        /// </summary>
        private GeoCoordinateWatcher LocationWatcher;

        /// <summary>
        /// _userList holds lowercased copies of lstUsernames.Items in the list box's sorted order,
        /// so a BinarySearch index in it is also a list box index. attachedMedia holds the full
        /// paths of the chosen photos, in the same order as their menu items.
        /// </summary>
        private List<string> _userList = new List<string>(), attachedMedia = new List<string>();
        /// <summary>
        /// Characters typed since the completion list opened. LocateUsername uses them as the
        /// prefix to look up.
        /// </summary>
        private string typed = "";
        public NewTweet()
        {
            // The controls must exist before the account binding and the settings below can touch
            // them.
            InitializeComponent();
            TwitterAccounts = TrowlLoad.TwitterAccountList;
            TweetType = "NEWTWEET";
            SourceTweet = null;

            // The hosted combo shows each account's Username and is given the form's
            // BindingContext for this data binding.
            this.tscbAccount.ComboBox.DataSource = TwitterAccounts;
            this.tscbAccount.ComboBox.DisplayMember = "Username";
            this.tscbAccount.ComboBox.BindingContext = BindingContext;

            // SelectAccount leaves the selection as it is when no account name matches the saved
            // one.
            if (Properties.Settings.Default.last_account_used != string.Empty)
                SelectAccount(Properties.Settings.Default.last_account_used);
            // Assigning Checked raises CheckedChanged whenever the value changes, and that handler
            // copies it into txtTweet.AutoShortenUrls.
            this.toolbtnShrinkUrls.Checked = Properties.Settings.Default.shorten_urls;
        }

        public NewTweet(string task, UserStatus tweetSource)
            : this()
        {
            // ignore 'task' param if tweet is empty, so new tweets through profile @replies work
            if (task == "NEWTWEET" && tweetSource != null)
            {
                txtTweet.Text = "@" + tweetSource.UserName + " ";
                txtTweet.SelectionStart = txtTweet.Text.Length;
            }
            else
            {
                // otherwise, keep going!
                TweetType = task;
                // When the source is a retweet, replies and retweets target the inner status and
                // remember who retweeted it.
                if (tweetSource != null && tweetSource.RetweetedUserStatus != null)
                {
                    SourceTweetRetweetedBy = tweetSource.UserName;
                    SourceTweet = tweetSource.RetweetedUserStatus;
                }
                else
                    SourceTweet = tweetSource;

                // Locks the combo to the account the source arrived on. An empty SourceAccount
                // leaves the user free to choose.
                if (SourceTweet != null && SourceTweet.SourceAccount != "")
                {
                    SelectAccount(SourceTweet.SourceAccount);
                    this.tscbAccount.Enabled = false;
                }

                if (SourceTweet != null)
                {
                    if (task == "REPLY" || task == "RETWEET")
                    {
                        // Direct messages cannot be retweeted, so for a "dm" source the type menu
                        // offers only Reply.
                        InitializeTweetType();

                        if (SourceTweet.Type == "dm")
                        {
                            this.retweetToolStripMenuItem.Visible = false;
                        }
                    }
                    else if (task == "DMESSAGE")
                    {
                        // The "d name " prefix makes IsDm true. Setting Text raises TextChanged,
                        // which then disables media, quote and location.
                        txtTweet.Text = "d " + SourceTweet.UserName + " ";
                        txtTweet.SelectionStart = txtTweet.Text.Length;
                    }
                }
            }
        }

        /// <summary>
        /// Called from the constructor and from the tweet-type menu. Send is disabled first. In the
        /// reply path, HideRetweet and any text assignment rerun txtTweet_TextChanged, which
        /// enables send again only if the text is non-empty. In the retweet path, ShowRetweet
        /// enables it from the status text.
        /// </summary>
        private void InitializeTweetType()
        {
            btnTweet.Enabled = false;

            if (TweetType == "REPLY")
            {
                HideRetweet();

                // Prefills only an empty box, so switching back from Retweet keeps anything
                // already typed.
                if (txtTweet.Text == string.Empty)
                {
                    txtTweet.Text = "@" + SourceTweet.UserName + " ";

                    // Marks the end of "@author ". Example: author ann, retweeted by bob, mentions
                    // [cat]: the text becomes "@ann @bob @cat " (15 chars). The selection then
                    // starts at 5 with length 15-5-1=9, covering "@bob @cat" without the final
                    // space.
                    int selectStart = txtTweet.Text.Length;
                    if (SourceTweetRetweetedBy != null)
                        txtTweet.Text += "@" + SourceTweetRetweetedBy + " ";

                    if (SourceTweet.Mentions != null && SourceTweet.Mentions.Count > 0)
                    {
                        foreach (string mention in SourceTweet.Mentions)
                        {
                            // Skips the account the tweet arrived on and the retweeter, who was
                            // already added above.
                            if (mention != SourceTweet.SourceAccount && mention != SourceTweetRetweetedBy)
                                txtTweet.Text += "@" + mention + " ";
                        }
                    }

                    if (txtTweet.Text.Length > selectStart)
                    {
                        // place cursor at the starting end of the existing text for the convenience of the user
                        txtTweet.Select(selectStart, txtTweet.Text.Length - selectStart - 1);
                    }
                    else
                        txtTweet.SelectionStart = txtTweet.Text.Length;
                }

                // set quote tweet button ToolTip containing Original Tweet
                toolbtnQuoteTweet.ToolTipText = "Click to Paste Original Tweet:\n";
                // Longer statuses are split into two tooltip lines at the first space at or after
                // index 60. When no such space exists, only the heading line is shown.
                if (SourceTweet.Status.Length > 75)
                {
                    int space = SourceTweet.Status.IndexOf(' ', 60);
                    if (space > 0)
                        toolbtnQuoteTweet.ToolTipText += SourceTweet.Status.Substring(0, space) + "\n" + SourceTweet.Status.Substring(space + 1);
                }
                else toolbtnQuoteTweet.ToolTipText += SourceTweet.Status;

                // swap toolbtn images
                this.toolStripButtonTweetType.Visible = this.toolStripSeparator.Visible = true;
                // The resource image is copied into a new Bitmap before being assigned to the
                // button.
                this.toolStripButtonTweetType.Image = new Bitmap(Properties.Resources.reply_drop_item);

                // Quoting and location are offered for replies only when the text is not a DM.
                if (!IsDm)
                {
                    this.toolbtnQuoteTweet.Enabled = true;
                    EnableLocation();
                }

                txtTweet.Focus();
            }
            else if (TweetType == "RETWEET")
            {
                ShowRetweet();

                // Differing IDs mean the source is itself a retweet, so the inner text and avatar
                // are shown. SendTweet makes the same test to choose which ID to retweet.
                if (SourceTweet.OriginalTweetID != SourceTweet.TweetID)
                {
                    lblRetweetStatus.Text = SourceTweet.RetweetedStatus;
                    picRetweetAvatar.ImageLocation = SourceTweet.RetweetedProfileImage;
                }
                else
                {
                    lblRetweetStatus.Text = SourceTweet.Status;
                    picRetweetAvatar.ImageLocation = SourceTweet.ProfileImage;
                }

                // set MaximumSize width of lblRetweetStatus if its width is more than panel's display area
                if (lblRetweetStatus.Location.X + lblRetweetStatus.Size.Width >= pnlRetweet.DisplayRectangle.Width)
                    lblRetweetStatus.MaximumSize = new Size(lblRetweetStatus.Width - (pnlRetweet.AutoScrollMargin.Width + 5), 0);

                // swap toolbtn images
                this.toolStripButtonTweetType.Visible = this.toolStripSeparator.Visible = true;
                this.toolStripButtonTweetType.Image = new Bitmap(Properties.Resources.retweet_drop_item);

                DisableLocation();
                btnLocation.Text = "Not available for retweets or DMs.";
            }
            else
                this.txtTweet.SelectionStart = txtTweet.Text.Length;

            // Lets the form repaint the changed layout right away.
            Application.DoEvents();
        }

        /// <summary>
        /// Only NEWTWEET and DMESSAGE are handled here. Replies and retweets already set location
        /// in InitializeTweetType.
        /// </summary>
        private void NewTweet_Load(object sender, EventArgs e)
        {
            if (TweetType == "NEWTWEET")
            {
                EnableLocation();
            }
            else if (TweetType == "DMESSAGE")
            {
                DisableLocation();
                btnLocation.Text = "Not available for retweets or DMs.";
            }
        }

        /// <summary>
        /// Returns false after showing a message when the request fails with a WebException. Other
        /// exceptions are not caught here. A srcID of 0 means the tweet is not a reply. userName,
        /// when set, is passed to AddOtherUser, so that person can appear in later username lists.
        /// </summary>
        public bool SendTweet()
        {
            long srcID = 0;
            string userName = string.Empty;

            // A reply is linked to its source only while the text still begins with "@author".
            // Replies to DMs are never linked.
            if (TweetType == "REPLY" && SourceTweet != null && SourceTweet.Type != "dm")
            {
                if (txtTweet.Text.StartsWith("@" + SourceTweet.UserName))
                {
                    srcID = SourceTweet.TweetID;
                    userName = SourceTweet.UserName;
                }
            }
            else if (TweetType == "RETWEET")
            {
                // For a retweet of a retweet, the original status is retweeted and its author
                // recorded. Otherwise the source ID is used and no name is recorded.
                if (SourceTweet.OriginalTweetID != SourceTweet.TweetID)
                {
                    srcID = SourceTweet.OriginalTweetID;
                    userName = SourceTweet.RetweetedUserName;
                }
                else
                    srcID = SourceTweet.TweetID;
            }

            try
            {
                // btnTweet_Click has already checked that an account is selected, so the cast item
                // is set when called from there.
                TrowlTwitterAccount sender = (TrowlTwitterAccount)this.tscbAccount.SelectedItem;

                if (userName != string.Empty)
                    sender.AddOtherUser(userName);

                if (TweetType == "RETWEET")
                {
                    sender.SendReTweet(srcID);
                }
                else if (btnLocation.Checked && LocationWatcher != null && !LocationWatcher.Position.Location.IsUnknown)
                {
                    // Coordinates are attached only when the pin is checked, the watcher exists
                    // and its position is known. Otherwise the plain overloads are used.
                    if (attachedMedia.Count > 0)
                        sender.SendTweet(txtTweet.Text, srcID, attachedMedia, LocationWatcher.Position.Location.Latitude, LocationWatcher.Position.Location.Longitude);
                    else
                        sender.SendTweet(txtTweet.Text, srcID, LocationWatcher.Position.Location.Latitude, LocationWatcher.Position.Location.Longitude);
                }
                else
                {
                    if (attachedMedia.Count > 0)
                        sender.SendTweet(txtTweet.Text, srcID, attachedMedia);
                    else
                        sender.SendTweet(txtTweet.Text, srcID);
                }
            }
            catch (WebException wex)
            {
                // A length error mentioning "over 140" gets an extra hint pointing at links in the
                // text.
                string errMsg = TwitterConnection.GetError(wex);
                if (errMsg.Contains("over 140"))
                    errMsg += "\nThis might be due to invalid links in your tweet. Please check them and try again.";

                MessageBox.Show("Error updating status: " + errMsg, "New Tweet Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        // Counts URLs with Twitter's short URL lengths if config info exists
        private int GetAdjustedTextLength(string text)
        {
            int adjTextLength = 0;
            int textLength = text.Length;
            bool isUrlMatched = false;

            // is twitter's config loaded and are these really valid?
            if (TwitterConnection.ShortUrlLength > 0 && TwitterConnection.ShortUrlLengthHttps > 0)
            {
                // Both lengths must be positive (configuration loaded). Otherwise URLs count at
                // their raw length and the link label stays hidden.
                Regex urlRegx = new Regex(@"(http://[^/\s]+\.\S+)|(https://[^/\s]+\.\S+)");
                foreach (Match urlMatch in urlRegx.Matches(text))
                {
                    isUrlMatched = true;
                    int index = urlMatch.Index;
                    int nextwhitespace = text.IndexOfAny("\n) ".ToCharArray(), index);
                    // if nextwhitespace not found, that means the URL is at the end of the text so include ALL the rest of the string!
                    if (nextwhitespace == -1) nextwhitespace = text.Length;
                    adjTextLength+=(urlMatch.Groups[1].Value != string.Empty) ? TwitterConnection.ShortUrlLength : TwitterConnection.ShortUrlLengthHttps ;
                    textLength = textLength - (nextwhitespace - index);
                }
            }

            // add media length
            if (TwitterConnection.MediaUrlLength > 0)
            {
                // Each attached photo adds MediaUrlLength, so attaching or removing a photo
                // changes the counter even when the text is unchanged.
                adjTextLength += attachedMedia.Count * TwitterConnection.MediaUrlLength;
            }

            lblShortLink.Visible = isUrlMatched;
            return adjTextLength + textLength;
        }

        /// <summary>
        /// Linear scan in which the last matching username wins. Setting SelectedIndex raises
        /// SelectedIndexChanged, which reloads the completion names for that account.
        /// </summary>
        private void SelectAccount(string accountName)
        {
            for (int i = 0; i < TwitterAccounts.Count; i++)
            {
                if (TwitterAccounts[i].Username == accountName)
                    this.tscbAccount.SelectedIndex = i;
            }
        }

        /// <summary>
        /// Looks up the lowercase prefix with BinarySearch. An exact hit is selected. Otherwise the
        /// complement gives the insertion point: the list scrolls there and selects that entry if
        /// it starts with the prefix. Example: [al, bob, bobby] with "bo" gives ~1, and "bob" is
        /// selected. With "c" the point is 3, past the end, so the selection is cleared.
        /// </summary>
        private void LocateUsername()
        {
            int i = _userList.BinarySearch(typed.ToLower());

            if (i >= 0)
            {
                lstUsernames.SelectedIndex = i;
            }
            else
            {
                i = ~i;
                lstUsernames.TopIndex = i;

                if (i < _userList.Count && _userList[i].StartsWith(typed.ToLower()))
                    lstUsernames.SelectedIndex = i;
                else
                    lstUsernames.ClearSelected();
            }
        }

        private void selectItem()
        {
            if (wordMatched)
            {
                int start = txtTweet.SelectionStart - typed.Length;
                int end = txtTweet.SelectionStart;
                if (end >= txtTweet.Text.Length)
                    end = txtTweet.Text.Length;

                string first = txtTweet.Text.Substring(0, start);
                string word = lstUsernames.SelectedItem.ToString();
                string second = txtTweet.Text.Substring(end, txtTweet.Text.Length - end);

                txtTweet.Text = first + word + second;
                txtTweet.SelectionStart = first.Length + word.Length;
            }
        }

        /// <summary>
        /// The panel is brought over the text box, and editing, URL shrinking, media and quoting
        /// are turned off. The counter is blanked into the form's colour. Calling the status
        /// handler sets Send from the status text, because the text box is empty for retweets.
        /// </summary>
        private void ShowRetweet()
        {
            pnlRetweet.Visible = true;
            pnlRetweet.BringToFront();
            pnlRetweet.Height = 85;
            txtTweet.Enabled = toolbtnShrinkUrls.Enabled = btnMedia.Enabled = false;
            lblCounter.BackColor = lblMask.BackColor = this.BackColor;
            lblCounter.Text = string.Empty;
            this.toolbtnQuoteTweet.ToolTipText = "Quote Tweet";
            this.toolbtnQuoteTweet.Enabled = false;
            this.lblRetweetStatus_TextChanged(this, new EventArgs());
        }

        /// <summary>
        /// Restores editing and the counter's window colour, then reruns the text handler so the
        /// counter and Send reflect the current text.
        /// </summary>
        private void HideRetweet()
        {
            pnlRetweet.SendToBack();
            pnlRetweet.Visible = false;

            txtTweet.Enabled = toolbtnShrinkUrls.Enabled = btnMedia.Enabled = true;
            lblCounter.BackColor = lblMask.BackColor = System.Drawing.SystemColors.Window;

            txtTweet_TextChanged(this, new EventArgs());
        }

        /// <summary>
        /// Creates the watcher and attaches its handlers only once, then starts it on every call.
        /// The button text shows the current status. The button itself is enabled only later, when
        /// GeoPositionChanged resolves an address.
        /// </summary>
        private void EnableLocation()
        {
            if (LocationWatcher == null)
            {
                LocationWatcher = new GeoCoordinateWatcher();
                LocationWatcher.PositionChanged += GeoPositionChanged;
                LocationWatcher.StatusChanged += GeoStatusChanged;
            }
            btnLocation.Text = GetMessageForPositionStatus(LocationWatcher.Status);
            LocationWatcher.Start();
        }

        /// <summary>
        /// Does nothing if location was never enabled. Unchecking the pin makes SendTweet skip
        /// coordinates.
        /// </summary>
        private void DisableLocation()
        {
            if (LocationWatcher != null)
            {
                LocationWatcher.Stop();
                btnLocation.Enabled = btnLocation.Checked = false;
            }
        }

        /// <summary>
        /// Resizes an image while preserving its original aspect ratio.
        /// </summary>
        /// <param name="source">Source image to be resized.</param>        
        /// <param name="targetWidth">Target image width, in pixels.</param>
        /// <param name="targetHeight">Target image height, in pixels.</param>
        /// <returns>A <see cref="System.Drawing.Bitmap" /> containing the resized image.</returns>
        public static Bitmap ResizeImageByAspect(Bitmap source, int targetWidth, int targetHeight)
        {
            double ratio;
            int newWidth = source.Width;
            int newHeight = source.Height;

            // Height is checked first, then the width that results. Example: 200x400 into 100x100
            // gives ratio 0.25 and 50x100; 400x80 takes the width branch and gives 100x20; 800x200
            // gives 400x100 and then 100x25; 50x40 stays as it is.
            if (source.Height > targetHeight)
            {
                newHeight = targetHeight;
                ratio = Convert.ToDouble(targetHeight) / Convert.ToDouble(source.Height);
                newWidth = Convert.ToInt32(source.Width * ratio);
            }
            if (newWidth > targetWidth)
            {
                ratio = Convert.ToDouble(targetWidth) / Convert.ToDouble(newWidth);
                newWidth = targetWidth;
                newHeight = Convert.ToInt32(newHeight * ratio);
            }

            //Now we resize it
            Bitmap resizedbitmap;
            // A zero dimension yields null. Example: 1000x1 into 100x100 gives 100 wide and
            // Convert.ToInt32(0.1)=0 high.
            if (newWidth > 0 && newHeight > 0)
            {
                resizedbitmap = new Bitmap(newWidth, newHeight);
                using (Graphics g = Graphics.FromImage(resizedbitmap))
                {
                    g.DrawImage(source, 0, 0, newWidth, newHeight);
                }
            }
            else
                resizedbitmap = null;

            // The source bitmap is disposed here, so callers must not use it after this call.
            source.Dispose();
            return resizedbitmap;
        }

        #region UI stuff
        private void txtTweet_TextChanged(object sender, EventArgs e)
        {
            // display new length in lblCounter
            int tweetLength = GetAdjustedTextLength(txtTweet.Text);
            // The counter uses the adjusted length, so shortened URLs and photos are counted as
            // described in GetAdjustedTextLength.
            int charactersRemaining = 140 - tweetLength;
            lblCounter.Text = charactersRemaining.ToString();

            // gradient from black to red as the tweet grows
            int transColor = 0;
            // The red level rises with length: 70 chars gives round(127.498)=127, and at or past
            // the limit it is clamped to 255, keeping the value within Color.FromArgb's 0..255
            // range.
            if (charactersRemaining <= 0)
                transColor = 255;
            else
                transColor = (int)(Math.Round(tweetLength * 1.8214m));

            // Send depends on the raw text being non-empty. The over-length check happens later in
            // btnTweet_Click.
            if (txtTweet.Text.Length == 0)
            {
                btnTweet.Enabled = false;
            }
            else if (btnTweet.Enabled == false)
            {
                btnTweet.Enabled = true;
            }

            lblCounter.ForeColor = Color.FromArgb(transColor, 0, 0);

            // this adjusts the font size depending on the characters remaining
            // but only if we have a valid number (over zero)
            if (charactersRemaining >= 0)
            {
                // figure the new size
                float newSize = lblCounter.Font.Size;
                // The division is integer division, done before rounding. Example: 57 chars gives
                // factor 5 and 20.25+2.0=22.25pt. Over the limit the last size is kept.
                int factor = (int)Math.Round((decimal)(tweetLength / 10));
                newSize = (float)(20.25 + (0.4 * factor));

                // if the new size is different, call that as well
                if (newSize != lblCounter.Font.Size)
                    lblCounter.Font = new Font(lblCounter.Font.Name, newSize, lblCounter.Font.Style, lblCounter.Font.Unit);
            }

            // enable or disable space for additional tools or extra characters as necessary
            if (IsDm && btnMedia.Enabled)
            {
                btnMedia.Enabled = toolbtnQuoteTweet.Enabled = false;

                DisableLocation();
                btnLocation.Text = "Not available for retweets or DMs.";
            }
            else if (!IsDm && !btnMedia.Enabled)
            {
                btnMedia.Enabled = toolbtnQuoteTweet.Enabled = true;
                EnableLocation();
            }
        }

        private void lblCounter_Resize(object sender, EventArgs e)
        {
            // Keeps the 2-pixel mask strip two pixels narrower than the counter whenever the
            // counter autosizes.
            lblMask.Width = lblCounter.Width - 2;
        }

        /// <summary>
        /// Also reached from Ctrl+Enter in txtTweet_KeyDown. Controls are disabled and repainted
        /// before the blocking send. On success the shrink setting and, for new tweets only, the
        /// account are saved before closing. On failure everything is re-enabled and the caret is
        /// moved to the end.
        /// </summary>
        private void btnTweet_Click(object sender, EventArgs e)
        {
            if (GetAdjustedTextLength(txtTweet.Text) > 140)
            {
                MessageBox.Show("Don't make Twitter angry!\nYour tweet should be no longer than 140 characters.", "Too Long", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (this.tscbAccount.SelectedIndex < 0)
            {
                MessageBox.Show("Please select an account to send your tweet from.", "No Account Selected", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            lblCounter.BackColor = lblMask.BackColor = BackColor;
            txtTweet.Enabled = btnTweet.Enabled = pnlTools.Enabled = false;
            Application.DoEvents();

            bool success = SendTweet();
            if (success)
            {
                Properties.Settings.Default.shorten_urls = this.toolbtnShrinkUrls.Checked;
                if (TweetType == "NEWTWEET")
                    Properties.Settings.Default.last_account_used = this.tscbAccount.Text;
                Properties.Settings.Default.Save();
                Close();
            }
            else
            {
                lblCounter.BackColor = lblMask.BackColor = System.Drawing.SystemColors.Window;
                txtTweet.Enabled = btnTweet.Enabled = pnlTools.Enabled = true;
                txtTweet.Focus();
                System.Windows.Forms.SendKeys.Send("{END}");
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Locks the box and Send while a pasted URL is being shortened, and repaints at once.
        /// </summary>
        private void txtTweet_BeforeUrlShorten(object sender, EventArgs e)
        {
            // Disable text box and controls while loading
            txtTweet.Enabled = btnTweet.Enabled = false;
            lblCounter.BackColor = lblMask.BackColor = BackColor;
            Application.DoEvents();
        }

        private void txtTweet_AfterUrlShorten(object sender, EventArgs e)
        {
            // Re-Enable text box back after loading complete
            lblCounter.BackColor = lblMask.BackColor = System.Drawing.SystemColors.Window;
            // Send is re-enabled without rechecking for empty text, and the caret goes to the end
            // of the shortened text.
            txtTweet.Enabled = btnTweet.Enabled = true;
            txtTweet.Focus();
            txtTweet.SelectionStart = txtTweet.Text.Length;
            Application.DoEvents();
        }

        /// <summary>
        /// Briefly making the form topmost brings it in front and gives it focus. It is then
        /// released so it behaves like a normal window.
        /// </summary>
        private void NewTweet_Shown(object sender, EventArgs e)
        {
            // This forces the window to appear on top of other windows and steal focus.
            this.TopMost = true;
            this.BringToFront();
            this.Activate();
            this.Focus();
            Application.DoEvents();
            this.TopMost = false;
        }

        /// <summary>
        /// In retweet mode the text box is empty, so Send depends on whether there is a status to
        /// retweet.
        /// </summary>
        private void lblRetweetStatus_TextChanged(object sender, EventArgs e)
        {
            if (lblRetweetStatus.Text.Length == 0)
            {
                btnTweet.Enabled = false;
            }
            else if (btnTweet.Enabled == false)
            {
                btnTweet.Enabled = true;
            }
        }

        private void toolbtnShrinkUrls_CheckedChanged(object sender, EventArgs e)
        {
            txtTweet.AutoShortenUrls = this.toolbtnShrinkUrls.Checked;
        }

        /// <summary>
        /// Inserts the source status at the caret and leaves the caret after it. It reads
        /// SourceTweet, which the reply setup supplies.
        /// </summary>
        private void toolbtnQuoteTweet_Click(object sender, EventArgs e)
        {
            int cursor = txtTweet.SelectionStart;
            txtTweet.Text = txtTweet.Text.Substring(0, cursor) + SourceTweet.Status + txtTweet.Text.Substring(cursor, txtTweet.Text.Length - cursor);
            txtTweet.SelectionStart = cursor + SourceTweet.Status.Length;
        }

        /// <summary>
        /// The clicked item's name picks the type. Any item other than Reply means Retweet.
        /// </summary>
        private void tweettypeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (((ToolStripMenuItem)sender).Name == "replyToolStripMenuItem")
                TweetType = "REPLY";
            else
                TweetType = "RETWEET";

            // finish changing the tweet type
            InitializeTweetType();
        }

        /// <summary>
        /// Tracks the character before the caret so Backspace can tell when the "@" that opened the
        /// list is deleted. Up and Down move through the list while it is visible, and Handled
        /// stops the caret from moving. Escape closes the list. While the list is visible
        /// CancelButton is null, so Escape does not close the form.
        /// </summary>
        private void txtTweet_KeyDown(object sender, KeyEventArgs e)
        {
            int cursor = txtTweet.SelectionStart;
            string prevChar = "";
            if (cursor > 0)
                prevChar = txtTweet.Text.Substring(cursor - 1, 1);

            // CTRL
            if (e.Control)
            {
                // CTRL+A
                if (e.KeyCode == Keys.A)
                    txtTweet.SelectAll();

                // CTRL+Enter
                if (e.KeyCode == Keys.Return)
                    btnTweet_Click(sender, e);
            }

            // BACKSPACE
            if (e.KeyCode == Keys.Back)
            {
                // Shortens the prefix and looks it up again. With nothing typed, the list resets
                // to the top.
                if (typed.Length > 0)
                {
                    typed = typed.Substring(0, typed.Length - 1);
                    LocateUsername();
                }
                else
                {
                    lstUsernames.TopIndex = 0;
                    lstUsernames.ClearSelected();
                }

                if (prevChar == "@")
                    lstUsernames.Hide();
            }

            // UP ARROW
            else if (e.KeyCode == Keys.Up)
            {
                if (lstUsernames.Visible)
                {
                    wordMatched = true;
                    // With no selection the first visible entry is chosen. Otherwise the selection
                    // moves one step, stopping at the ends.
                    if (lstUsernames.SelectedIndex < 0)
                        lstUsernames.SelectedIndex = lstUsernames.TopIndex;
                    else
                        if (lstUsernames.SelectedIndex > 0)
                            lstUsernames.SelectedIndex--;
                    e.Handled = true;
                }
            }

            // DOWN ARROW
            else if (e.KeyCode == Keys.Down)
            {
                if (lstUsernames.Visible)
                {
                    wordMatched = true;
                    if (lstUsernames.SelectedIndex < 0)
                        lstUsernames.SelectedIndex = lstUsernames.TopIndex;
                    else
                        if (lstUsernames.SelectedIndex < lstUsernames.Items.Count - 1)
                            lstUsernames.SelectedIndex++;
                    e.Handled = true;
                }
            }

            // ESCAPE
            else if (e.KeyCode == Keys.Escape)
            {
                lstUsernames.Hide();
                lstUsernames.TopIndex = 0;
                lstUsernames.ClearSelected();

                e.Handled = true;
            }
        }

        private void txtTweet_KeyPress(object sender, KeyPressEventArgs e)
        {
            // CTRL+A
            if (e.KeyChar == 1 || e.KeyChar == '\n')
            {
                // KeyChar 1 is Ctrl+A and '\n' comes from Ctrl+Enter, both already acted on in
                // KeyDown. Marking them handled keeps them out of the text.
                e.Handled = true;
            }

            // @
            else if (e.KeyChar == '@' && lstUsernames.Items.Count > 0)
            {
                // A second "@" while the list is open closes it. Nothing opens when the account
                // has no names.
                if (!lstUsernames.Visible)
                {
                    // get point
                    Point newLocation = txtTweet.GetPositionFromCharIndex(txtTweet.SelectionStart);

                    // to get the down-right corner of the current character
                    newLocation.X = newLocation.X + (txtTweet.Location.X + 5);
                    // Puts the list just below and to the right of the caret, and shifts it left
                    // so it stays within the text box's right edge.
                    newLocation.Y = newLocation.Y + (txtTweet.Location.Y + (int)Math.Ceiling(txtTweet.Font.GetHeight()) + 2);

                    // modify point so the listbox doesn't go off-screen
                    if (newLocation.X + lstUsernames.Width > txtTweet.Right)
                    {
                        newLocation.X = txtTweet.Right - lstUsernames.Width;
                    }

                    // add listbox at point
                    lstUsernames.Location = newLocation;
                    lstUsernames.Visible = true;
                }
                else
                {
                    lstUsernames.Visible = false;
                }
            }

            // letters, digits or underscore (the characters of a Twitter username)
            else if (char.IsLetterOrDigit(e.KeyChar) || e.KeyChar == '_')
            {
                // '_' is tested here because char.IsPunctuation also matches it and would
                // otherwise end the completion in the next branch.
                if (lstUsernames.Visible)
                {
                    typed += e.KeyChar;
                    LocateUsername();
                }
            }

            // enters, spaces, and punctuation
            else if (char.IsWhiteSpace(e.KeyChar) || char.IsPunctuation(e.KeyChar))
            {
                // Whitespace or punctuation ends the word: the selected name, if any, replaces the
                // prefix. Space and punctuation are still typed after the name, while Enter and
                // other whitespace are swallowed.
                if (lstUsernames.Visible)
                {
                    // insert word (if selected) 
                    selectItem();

                    typed = "";
                    wordMatched = false;

                    // use only if keydown is enter
                    if (e.KeyChar != ' ' && !char.IsPunctuation(e.KeyChar)) e.Handled = true;

                    // hide the list
                    lstUsernames.Hide();
                }
                else if (e.KeyChar == '\t')
                {
                    // AcceptsTab is set on the text box, so Tab has to move focus here when no
                    // completion is open.
                    SelectNextControl(txtTweet, true, true, true, true);
                    e.Handled = true;
                }
            }

            else if (char.IsControl(e.KeyChar))
            {
            }

            //  others
            else
            {
                // Any other printable character closes the completion list.
                if (lstUsernames.Visible)
                    lstUsernames.Visible = false;
            }
        }

        private void lstUsernames_VisibleChanged(object sender, EventArgs e)
        {
            if (lstUsernames.Visible)
            {
                // Clearing CancelButton stops Escape from closing the form while the list is open.
                // Closing the list restores it.
                CancelButton = null;
            }
            else
            {
                CancelButton = btnCancel;
                lstUsernames.TopIndex = 0;
                // However the list closed (Escape, a click, another "@", a completion), the next
                // one starts a new prefix and a new selection, so picking the same name again
                // still raises SelectedIndexChanged.
                typed = "";
                lstUsernames.ClearSelected();
            }
        }

        private void lstUsernames_SelectedIndexChanged(object sender, EventArgs e)
        {
            // wordMatched follows whether any entry is selected. Focus returns to the text box so
            // typing can continue.
            if (lstUsernames.SelectedIndex >= 0)
                wordMatched = true;
            else
                wordMatched = false;

            txtTweet.Focus();
        }

        private void lstUsernames_DoubleClick(object sender, EventArgs e)
        {
            // A double click inserts the clicked name right away and resets the completion state.
            if (lstUsernames.SelectedItems.Count == 1)
            {
                wordMatched = true;
                selectItem();
                lstUsernames.Hide();
                txtTweet.Focus();

                wordMatched = false;
                typed = "";
            }
        }

        private void txtTweet_MouseDown(object sender, MouseEventArgs e)
        {
            // A click can move the caret, so the typed prefix no longer applies and the list is
            // closed.
            lstUsernames.Hide();
        }

        private void tscbAccount_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Reloads the names from the newly selected account. _userList is rebuilt from the
            // sorted Items so that its indices match the list box.
            _userList.Clear();
            lstUsernames.Items.Clear();

            lstUsernames.Items.AddRange(((TrowlTwitterAccount)this.tscbAccount.SelectedItem).OtherUsers.ToArray<string>());
            foreach (string name in lstUsernames.Items)
                _userList.Add(name.ToLower());
        }
        #endregion

        #region Location Stuff
        private void GeoPositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            // Reverse-geocodes each new position. The pin is enabled only when a city, region and
            // country can be resolved, and its text shows them.
            CivicAddressResolver resolver = new CivicAddressResolver();
            if (!LocationWatcher.Position.Location.IsUnknown)
            {
                string address = string.Empty;

                // Resolve the coordinates into a civic address. (reverse geocode coordinates)
                CivicAddress civicAddress = resolver.ResolveAddress(LocationWatcher.Position.Location);

                // Update text to reflect resolved address and enabled button if user wants to use this feature
                if (!civicAddress.IsUnknown)
                {
                    address = civicAddress.City + " " + civicAddress.StateProvince + " " + civicAddress.CountryRegion;
                    btnLocation.Text = "Include your location:\n" + address;
                    btnLocation.Enabled = true;
                }
            }
        }

        void GeoStatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
        {
            btnLocation.Text = GetMessageForPositionStatus(e.Status);
        }

        private string GetMessageForPositionStatus(GeoPositionStatus s)
        {
            // Maps the watcher status to a resource message. Any status not listed here gives an
            // empty text.
            switch (s)
            {
                case GeoPositionStatus.Initializing:
                    return Properties.Resources.LocationInitializing;

                case GeoPositionStatus.NoData:
                    return Properties.Resources.LocationNoData;

                case GeoPositionStatus.Disabled:
                    return Properties.Resources.LocationDisabled;
                default:
                    return string.Empty;
            }
        }
        #endregion

        #region Media Stuff
        private void addPhotoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Checks the media limit first, then the file size before the image is loaded. Each
            // accepted photo gets a 100x100 thumbnail menu item, inserted at index
            // attachedMedia.Count so photos stay above "Add Photo...". The split button's own
            // click also arrives here.
            if (attachedMedia.Count < TwitterConnection.MaxMediaAllowed)
            {
                OpenFileDialog fileDialog = new OpenFileDialog();
                fileDialog.AutoUpgradeEnabled = true;
                fileDialog.CheckFileExists = true;
                fileDialog.DereferenceLinks = true;
                fileDialog.Filter = "Supported Image Types (*.png, *.jpg, *.gif)|*.png;*.jpg;*.jpeg;*.gif|PNG Images (*.png)|*.png|JPEG Images (*.jpg)|*.jpg;*.jpeg|GIF Images (*.gif)|*.gif";
                fileDialog.FilterIndex = 1;
                fileDialog.RestoreDirectory = true;
                fileDialog.Multiselect = false;
                fileDialog.Title = "Select Photo";

                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        FileInfo fileInfo = new FileInfo(fileDialog.FileName);
                        fileInfo.Refresh();

                        if (fileInfo.Length <= TwitterConnection.MaxPhotoSize)
                        {
                            Bitmap photo = new Bitmap(fileDialog.FileName);
                            ToolStripMenuItem menuItem = new ToolStripMenuItem(fileDialog.SafeFileName, ResizeImageByAspect(photo, 100, 100));
                            menuItem.Click += mi_MediaItemClick;
                            menuItem.ImageScaling = ToolStripItemImageScaling.None;

                            // Inserting before adding the path keeps menu item i paired with
                            // attachedMedia[i].
                            btnMedia.DropDownItems.Insert(attachedMedia.Count, menuItem);

                            attachedMedia.Add(fileDialog.FileName);

                            if (attachedMedia.Count >= TwitterConnection.MaxMediaAllowed)
                            {
                                this.addPhotoToolStripMenuItem.Enabled = false;
                                this.addPhotoToolStripMenuItem.ToolTipText = "Twitter's Media Limit is " + TwitterConnection.MaxMediaAllowed.ToString();
                            }

                            // Reruns the counter so the new photo's MediaUrlLength is counted.
                            txtTweet_TextChanged(sender, e);
                            btnMedia.Text = attachedMedia.Count.ToString();
                        }
                        else
                        {
                            MessageBox.Show("Sorry, Twitter's current file size limit is " + String.Format("{0:n0}", TwitterConnection.MaxPhotoSize) + " bytes.\n(Your photo is " + String.Format("{0:n0}", fileInfo.Length) + " bytes.)",
                                "Photo Too Large", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure while reading or thumbnailing the file ends up here, and
                        // nothing is attached.
                        MessageBox.Show("There is a problem with the image you selected.\nPlease check it and try again.", "Invalid File", MessageBoxButtons.OKCancel, MessageBoxIcon.Error);
                    }
                }
            }
            else
                MessageBox.Show("Sorry, Twitter's current media limit is " + TwitterConnection.MaxMediaAllowed.ToString() + ".", "Limit Reached", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Asks before removing. The path is found by whether it contains the item text (the file
        /// name without directory), and the last match is removed. Then the add item is re-enabled
        /// below the limit, the counter is updated and the count label is refreshed.
        /// </summary>
        private void mi_MediaItemClick(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem item = (ToolStripMenuItem)sender;
                DialogResult result = MessageBox.Show("Would you like to remove " + item.Text + " from this tweet?", "Remove Media", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                if (result == DialogResult.Yes)
                {
                    // locate media
                    int removeIndex = -1;
                    for (int i = 0; i < attachedMedia.Count; i++)
                    {
                        string file = attachedMedia[i];
                        if (file.Contains(item.Text))
                            removeIndex = i;
                    }

                    // remove media
                    if (removeIndex >= 0)
                        attachedMedia.RemoveAt(removeIndex);

                    // remove item and release resources
                    btnMedia.DropDownItems.Remove(item);
                    item.Dispose();

                    if (attachedMedia.Count < TwitterConnection.MaxMediaAllowed)
                    {
                        this.addPhotoToolStripMenuItem.Enabled = true;
                        this.addPhotoToolStripMenuItem.ToolTipText = string.Empty;
                    }

                    txtTweet_TextChanged(sender, e);
                    if (attachedMedia.Count == 0)
                        btnMedia.Text = string.Empty;
                    else
                        btnMedia.Text = attachedMedia.Count.ToString();
                }

            }
        }
        #endregion

    }
}
