/*
 * Runs Trowl's login window and tray icon, and turns Twitter statuses into Growl notifications.
 * The constructor loads accounts and searches from application settings and registers the
 * notification types with Growl. btnLogin_Click attaches the static stream handlers, polls every
 * account through GetUserTimeLine, opens the user streams and starts the check timer. Statuses
 * from polls, unsilencing and stream events pass through AddStatusesToQueue or
 * TrowlTwitterAccount_AfterStatusReceived, which skip IDs already in TweetsNotified and fill two
 * queues. A single dispatch thread drains those queues to Growl. Growl's OK replies pulse the
 * tweet queue that the thread waits on, and notification callbacks lower the on-screen counts and
 * restart dispatch; miLogOff_Click undoes the login steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Web;
using System.Xml;
using System.Xml.XPath;

using LSCollections;
using Microsoft.Win32;

using MovablePython;

using Growl.Connector;
using Growl.CoreLibrary;

using Application = System.Windows.Forms.Application;


namespace Trowl
{
    public class TrowlLoad : Form
    {
        #region Variables
        /// <summary>
        /// Fills LASTINPUTINFO with the tick count of the most recent keyboard or mouse input in
        /// the session; GetLastInputTime turns that into idle seconds.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        /// <summary>
        /// Native layout for GetLastInputInfo. cbSize must hold the struct's marshalled size before
        /// the call, or the API fails and leaves dwTime unset.
        /// </summary>
        private struct LASTINPUTINFO
        {
            [MarshalAs(UnmanagedType.U4)]
            public int cbSize;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwTime;
            public static readonly int SizeOf = Marshal.SizeOf(typeof(LASTINPUTINFO));
        }

        /// <summary>
        /// Used by CheckAndProcessDm to run SetSilenceStatus on the UI thread through Invoke,
        /// because DM commands can arrive on stream or timer threads.
        /// </summary>
        private delegate void SetSilenceStatusCallback(bool silent);

        #region Constants
        /// <summary>
        /// These names are the Growl notification type IDs that InitializeGrowlNotifications
        /// registers. NewTweet also serves as a prefix: with multi_account_new_tweet on, the
        /// username is appended, so "NEWTWEET" plus "someuser" is a separate type per account.
        /// </summary>
        public struct TrowlNotificationTypes
        {
            public const String NewTweet = "NEWTWEET";
            public const String Error = "ERROR";
            public const String MissedTweet = "CATCHUPTWEET";
            public const String SearchTweet = "SEARCHTWEET";
            public const String NewEvent = "NEWEVENT";
            public const String NewSpam = "NEWSPAM";
        }
        /// <summary>
        /// Read once when the form is built. bwSendPendingNotifications uses it as the on-screen
        /// cap for a batch that starts with 7 or more tweets queued.
        /// </summary>
        private readonly int MAX_QUEUE_NOTIFICATION_LIMIT = Properties.Settings.Default.LargeQueueNotificationLimit;
        /// <summary>
        /// On-screen cap for a batch that starts with fewer than 7 queued tweets; also read only
        /// once, at construction.
        /// </summary>
        private readonly int NOTIFICATION_LIMIT = Properties.Settings.Default.RegularQueueNotificationLimit;
        #endregion

        /// <summary>
        /// Filled by TrowlTwitterAccount_AfterDeleteReceived. Dispatch skips any notification whose
        /// ID is in this list, and clicking Reply, Retweet or DM on such a tweet brings up a
        /// warning. No shown code removes entries.
        /// </summary>
        public static List<long> TweetsBlacklisted = new List<long>();
        /// <summary>
        /// DateTime.MaxValue means there is no deadline. growl_NotificationCallback moves it one
        /// hour ahead while anything is still queued. Once it has passed, each timer tick lowers
        /// TweetNotificationsOnScreen by one.
        /// </summary>
        private DateTime NotificationTimeOut = DateTime.MaxValue;
        
        /// <summary>
        /// Shared, static account list, exposed read-only through TwitterAccountList.
        /// miSettings_Click replaces the whole list, so code holding an older reference keeps the
        /// older objects.
        /// </summary>
        private static List<TrowlTwitterAccount> TwitterAccounts = null;

        /// <summary>
        /// Saved search queries. ReadSearchSettings loads them and the timer polls them through the
        /// first account; SaveSearchSettings writes their last IDs back after each poll.
        /// </summary>
        private static List<TwitterSearchQuery> TwitterSearches = null;

        private static BackgroundWorker bwNotificationDispatch = new BackgroundWorker();

        /// <summary>
        /// Root folder for the avatar cache (ImageCache), error_log.txt and settings_backup.txt.
        /// Later paths build on it with both Path.Combine and string concatenation.
        /// </summary>
        public static string LocalAppDataLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Trowl");

        #region Queue Items
        /// <summary>
        /// Tweet notifications in the order set by NotificationDateComparer. The same object is
        /// also the monitor: the dispatch thread calls Monitor.Wait on it and growl_OKResponse
        /// calls Monitor.Pulse, so both must lock this exact instance.
        /// </summary>
        private PriorityQueue TweetNotificationQueue;
        /// <summary>
        /// Search results are kept apart from tweets so they have their own cap,
        /// concurrent_notifications_search. Pollers enqueue and the dispatch thread dequeues
        /// without a lock.
        /// </summary>
        private Queue<Notification> SearchNotificationQueue;
        #endregion

        #region Notifications
        /// <summary>
        /// Keyed by OriginalTweetID, the same value CreateNotification uses as the Growl
        /// notification ID, so a retweet and its original collapse to one entry. Callers lock on
        /// the dictionary itself. An entry stays until Growl reports back on that notification.
        /// </summary>
        private Dictionary<Int64, UserStatus> TweetsNotified;
        /// <summary>
        /// Zero means the cap is not chosen yet. The dispatch thread picks the regular or the large
        /// cap at the start of a batch, and resets it to zero when the tweet queue empties or the
        /// user is idle.
        /// </summary>
        private int CURRENT_MAX_NOTIFICATIONS;
        /// <summary>
        /// Raised by the dispatch thread when Growl acknowledges a tweet, and lowered by callbacks,
        /// by the halving in growl_NotificationCallback and by the timeout in the timer tick.
        /// </summary>
        private int TweetNotificationsOnScreen;
        /// <summary>
        /// Raised in SendNotification for each search result sent, lowered by callbacks, and set to
        /// zero when both queues are empty and the count is under its cap.
        /// </summary>
        private int SearchNotificationsOnScreen;
        /// <summary>
        /// Avatar cache. Plain statuses are keyed by profile image URL and composites by source
        /// account plus user. A null from GetProfileImage is cached too, and later notifications
        /// then pass the URL to Growl instead.
        /// </summary>
        private Dictionary<String, Bitmap> UserAvatars;
        /// <summary>
        /// For each username, the "timeline" and "mentions" IDs last read through
        /// GetIdFromTweetMarker, or 0 when the account does not use it. GetUserTimeLine creates the
        /// inner dictionary; dispatch drops tweets whose UNIQUEID is lower than the matching value.
        /// </summary>
        private Dictionary<string, Dictionary<string, long>> TweetMarkerMark = new Dictionary<string, Dictionary<string, long>>();
        #endregion

        /// <summary>
        /// Shared resource bitmap. Code that later disposes an avatar takes a copy with new
        /// Bitmap(DEFAULT_AVATAR), so the shared instance stays usable.
        /// </summary>
        public static Bitmap DEFAULT_AVATAR = Properties.Resources.default_avatar;
        public static Bitmap RETWEET_ICON = Properties.Resources.retweet;

        #region Fields
        /// <summary>
        /// Created in the constructor, with its response and callback handlers attached before the
        /// application is registered.
        /// </summary>
        private GrowlConnector GrowlConnection;

        /// <summary>
        /// At most one dispatch thread runs at a time. SendPendingNotifications starts a new one
        /// only when this is null or has finished, and miLogOff_Click aborts a live one.
        /// </summary>
        private Thread tNotificationDispatch;

        private Hotkey GlobalHotKey;
        
        /// <summary>
        /// The constructor sets it true; growl_ErrorResponse sets it false when Growl returns error
        /// code 201.
        /// </summary>
        private Boolean GrowlExists;
        /// <summary>
        /// Set while the settings or new-tweet dialog is open from the tray. miLogOff_Click,
        /// miSettings_Click and miNewTweet_Click do nothing while it is true, which stops a second
        /// dialog or a logoff under an open one.
        /// </summary>
        private Boolean FormVisible;
        /// <summary>
        /// Set when the user unsilences. The next GetUserTimeLine pass then pulls timelines even
        /// for accounts with an active stream and applies the missed-tweet rules. That pass clears
        /// it when it completes.
        /// </summary>
        private Boolean RecentlyUnsilenced { get; set; }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so tmrTwitterCheck_Tick runs
        /// away from the UI thread. It is enabled after login and disabled while dialogs are open.
        /// </summary>
        private System.Timers.Timer tmrTwitterCheck;
        #endregion
        #endregion

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox picTrowlLogo;
        private System.Windows.Forms.Label lblTwitter;
        private System.Windows.Forms.TextBox txtUsername;
        private System.Windows.Forms.Label lblUsername;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.CheckBox chkSaveUser;
        private System.Windows.Forms.CheckBox chkSavePass;
        private System.Windows.Forms.CheckBox chkAutoLogin;
        private System.Windows.Forms.Button btnLogin;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.NotifyIcon notifyTrowl;
        private System.Windows.Forms.ContextMenuStrip cmsNotify;
        private System.Windows.Forms.ToolStripMenuItem miExit;
        private System.Windows.Forms.ToolStripMenuItem miSettings;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.Label lblAbout;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.ToolStripMenuItem miLogOff;
        private System.Windows.Forms.ToolStripMenuItem miNewTweet;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem miSilent;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label lblOauthAccounts;
        private System.Windows.Forms.Button btnAuthorize;
        private System.Windows.Forms.TableLayoutPanel pnlAvatarLayout;
        private System.Windows.Forms.Button btnManageAccounts;
        private System.Windows.Forms.ToolStripMenuItem miTrends;

        /// <summary>
        /// components holds the context menu and the tray icon; the tray icon is also disposed
        /// directly, as the note below explains.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
                // Mono's NotifyIcon(IContainer) does not add the icon to components.
                notifyTrowl.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed-size login window. The username, password and remember checkboxes are
        /// created but hidden. btnAuthorize and btnManageAccounts sit almost on top of each other
        /// at y 251, and the constructor shows only one of them. pnlAvatarLayout has four
        /// auto-sized columns that PopulateAvatarPictures fills. Login is the AcceptButton, so
        /// Enter starts it. The Trends menu item starts hidden until trends arrive.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TrowlLoad));
            this.lblTwitter = new System.Windows.Forms.Label();
            this.txtUsername = new System.Windows.Forms.TextBox();
            this.lblUsername = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.chkSaveUser = new System.Windows.Forms.CheckBox();
            this.chkSavePass = new System.Windows.Forms.CheckBox();
            this.chkAutoLogin = new System.Windows.Forms.CheckBox();
            this.btnLogin = new System.Windows.Forms.Button();
            this.lblStatus = new System.Windows.Forms.Label();
            this.notifyTrowl = new System.Windows.Forms.NotifyIcon(this.components);
            this.cmsNotify = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miNewTweet = new System.Windows.Forms.ToolStripMenuItem();
            this.miTrends = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.miSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.miSilent = new System.Windows.Forms.ToolStripMenuItem();
            this.miLogOff = new System.Windows.Forms.ToolStripMenuItem();
            this.miExit = new System.Windows.Forms.ToolStripMenuItem();
            this.lblAbout = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.picTrowlLogo = new System.Windows.Forms.PictureBox();
            this.lblOauthAccounts = new System.Windows.Forms.Label();
            this.btnAuthorize = new System.Windows.Forms.Button();
            this.pnlAvatarLayout = new System.Windows.Forms.TableLayoutPanel();
            this.btnManageAccounts = new System.Windows.Forms.Button();
            this.cmsNotify.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picTrowlLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // lblTwitter
            // 
            this.lblTwitter.AutoSize = true;
            this.lblTwitter.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTwitter.Location = new System.Drawing.Point(14, 114);
            this.lblTwitter.Name = "lblTwitter";
            this.lblTwitter.Size = new System.Drawing.Size(81, 13);
            this.lblTwitter.TabIndex = 1;
            this.lblTwitter.Text = "Twitter Login";
            // 
            // txtUsername
            // 
            this.txtUsername.Location = new System.Drawing.Point(419, 23);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new System.Drawing.Size(137, 20);
            this.txtUsername.TabIndex = 2;
            this.txtUsername.Visible = false;
            // 
            // lblUsername
            // 
            this.lblUsername.AutoSize = true;
            this.lblUsername.Location = new System.Drawing.Point(355, 23);
            this.lblUsername.Name = "lblUsername";
            this.lblUsername.Size = new System.Drawing.Size(58, 13);
            this.lblUsername.TabIndex = 3;
            this.lblUsername.Text = "Username:";
            this.lblUsername.Visible = false;
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(419, 49);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new System.Drawing.Size(137, 20);
            this.txtPassword.TabIndex = 4;
            this.txtPassword.UseSystemPasswordChar = true;
            this.txtPassword.Visible = false;
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(355, 52);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(56, 13);
            this.lblPassword.TabIndex = 5;
            this.lblPassword.Text = "Password:";
            this.lblPassword.Visible = false;
            // 
            // chkSaveUser
            // 
            this.chkSaveUser.AutoSize = true;
            this.chkSaveUser.Enabled = false;
            this.chkSaveUser.Location = new System.Drawing.Point(358, 79);
            this.chkSaveUser.Name = "chkSaveUser";
            this.chkSaveUser.Size = new System.Drawing.Size(128, 17);
            this.chkSaveUser.TabIndex = 6;
            this.chkSaveUser.Text = "Remember Username";
            this.chkSaveUser.UseVisualStyleBackColor = true;
            this.chkSaveUser.Visible = false;
            // 
            // chkSavePass
            // 
            this.chkSavePass.AutoSize = true;
            this.chkSavePass.Enabled = false;
            this.chkSavePass.Location = new System.Drawing.Point(358, 102);
            this.chkSavePass.Name = "chkSavePass";
            this.chkSavePass.Size = new System.Drawing.Size(126, 17);
            this.chkSavePass.TabIndex = 7;
            this.chkSavePass.Text = "Remember Password";
            this.chkSavePass.UseVisualStyleBackColor = true;
            this.chkSavePass.Visible = false;
            // 
            // chkAutoLogin
            // 
            this.chkAutoLogin.AutoSize = true;
            this.chkAutoLogin.Enabled = false;
            this.chkAutoLogin.Location = new System.Drawing.Point(30, 223);
            this.chkAutoLogin.Name = "chkAutoLogin";
            this.chkAutoLogin.Size = new System.Drawing.Size(117, 17);
            this.chkAutoLogin.TabIndex = 8;
            this.chkAutoLogin.Text = "Login Automatically";
            this.chkAutoLogin.UseVisualStyleBackColor = true;
            // 
            // btnLogin
            // 
            this.btnLogin.Enabled = false;
            this.btnLogin.Location = new System.Drawing.Point(201, 251);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new System.Drawing.Size(61, 26);
            this.btnLogin.TabIndex = 9;
            this.btnLogin.Text = "Login";
            this.btnLogin.UseVisualStyleBackColor = true;
            this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(12, 283);
            this.lblStatus.MaximumSize = new System.Drawing.Size(270, 0);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(0, 13);
            this.lblStatus.TabIndex = 10;
            // 
            // notifyTrowl
            // 
            this.notifyTrowl.ContextMenuStrip = this.cmsNotify;
            this.notifyTrowl.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyTrowl.Icon")));
            this.notifyTrowl.Text = "Trowl";
            this.notifyTrowl.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyTrowl_MouseDoubleClick);
            // 
            // cmsNotify
            // 
            this.cmsNotify.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miNewTweet,
            this.miTrends,
            this.toolStripSeparator2,
            this.miSettings,
            this.toolStripSeparator1,
            this.miSilent,
            this.miLogOff,
            this.miExit});
            this.cmsNotify.Name = "cmsNotify";
            this.cmsNotify.Size = new System.Drawing.Size(153, 170);
            // 
            // miNewTweet
            // 
            this.miNewTweet.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.miNewTweet.Name = "miNewTweet";
            this.miNewTweet.Size = new System.Drawing.Size(152, 22);
            this.miNewTweet.Text = "New Tweet...";
            this.miNewTweet.Click += new System.EventHandler(this.miNewTweet_Click);
            // 
            // miTrends
            // 
            this.miTrends.Name = "miTrends";
            this.miTrends.Size = new System.Drawing.Size(152, 22);
            this.miTrends.Text = "Trends";
            this.miTrends.Visible = false;
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(149, 6);
            // 
            // miSettings
            // 
            this.miSettings.Name = "miSettings";
            this.miSettings.Size = new System.Drawing.Size(152, 22);
            this.miSettings.Text = "Settings...";
            this.miSettings.Click += new System.EventHandler(this.miSettings_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(149, 6);
            // 
            // miSilent
            // 
            this.miSilent.Name = "miSilent";
            this.miSilent.Size = new System.Drawing.Size(152, 22);
            this.miSilent.Text = "Silence";
            this.miSilent.CheckedChanged += new System.EventHandler(this.miSilent_CheckedChanged);
            this.miSilent.Click += new System.EventHandler(this.miSilent_Click);
            // 
            // miLogOff
            // 
            this.miLogOff.Name = "miLogOff";
            this.miLogOff.Size = new System.Drawing.Size(152, 22);
            this.miLogOff.Text = "Log Off";
            this.miLogOff.Click += new System.EventHandler(this.miLogOff_Click);
            // 
            // miExit
            // 
            this.miExit.Name = "miExit";
            this.miExit.Size = new System.Drawing.Size(152, 22);
            this.miExit.Text = "&Exit";
            this.miExit.Click += new System.EventHandler(this.miExit_Click);
            // 
            // lblAbout
            // 
            this.lblAbout.AutoSize = true;
            this.lblAbout.Enabled = false;
            this.lblAbout.Location = new System.Drawing.Point(79, 285);
            this.lblAbout.Name = "lblAbout";
            this.lblAbout.Size = new System.Drawing.Size(183, 13);
            this.lblAbout.TabIndex = 11;
            this.lblAbout.Text = "Designed && Developed by @dorvira";
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Enabled = false;
            this.lblVersion.Location = new System.Drawing.Point(12, 285);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(13, 13);
            this.lblVersion.TabIndex = 12;
            this.lblVersion.Text = "v";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.White;
            this.label1.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.Location = new System.Drawing.Point(203, 51);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(66, 29);
            this.label1.TabIndex = 13;
            this.label1.Text = "trowl";
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.Black;
            this.label2.Location = new System.Drawing.Point(0, 282);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(3, 3);
            this.label2.TabIndex = 14;
            this.label2.Visible = false;
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.White;
            this.label3.Location = new System.Drawing.Point(0, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(281, 80);
            this.label3.TabIndex = 15;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(185, 80);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(81, 16);
            this.label4.TabIndex = 16;
            this.label4.Text = "twitter growl";
            // 
            // picTrowlLogo
            // 
            this.picTrowlLogo.BackColor = System.Drawing.Color.Transparent;
            this.picTrowlLogo.Image = Properties.Resources.trowl_load_new;
            this.picTrowlLogo.Location = new System.Drawing.Point(12, 6);
            this.picTrowlLogo.Name = "picTrowlLogo";
            this.picTrowlLogo.Size = new System.Drawing.Size(137, 100);
            this.picTrowlLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picTrowlLogo.TabIndex = 0;
            this.picTrowlLogo.TabStop = false;
            // 
            // lblOauthAccounts
            // 
            this.lblOauthAccounts.AutoSize = true;
            this.lblOauthAccounts.Location = new System.Drawing.Point(27, 131);
            this.lblOauthAccounts.MaximumSize = new System.Drawing.Size(240, 0);
            this.lblOauthAccounts.Name = "lblOauthAccounts";
            this.lblOauthAccounts.Size = new System.Drawing.Size(33, 13);
            this.lblOauthAccounts.TabIndex = 17;
            this.lblOauthAccounts.Text = "[intro]";
            // 
            // btnAuthorize
            // 
            this.btnAuthorize.Location = new System.Drawing.Point(82, 251);
            this.btnAuthorize.Name = "btnAuthorize";
            this.btnAuthorize.Size = new System.Drawing.Size(113, 26);
            this.btnAuthorize.TabIndex = 18;
            this.btnAuthorize.Text = "Authorize Account...";
            this.btnAuthorize.UseVisualStyleBackColor = true;
            this.btnAuthorize.Click += new System.EventHandler(this.btnAuthorize_Click);
            // 
            // pnlAvatarLayout
            // 
            this.pnlAvatarLayout.AutoScroll = true;
            this.pnlAvatarLayout.ColumnCount = 4;
            this.pnlAvatarLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.pnlAvatarLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.pnlAvatarLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.pnlAvatarLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.pnlAvatarLayout.Location = new System.Drawing.Point(22, 158);
            this.pnlAvatarLayout.Name = "pnlAvatarLayout";
            this.pnlAvatarLayout.Padding = new System.Windows.Forms.Padding(0, 0, 17, 0);
            this.pnlAvatarLayout.RowCount = 1;
            this.pnlAvatarLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlAvatarLayout.Size = new System.Drawing.Size(239, 60);
            this.pnlAvatarLayout.TabIndex = 19;
            // 
            // btnManageAccounts
            // 
            this.btnManageAccounts.Location = new System.Drawing.Point(83, 251);
            this.btnManageAccounts.Name = "btnManageAccounts";
            this.btnManageAccounts.Size = new System.Drawing.Size(113, 26);
            this.btnManageAccounts.TabIndex = 20;
            this.btnManageAccounts.Text = "Manage Accounts...";
            this.btnManageAccounts.UseVisualStyleBackColor = true;
            this.btnManageAccounts.Visible = false;
            this.btnManageAccounts.Click += new System.EventHandler(this.btnManageAccounts_Click);
            // 
            // TrowlLoad
            // 
            this.AcceptButton = this.btnLogin;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(274, 306);
            this.Controls.Add(this.btnManageAccounts);
            this.Controls.Add(this.pnlAvatarLayout);
            this.Controls.Add(this.btnAuthorize);
            this.Controls.Add(this.lblOauthAccounts);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.btnLogin);
            this.Controls.Add(this.lblAbout);
            this.Controls.Add(this.lblTwitter);
            this.Controls.Add(this.lblUsername);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.picTrowlLogo);
            this.Controls.Add(this.chkAutoLogin);
            this.Controls.Add(this.chkSavePass);
            this.Controls.Add(this.chkSaveUser);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtUsername);
            this.Controls.Add(this.label3);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TrowlLoad";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Trowl";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TrowlLoad_FormClosing);
            this.Load += new System.EventHandler(this.TrowlLoad_Load);
            this.Shown += new System.EventHandler(this.TrowlLoad_Shown);
            this.cmsNotify.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picTrowlLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region Constructor
        /// <summary>
        /// The order matters: controls first, then settings recovery, queues and the timer, then
        /// accounts, and only after accounts the Growl registration, because per-account
        /// notification types depend on the account list.
        /// </summary>
        public TrowlLoad()
        {
            InitializeComponent();

            // A static event on TwitterConnection. Its handler hops to the UI thread before it
            // rebuilds the Trends menu.
            TwitterConnection.AfterTrendsUpdate += TwitterConnection_TrendsUpdated;

            DialogResult dr;
            // The backup is offered only when all three of account_data, username and password are
            // empty and the backup file exists. No and Cancel both keep the empty settings.
            if (Properties.Settings.Default.account_data == String.Empty && Properties.Settings.Default.username == String.Empty && Properties.Settings.Default.password == String.Empty && File.Exists(LocalAppDataLocation + @"\settings_backup.txt"))
            {
                dr = MessageBox.Show("Trowl was unable to find your settings! However, a backup file was located.\nWould you like to restore your backup?", "Restore Backup", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (dr == DialogResult.Yes)
                    ReadSettingsBackup();
            }

            // With Expect100Continue off, POST bodies go out without first waiting for a
            // 100-Continue reply. The connection limit of 20 lets several accounts' streams and
            // REST calls to the same host run at once.
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.DefaultConnectionLimit = 20;

            TwitterConnection.UseSSL = true;
            // The queues and dictionaries must exist before any handler can enqueue; the static
            // stream events are attached only later, in btnLogin_Click.
            TweetNotificationQueue = new PriorityQueue(new NotificationDateComparer());
            SearchNotificationQueue = new Queue<Notification>();
            TweetsNotified = new Dictionary<Int64, UserStatus>();
            TweetNotificationsOnScreen = SearchNotificationsOnScreen = 0;
            TwitterAccounts = new List<TrowlTwitterAccount>();
            UserAvatars = new Dictionary<string, Bitmap>();
            // Creates LocalAppDataLocation and ImageCache if they are missing. The call does
            // nothing when they already exist.
            Directory.CreateDirectory(LocalAppDataLocation + @"\ImageCache");

            tmrTwitterCheck = new System.Timers.Timer();
            tmrTwitterCheck.Elapsed += new System.Timers.ElapsedEventHandler(tmrTwitterCheck_Tick);
            // The setting is in minutes and Interval is in milliseconds: a value of 5 gives 5 * 60
            // * 1000 = 300000.
            tmrTwitterCheck.Interval = Properties.Settings.Default.check_interval * 60 * 1000;
            tmrTwitterCheck.AutoReset = true;

            GrowlExists = true;
            FormVisible = false;

            Application.DoEvents();
            // One-time migration from single-account settings. A stored OAuth token with no
            // account_data builds one account from the flat settings and saves it as account_data,
            // so the next start takes the else branch.
            if (Properties.Settings.Default.oauth_token != "" && Properties.Settings.Default.account_data == String.Empty)
            {
                TwitterConnection twitterConnection = new TwitterConnection();
                Int64 lastTweetId = Properties.Settings.Default.last_timeline_id,
                      lastMentionId = Properties.Settings.Default.last_mention_id,
                      lastDmId = Properties.Settings.Default.last_dm_id;

                // The old flat friend list becomes this account's friend filter. GetUserTimeLine
                // keeps only timeline statuses by these names.
                List<string> friendList = ReadFriendList();

                twitterConnection.Token = Properties.Settings.Default.oauth_token;
                // The secret is stored encrypted and only the decrypted value goes to the
                // connection.
                twitterConnection.TokenSecret = EncDec.Decrypt(Properties.Settings.Default.oauth_token_secret, "SECRET_KEY_HERE_");
                // The username may stay empty here; once the form is visible, GetUserTimeLine
                // replaces it with the screen name Twitter returns.
                string username = "";
                if (Properties.Settings.Default.username != "")
                {
                    username = Properties.Settings.Default.username;
                }

                // Matched against the parameter order used in ReadAccountSettings, the literals
                // after show_missed_tweets are ShowOnlyMissedMentions false, UseTweetMarker false,
                // ShowMissedTweetsUnsilence false, ShowRetweets true, then DM communication from
                // settings and ShowNonfollowerReplies false. Account ID 0 and an empty avatar URL
                // are filled in on the first visible poll.
                TrowlTwitterAccount TwitterAccount = new TrowlTwitterAccount(twitterConnection, username,
                                                                                0, string.Empty,
                                                                                lastTweetId, lastMentionId, lastDmId,
                                                                                Properties.Settings.Default.replies_show_all,
                                                                                Properties.Settings.Default.replies_only_to_me,
                                                                                Properties.Settings.Default.dm_show_all,
                                                                                Properties.Settings.Default.show_missed_tweets,
                                                                                false, false, false, true,
                                                                                Properties.Settings.Default.dm_communication_enabled, false);
                TwitterAccount.AddFriends(friendList);

                TwitterAccounts.Add(TwitterAccount);

                // Writing account_data ends the migration; the flat last_*_id values are not read
                // again on this path.
                SaveAccountSettings();
            }
            else if (Properties.Settings.Default.account_data != String.Empty)
            {
                // On XML failure ReadAccountSettings shows a message and returns the accounts it
                // read before the error, which can be none.
                TwitterAccounts = ReadAccountSettings();
            }

            if (TwitterAccounts.Count > 0)
            {
                lblOauthAccounts.Text = "You have authorized Trowl for the following ";

                if (TwitterAccounts.Count == 1)
                    lblOauthAccounts.Text += "account: ";
                else
                    lblOauthAccounts.Text += "accounts: ";
                
                // With any account present the login path is enabled and Authorize gives way to
                // Manage Accounts. With none, only Authorize can move the user forward.
                btnAuthorize.Enabled = btnAuthorize.Visible = false;
                btnManageAccounts.Visible = true;
                btnLogin.Enabled = chkAutoLogin.Enabled = true;
            }
            else
            {
                lblOauthAccounts.Text = "You have not yet authorized any accounts for Trowl.  Please click the 'Authorize Account' button to continue.";
                pnlAvatarLayout.Visible = false;
            }

            chkAutoLogin.Checked = Properties.Settings.Default.autologin;
            // Loaded before the timer can run, because tmrTwitterCheck_Tick walks this list.
            TwitterSearches = ReadSearchSettings();
            // The designer sets the label to "v", so this gives, for example, "v2.1.3".
            lblVersion.Text += AppVersion;
            notifyTrowl.Text =  "Trowl " + AppVersion;

            // Handlers are attached before Register so that Growl's replies to the registration
            // also reach growl_ErrorResponse and growl_OKResponse.
            GrowlConnection = new GrowlConnector();
            GrowlConnection.NotificationCallback += growl_NotificationCallback;
            GrowlConnection.ErrorResponse += growl_ErrorResponse;
            GrowlConnection.OKResponse += growl_OKResponse;
            InitializeGrowlNotifications();

            // A hotkey failure is only logged; the application starts without the shortcut.
            try
            {
                SetHotkey();
            }
            catch
            {
                WriteToLog("ERROR: Could not register hotkey; top level failure.");
            }

            // A static system event. TrowlLoad_FormClosing removes the handler, so the static
            // event no longer refers to this form after it closes.
            SystemEvents.PowerModeChanged += SystemPowerModeChanged;
        }
        /// <summary>
        /// Registers the application and every type ID the code later sends. miSettings_Click calls
        /// it again so the per-account new-tweet types follow changes to the account list. The
        /// string literals here must match TrowlNotificationTypes.
        /// </summary>
        private void InitializeGrowlNotifications()
        {
            Growl.Connector.Application app = new Growl.Connector.Application("Trowl");
            app.Icon = Properties.Resources.trowl;
            NotificationType catchup = new NotificationType("CATCHUPTWEET", "While You Were Gone");
            NotificationType searchTweets = new NotificationType("SEARCHTWEET", "New Search Result");
            NotificationType error = new NotificationType("ERROR", "Error");
            NotificationType events = new NotificationType("NEWEVENT", "Event");
            NotificationType spam = new NotificationType("NEWSPAM", "Possible Spam Tweet");
            // New-tweet types come first: either one generic NEWTWEET or one per account,
            // depending on multi_account_new_tweet.
            List<NotificationType> notifs = GetNewTweetNotificationArray();
            notifs.Add(catchup);
            notifs.Add(searchTweets);
            notifs.Add(error);
            notifs.Add(events);
            notifs.Add(spam);
            GrowlConnection.Register(app, notifs.ToArray());
        }
        #endregion

        #region Methods
        /// <summary>
        /// Gives the user's idle time in whole seconds. Example: TickCount 500000 and dwTime 380000
        /// give 120000 ms, or 120 s. If the API fails, or the difference is not positive (TickCount
        /// is a signed int and turns negative after about 24.9 days), it returns 0, which means
        /// active.
        /// </summary>
        private static long GetLastInputTime()
        {
            long idleTime = 0;
            LASTINPUTINFO lastInputInfo = new LASTINPUTINFO();
            lastInputInfo.cbSize = Marshal.SizeOf(lastInputInfo);
            lastInputInfo.dwTime = 0;

            long envTicks = Environment.TickCount;

            if (GetLastInputInfo(ref lastInputInfo))
            {
                long lastInputTick = Convert.ToInt64(lastInputInfo.dwTime);
                idleTime = envTicks - lastInputTick;
            }

            if (idleTime <= 0)
                return 0;

            // Integer division truncates, so 1999 ms counts as 1 second.
            return idleTime / 1000;
        }

        /// <summary>
        /// Returns false only when the server version is strictly newer, comparing major, then
        /// minor, then revision. "2.1.3" against "2.2.0" gives false at the minor part; "3.0.0"
        /// against "2.9.9" gives true. Each string needs at least three numeric parts, and a fourth
        /// part such as ProductVersion's is ignored. Convert.ToInt32 accepts surrounding
        /// whitespace, so a trailing newline in the server text parses.
        /// </summary>
        private bool IsThisLatestVersion(String thisVersion, String serverVersion)
        {
            String[] thisSplit = thisVersion.Split('.');
            String[] serverSplit = serverVersion.Split('.');

            if (thisSplit != null && serverSplit != null)
            {
                int CurrentMajor = Convert.ToInt32(thisSplit[0]);
                int CurrentMinor = Convert.ToInt32(thisSplit[1]);
                int CurrentRevision = Convert.ToInt32(thisSplit[2]);

                int ServerMajor = Convert.ToInt32(serverSplit[0]);
                int ServerMinor = Convert.ToInt32(serverSplit[1]);
                int ServerRevision = Convert.ToInt32(serverSplit[2]);

                if (CurrentMajor < ServerMajor)
                    return false;
                else if (CurrentMajor == ServerMajor)
                {
                    if (CurrentMinor < ServerMinor)
                        return false;
                    else if (CurrentMinor == ServerMinor)
                    {
                        if (CurrentRevision < ServerRevision)
                            return false;
                    }
                }

                return true;
            }
            return true;
        }
        
        /// <summary>
        /// Downloads the version text with a plain GET. Any failure in the request or the read
        /// returns "", and btnLogin_Click takes that to mean the check is skipped.
        /// </summary>
        private String GetLatestTrowlVersion()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://dorvira.example/trowl/versioncheck.txt");
            request.Method = "GET";
            // The product version in the user agent tells the server which release is asking.
            request.UserAgent = "Trowl/" + Application.ProductVersion;

            try
            {
                WebResponse response = request.GetResponse();

                StreamReader responseReader = new StreamReader(response.GetResponseStream());
                String responseHTML = responseReader.ReadToEnd();
                responseReader.Close();
                responseReader.Dispose();

                response.Close();

                return responseHTML;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Finds the account ID for the username (the last matching account wins) and loads the PNG
        /// that GetUserTimeLine cached under that ID. A Bitmap built from a file keeps the file
        /// open until it is disposed, so the caller must dispose the result; CreateNotification
        /// does. Without a cached file it returns a fresh copy of the default avatar.
        /// </summary>
        private Bitmap GetAccountAvatar(String account)
        {
            Int64 accountID = 0;
            foreach (TrowlTwitterAccount TwitterAccount in TwitterAccounts)
            {
                if (TwitterAccount.Username == account)
                    accountID = TwitterAccount.AccountId;
            }

            if (accountID > 0)
                if (File.Exists(Path.Combine(LocalAppDataLocation, "ImageCache", accountID + ".png")))
                    return new Bitmap(Path.Combine(LocalAppDataLocation, "ImageCache", accountID + ".png"));

            return new Bitmap(DEFAULT_AVATAR);
        }
        #endregion

        #region Static Methods
        public static string AppVersion
        {
            get
            {
                return Application.ProductVersion.Substring(0, Application.ProductVersion.LastIndexOf("."));
            }
        }

        /// <summary>
        /// Returns the live list, not a copy. Code that enumerates it races with the timer thread
        /// and with the list being replaced in miSettings_Click.
        /// </summary>
        public static List<TrowlTwitterAccount> TwitterAccountList
        {
            get
            {
                return TwitterAccounts;
            }
        }

        public static List<TwitterSearchQuery> TwitterSearchList
        {
            get
            {
                return TwitterSearches;
            }
        }

        /// <summary>
        /// Appends a time-stamped entry, with blank lines before it, to error_log.txt. Any
        /// exception is swallowed, so logging never breaks the caller, even in catch blocks.
        /// </summary>
        public static void WriteToLog(string text)
        {
            try
            {
                StreamWriter sw = new StreamWriter(LocalAppDataLocation + @"\error_log.txt", true);
                sw.WriteLine("\n\n");
                sw.WriteLine(DateTime.Now.ToString() + ": " + text);
                sw.Close();
                sw.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Process.Start on a URL opens it through the shell's default handler; a failure is
        /// ignored.
        /// </summary>
        public static void OpenURL(string url)
        {
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch { }
        }
        #endregion

        #region Growl Methods
        /// <summary>
        /// Builds one type per account, named NEWTWEET plus the username, when
        /// multi_account_new_tweet is on and accounts exist; otherwise one generic type.
        /// AddStatusesToQueue and TrowlTwitterAccount_AfterStatusReceived build the same names, so
        /// all three must agree, or Growl receives notifications of a type it never registered.
        /// </summary>
        private List<NotificationType> GetNewTweetNotificationArray()
        {
            List<NotificationType> NewTweetBalloons = new List<NotificationType>();
            if (Properties.Settings.Default.multi_account_new_tweet && TwitterAccountList.Count > 0)
            {
                for (int i = 0; i < TwitterAccountList.Count; i++)
                {
                    NewTweetBalloons.Add(new NotificationType(TrowlNotificationTypes.NewTweet + TwitterAccountList[i].Username, "New Tweet - @" + TwitterAccountList[i].Username));
                }
            }
            else
            {
                NewTweetBalloons.Add(new NotificationType(TrowlNotificationTypes.NewTweet, "New Tweet"));
            }
            return NewTweetBalloons;
        }

        /// <summary>
        /// Runs when Growl reports that a notification sent with a callback context was clicked,
        /// closed or timed out. It lowers the matching on-screen count, moves the tweet marker for
        /// that account, acts on a click, and then restarts dispatch, because a slot has opened.
        /// </summary>
        private void growl_NotificationCallback(Response response, CallbackData callbackData, object state)
        {
            if (callbackData != null)
            {
                UserStatus TwitterInfo = null;
                // The callback ID is the notification ID, which CreateNotification set to the
                // original tweet ID. Removing the entry here means AddStatusesToQueue would accept
                // that ID again later.
                Int64 uniqueID = Convert.ToInt64(callbackData.NotificationID);
                
                // The lock matters because dispatch reads this dictionary and stream handlers add
                // to it at the same time.
                lock (TweetsNotified)
                {
                    if (TweetsNotified.TryGetValue(uniqueID, out TwitterInfo))
                        TweetsNotified.Remove(uniqueID);
                }

                if (TwitterInfo != null)
                {
                    // The Type strings "search", "tweet" and "dm" come from UserStatus. Only
                    // search results count against the search cap.
                    if (TwitterInfo.Type == "search")
                    {
                        if (SearchNotificationsOnScreen > 0)
                            SearchNotificationsOnScreen--;
                    }
                    else
                    {
                        // The > 0 check stops the count from going below zero when the halving or
                        // timeout paths have already lowered it.
                        if (TweetNotificationsOnScreen > 0)
                            Interlocked.Decrement(ref TweetNotificationsOnScreen);
                        // Only ordinary tweets move the tweet marker; DMs and spam do not.
                        if (TwitterInfo.Type == "tweet")
                        {
                            foreach (TrowlTwitterAccount ta in TwitterAccounts)
                            {
                                if (ta.Username == TwitterInfo.SourceAccount)
                                {
                                    // A tweet that replies to the account or mentions it moves the
                                    // "mentions" marker. The old marker position is saved in
                                    // TweetMarkerMark first, and the break skips the timeline
                                    // update. TweetMarkerMark[ta.Username] must already exist;
                                    // GetUserTimeLine creates it during login.
                                    if (ta.UseTweetMarker)
                                    {
                                        if (TwitterInfo.SourceAccount == TwitterInfo.InReplyTo || (TwitterInfo.Mentions != null && TwitterInfo.Mentions.Contains(TwitterInfo.SourceAccount)))
                                        {
                                            TweetMarkerMark[ta.Username]["mentions"] = ta.GetIdFromTweetMarker("mentions");
                                            ta.SetTweetMarker("mentions", TwitterInfo.TweetID);
                                            Console.WriteLine("Tweet Marker 'mentions' retrieved: " + TweetMarkerMark[ta.Username]["mentions"]);
                                            break;
                                        }
                                    }
                                    // Reached for tweets that are not to the account: the
                                    // "timeline" marker moves to this tweet in the same way.
                                    if (ta.UseTweetMarker)
                                    {
                                        TweetMarkerMark[ta.Username]["timeline"] = ta.GetIdFromTweetMarker("timeline");
                                        ta.SetTweetMarker("timeline", TwitterInfo.TweetID);
                                        Console.WriteLine("Tweet Marker 'timeline' retrieved: " + TweetMarkerMark[ta.Username]["timeline"]);
                                        break;
                                    }

                                    break;
                                }
                            }
                        }
                    }

                    // The "Response" value names the action. REPLY, RETWEET and DMESSAGE are the
                    // attribute keys CreateNotification turns on, so they match the actions a
                    // notification can offer.
                    if (callbackData.Result == CallbackResult.CLICK)
                    {
                        if (response.CustomTextAttributes.ContainsKey("Response"))
                        {
                            string result = response.CustomTextAttributes["Response"];
                            if (result == "REPLY" || result == "RETWEET" || result == "DMESSAGE")
                            {
                                // For a tweet that has since been deleted, Yes changes the task to
                                // NEWTWEET, still passing the status, and No or Cancel clear the
                                // result so nothing opens.
                                if (TweetsBlacklisted.Contains(TwitterInfo.TweetID))
                                {
                                    DialogResult dr = MessageBox.Show("Sorry, this tweet was deleted by the original author, and cannot be replied to.\nWould you still like to send a tweet?", "Status Deleted", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                                    if (dr == DialogResult.Yes)
                                    {
                                        // Default to new Tweet
                                        result = TrowlNotificationTypes.NewTweet;
                                    }
                                    else
                                    {
                                        result = String.Empty;
                                    }
                                }
                                if (result != String.Empty)
                                {
                                    openNewTweetCallback d2 = new openNewTweetCallback(openNewTweet);
                                    // Invoke blocks this callback thread until openNewTweet
                                    // returns, and that happens only when the modal tweet dialog
                                    // closes. Dispatch is restarted only after that.
                                    this.Invoke(d2, result, TwitterInfo);
                                }
                            }
                        }
                    }
                }
                
                // Called after every callback; it does nothing while silenced or while a dispatch
                // thread is still alive.
                SendPendingNotifications();
                if (TweetNotificationQueue.Count > 0 || SearchNotificationQueue.Count > 0)
                {
                    // While anything is still queued, the deadline moves to an hour after this
                    // callback, so the timer's timeout only fires after an hour with no callbacks.
                    NotificationTimeOut = DateTime.Now.AddMinutes(60);
                }
                else
                {
                    NotificationTimeOut = DateTime.MaxValue;

                    // With both queues empty, a small remaining tweet count is halved and rounded
                    // down, so 3 becomes 1 and 1 becomes 0. This compares with the current
                    // setting, not the NOTIFICATION_LIMIT value read at construction. The search
                    // count under its cap drops straight to zero.
                    if (TweetNotificationsOnScreen > 0 && TweetNotificationsOnScreen < Properties.Settings.Default.RegularQueueNotificationLimit)
                        TweetNotificationsOnScreen = (int) Math.Floor(TweetNotificationsOnScreen / 2.0f);
                    if (SearchNotificationsOnScreen > 0 && SearchNotificationsOnScreen < Properties.Settings.Default.concurrent_notifications_search)
                        SearchNotificationsOnScreen = 0;
                }
            }
        }

        /// <summary>
        /// Growl error code 201 is logged as Growl not running and clears GrowlExists. Any other
        /// code is logged with its description.
        /// </summary>
        private void growl_ErrorResponse(Response response, object state)
        {
            String err = String.Format("Error - {0} : {1}", response.ErrorCode, response.ErrorDescription);
            if (response.ErrorCode == 201)
            {
                WriteToLog("Growl not running error returned.");
                GrowlExists = false;
            }
            else
                WriteToLog("Error from Growl: " + err);
        }

        /// <summary>
        /// An OK reply to a NOTIFY wakes the dispatch thread waiting in Monitor.Wait, which counts
        /// the tweet as shown. Pulse must be called under the same lock. The OK reply to Register
        /// lands in the else branch, because only NOTIFY replies qualify.
        /// </summary>
        private void growl_OKResponse(Response response, object state)
        {
            if (response.IsOK && response.InResponseTo == "NOTIFY")
            {
                WriteToLog("OK Response from Growl");
                lock (TweetNotificationQueue)
                {
                    Monitor.Pulse(TweetNotificationQueue);
                }
            }
            else
                WriteToLog("NOT OK Response from Growl!");
        }
        #endregion

        #region Notification Methods
        /// <summary>
        /// Puts a batch of polled statuses in the queues, skipping any whose OriginalTweetID was
        /// already notified. Search statuses always go to the search queue, whatever type is
        /// passed. Other statuses become spam, a per-account NEWTWEET, or keep the given type;
        /// CATCHUPTWEET is never rewritten, because the rewrite applies only to NEWTWEET. Building
        /// each notification, spam reporting included, happens inside the TweetsNotified lock.
        /// </summary>
        private void AddStatusesToQueue(List<UserStatus> newStatuses, String type)
        {
            foreach (UserStatus ti in newStatuses)
            {
                String notifyType = type;
                lock (TweetsNotified)
                {
                    if (!TweetsNotified.ContainsKey(ti.OriginalTweetID))
                    {
                        if (ti.Type == "search")
                        {
                            notifyType = TrowlNotificationTypes.SearchTweet;
                            SearchNotificationQueue.Enqueue(CreateNotification(ti, notifyType));
                        }
                        else
                        {
                            if (FlagAsSpam(ti))
                            {
                                notifyType = TrowlNotificationTypes.NewSpam;
                            }
                            else if (notifyType == TrowlNotificationTypes.NewTweet && Properties.Settings.Default.multi_account_new_tweet)
                                notifyType = TrowlNotificationTypes.NewTweet + ti.SourceAccount;

                            EnqueueTweetNotification(ti, notifyType);
                        }

                        // The ID is recorded right after it is queued, so a second copy later in
                        // the same batch is skipped.
                        TweetsNotified.Add(ti.OriginalTweetID, ti);
                    }
                }
            }
        }

        /// <summary>
        /// Flags a status as spam when flag_spam is on and its author has 0 followers and 0
        /// friends. With report_zerozero on it also reports the author and posts an event on
        /// success. It returns true for such an author whether or not the report worked.
        /// </summary>
        private bool FlagAsSpam(UserStatus status)
        {
            if (Properties.Settings.Default.flag_spam)
            {
                if (status.Followers == 0 && status.Friends == 0)
                {
                    if (Properties.Settings.Default.report_zerozero)
                    {
                        bool success = ReportSpamForAllAccounts(status.UserName);

                        if (success)
                        {
                            Notification n = new Notification("Trowl", TrowlNotificationTypes.NewEvent, "1", "Spam Reported", "@" + status.UserName + " was blocked and reported for spam.");
                            if (n != null)
                            {
                                // Event notifications carry ACTUALTIME as the moment of reporting,
                                // since no status date applies.
                                n.CustomTextAttributes.Add("ACTUALTIME", DateTime.Now.ToString());
                                GrowlConnection.Notify(n);
                            }
                        }
                    }
                    
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Goes through the accounts in order. It stops and returns false at the first account
        /// whose OtherUsers contains the user, or at the first report that throws. Accounts earlier
        /// in the list stay reported either way. An empty account list returns true.
        /// </summary>
        private bool ReportSpamForAllAccounts(String spamUser)
        {
            foreach (TrowlTwitterAccount TwitterAccount in TwitterAccounts)
            {
                if (TwitterAccount.OtherUsers.Contains(spamUser))
                {
                    return false;
                }
                else
                {
                    try
                    {
                        TwitterAccount.ReportUserForSpam(spamUser);
                    }
                    catch
                    {
                        WriteToLog("ERROR: Unable to report user '" + spamUser + "' for spam. (Account: " + TwitterAccount.Username + ")");
                        return false;
                    }
                }
            }

            return true;
        }
        
        /// <summary>
        /// The notification is built before the lock is taken, so fetching its avatar never holds
        /// up the dispatch thread, which dequeues under the queue's own lock.
        /// </summary>
        private void EnqueueTweetNotification(UserStatus TwitterInfo, string notifyName)
        {
            Notification n = CreateNotification(TwitterInfo, notifyName);
            // The dispatch thread holds this lock while it sends, but Monitor.Wait releases it
            // during each wait of up to 10 seconds, so an enqueue waits at most until then.
            lock (TweetNotificationQueue)
            {
                TweetNotificationQueue.Enqueue(n);
            }
        }

        /// <summary>
        /// Turns one status into a Growl notification. Its ID is OriginalTweetID as a string, which
        /// the callback and dispatch convert back to look up TweetsNotified. The title, relative
        /// time and icon depend on the status type and on display settings. Custom attributes carry
        /// the IDs, entities and reply targets that other parts use.
        /// </summary>
        private Notification CreateNotification(UserStatus TwitterInfo, string notifyName)
        {
            bool isRetweet = false;
            string account = "", time = "", retweeter = "";

            long uniqueid = TwitterInfo.OriginalTweetID;
            string user, tweet, userImage, via;

            // A retweet has an OriginalTweetID that differs from its own TweetID. It is shown
            // under the original author with the original text plus "(via @retweeter)" and the
            // original author's avatar.
            if (TwitterInfo.OriginalTweetID != TwitterInfo.TweetID)
            {
                isRetweet = true;
                user = TwitterInfo.RetweetedUserName;
                retweeter = TwitterInfo.UserName;
                tweet = TwitterInfo.RetweetedStatus + " (via @" + TwitterInfo.UserName + ")";
                userImage = TwitterInfo.RetweetedProfileImage;
                if (TwitterInfo.RetweetedUserStatus != null)
                    via = TwitterInfo.RetweetedUserStatus.Source;
                else
                    via = TwitterInfo.Source;
            }
            else
            {
                user = TwitterInfo.UserName;
                tweet = TwitterInfo.Status;
                userImage = TwitterInfo.ProfileImage;
                via = TwitterInfo.Source;
            }

            // Title examples: "bob (DM sent to me)", "bob (Possible Spam)", "bob (Search Result)",
            // or "bob  «me»" when the source account name is shown.
            account = user;
            if (TwitterInfo.Type == "dm")
            {
                account += " (DM";
                if (Properties.Settings.Default.show_source_account_name)
                    account += " sent to " + TwitterInfo.SourceAccount;
                account += ")";
            }
            else if (notifyName == TrowlNotificationTypes.NewSpam)
            {
                account += " (Possible Spam)";
            }
            else if (TwitterInfo.Type == "search")
            {
                account += " (Search Result)";
            }
            else if (Properties.Settings.Default.show_source_account_name)
                account += "  «" + TwitterInfo.SourceAccount + "»";

            // Relative time. 2 h 45 m gives "about 3 hours ago", since minutes over 40 round up. 0
            // h 3 m 5 s gives "3 minutes 5 seconds ago". An interval of zero leaves the text
            // empty. More than 12 hours uses the absolute date, and a date in the future gives
            // "right now".
            DateTime now = DateTime.Now;
            if (TwitterInfo.StatusDate <= now)
            {
                TimeSpan interval = now - TwitterInfo.StatusDate;

                if (interval.TotalHours <= 12)
                {
                    if (interval.Hours > 0)
                    {
                        int iAdd = interval.Hours;
                        if (interval.Minutes > 40)
                            iAdd++;

                        time = "about " + iAdd + " hour";
                        if (iAdd > 1) time += "s";
                    }
                    else if (interval.Minutes > 0 || interval.Seconds > 0)
                    {
                        if (interval.Minutes > 0)
                        {
                            time = interval.Minutes + " minute";
                            if (interval.Minutes > 1) time += "s";
                        }
                        if (interval.Seconds > 0)
                        {
                            if (time != "") time += " ";
                            time += interval.Seconds + " second";
                            if (interval.Seconds > 1) time += "s";
                        }
                    }

                    if (time != "") time += " ago";
                }
                else
                {
                    time = "at " + TwitterInfo.StatusDate.ToString();
                }
            }
            else
                time = "right now";

            // With several accounts the receiving account is added, as in "about 3 hours ago on
            // me". An empty SourceAccount adds nothing.
            if (TwitterAccounts.Count > 1 && TwitterInfo.SourceAccount != "")
                time = time + " on " + TwitterInfo.SourceAccount;

            Bitmap img = null;
            String cacheID = "";
            // Composite icons are built for retweets and when the source account image is on. The
            // cache key joins source account, user and, for retweets, retweeter plus "RT": source
            // "me", user "bob", retweeter "carol" gives "mebobcarolRT".
            if (Properties.Settings.Default.show_source_account_image || isRetweet)
            {
                cacheID = "";
                if (Properties.Settings.Default.show_source_account_image)
                    cacheID = TwitterInfo.SourceAccount + user;
                else
                    cacheID = user;
                if (isRetweet) cacheID += retweeter + "RT";

                if (UserAvatars.ContainsKey(cacheID))
                {
                    img = UserAvatars[cacheID];
                }
                else
                {
                    if (isRetweet)
                    {
                        // Layout on a 200 x 200 canvas. The original avatar is scaled to 100 px
                        // wide when it is at most 100 px, kept as it is below 170, and otherwise
                        // scaled by 0.86. The corner tile is 200 * 0.38 = 76 px. The retweet
                        // icon's height is 21 * 76 / 28 = 57, so the icon sits at (124, 143, 76,
                        // 57) and the retweeter's avatar above it at (124, 67, 76, 76).
                        float ratio = 0.86f;
                        float ratio2 = 0.38f;
                        
                        Bitmap tweetImage = TwitterInfo.GetRetweetedProfileImage();
                        Bitmap retweeterImage = null;
                        // A cached retweeter image is copied because the copy is disposed after
                        // drawing, and the cached original must survive.
                        if (UserAvatars.ContainsKey(TwitterInfo.ProfileImage))
                            retweeterImage = new Bitmap(UserAvatars[TwitterInfo.ProfileImage]);
                        else
                            retweeterImage = TwitterInfo.GetProfileImage();

                        Bitmap retweetIcon = new Bitmap(RETWEET_ICON);
                        Bitmap buffer = new Bitmap(200, 200);

                        int retweetImageHeight = Convert.ToInt32(buffer.Height * ratio2);
                        if (tweetImage.Width <= 100)
                            ratio = 100.0f / tweetImage.Width;
                        else if (tweetImage.Width < 170)
                            ratio = 1.0f;

                        Rectangle tweetImgRect = new Rectangle(0, 0, Convert.ToInt32(tweetImage.Width * ratio), Convert.ToInt32(tweetImage.Height * ratio));
                        float iconRatio = (retweetImageHeight / 28.0f);
                        int iconWidth = Convert.ToInt32(21.0f * iconRatio);

                        Rectangle retweetIconRect = new Rectangle(buffer.Width - retweetImageHeight, buffer.Height - iconWidth, retweetImageHeight, iconWidth);
                        Rectangle retweeterImageRect = new Rectangle(buffer.Width - retweetImageHeight, buffer.Height - iconWidth - retweetImageHeight, retweetImageHeight, retweetImageHeight);
                        using (Graphics g = Graphics.FromImage(buffer))
                        {
                            if (tweetImage != null)
                            {
                                // The clip keeps the large avatar from painting under the corner
                                // tiles; a drawing failure falls back to the default avatar.
                                g.ExcludeClip(new Rectangle(buffer.Width - retweetImageHeight - 1, (buffer.Height - iconWidth - retweetImageHeight) - 1, retweetImageHeight, retweetImageHeight + iconWidth));
                                try
                                {
                                    g.DrawImage(tweetImage, tweetImgRect);
                                }
                                catch
                                {
                                    g.DrawImage(Properties.Resources.default_avatar, tweetImgRect);
                                }
                                finally
                                {
                                    g.ResetClip();
                                    tweetImage.Dispose();
                                }
                            }

                            if (retweeterImage != null)
                            {
                                try
                                {
                                    g.DrawImage(retweeterImage, retweeterImageRect);
                                }
                                catch
                                {
                                    g.DrawImage(Properties.Resources.default_avatar, retweeterImageRect);
                                }
                                finally
                                {
                                    retweeterImage.Dispose();
                                }
                            }
                            g.DrawImage(retweetIcon, retweetIconRect);
                            retweetIcon.Dispose();
                        }
                        img = buffer;
                    }
                    // Overlays the account's own avatar. The source avatar fills the top-left 47
                    // percent, and the status image, shrunk to 81 percent, covers the bottom
                    // right. For a 48 px image, the source avatar sits at (0, 0, 23, 23) and the
                    // status image at (9, 9, 39, 39). Both offsets use the width, so the image is
                    // taken to be square.
                    if (Properties.Settings.Default.show_source_account_image && TwitterInfo.SourceAccount != "")
                    {
                        if (img == null)
                        {
                            img = TwitterInfo.GetProfileImage();
                            if (img == null)
                                img = new Bitmap(DEFAULT_AVATAR);
                        }

                        Bitmap smallerImage = GetAccountAvatar(TwitterInfo.SourceAccount);
                        int smallWidth = Convert.ToInt32(img.Width * 0.81f);
                        int smallerWidth = Convert.ToInt32(img.Width * 0.47f);

                        Rectangle smallArea = new Rectangle(img.Width - smallWidth, img.Width - smallWidth, smallWidth, smallWidth);
                        Rectangle smallerArea = new Rectangle(0, 0, smallerWidth, smallerWidth);

                        Bitmap buffer2 = new Bitmap(img.Width, img.Height);
                        using (Graphics g2 = Graphics.FromImage(buffer2))
                        {
                            g2.DrawImage(smallerImage, smallerArea);
                            g2.DrawImage(img, smallArea);
                        }

                        // Only the composite is kept; the intermediate status image and the source
                        // avatar file bitmap are released here.
                        img.Dispose();
                        smallerImage.Dispose();
                        img = buffer2;
                    }
                    // Non-retweet composites are cached under cacheID and reused for later
                    // statuses. A cached image is never disposed.
                    if (!isRetweet)
                    {
                        UserAvatars.Add(cacheID, img);
                    }
                }
            }
            else
            {
                // Plain avatars are cached by URL. A null result is cached as well, and then the
                // URL overload of Notification below lets Growl fetch the image itself.
                string cacheImg = userImage;
                if (UserAvatars.ContainsKey(cacheImg))
                {
                    img = UserAvatars[cacheImg];
                }
                else
                {
                    img = TwitterInfo.GetProfileImage();
                    UserAvatars.Add(cacheImg, img);
                }
            }

            Notification n;
            if (img != null)
            {
                n = new Notification("Trowl", notifyName, uniqueid.ToString(), account, tweet, img, false, Priority.Normal, null);

                // Retweet composites are not cached, so they are released once the notification
                // has been built from them.
                if (isRetweet) img.Dispose();
            }
            else
            {
                n = new Notification("Trowl", notifyName, uniqueid.ToString(), account, tweet, userImage, false, Priority.Normal, null);
            }

            // UNIQUEID holds the status's own TweetID, while the notification ID holds
            // OriginalTweetID. Dispatch compares UNIQUEID against tweet-marker positions and reads
            // SOURCEACCOUNT and REPLYACCOUNT to pick the mentions or the timeline marker.
            n.CustomTextAttributes.Add("URLS", TwitterInfo.GetUrlXml());
            n.CustomTextAttributes.Add("HASHTAGS", TwitterInfo.GetHashtagXml());
            n.CustomTextAttributes.Add("MENTIONS", TwitterInfo.GetMentionXml());
            n.CustomTextAttributes.Add("MEDIA", TwitterInfo.GetMediaXml());


            n.CustomTextAttributes.Add("UNIQUEID", TwitterInfo.TweetID.ToString());
            n.CustomTextAttributes.Add("REPLYACCOUNT", TwitterInfo.InReplyTo);
            n.CustomTextAttributes.Add("REPLYID", TwitterInfo.InReplyToTweetID.ToString());
            n.CustomTextAttributes.Add("SOURCE", via);
            n.CustomTextAttributes.Add("RETWEETCOUNT", TwitterInfo.RetweetCount.ToString());
            n.CustomTextAttributes.Add("PLACE", TwitterInfo.PlaceName);
            n.CustomTextAttributes.Add("ACTUALTIME", TwitterInfo.StatusDate.ToString());
            n.CustomTextAttributes.Add("TIME", time);

            n.CustomTextAttributes.Add("SOURCEACCOUNT", TwitterInfo.SourceAccount);
            n.CustomTextAttributes.Add("TWEETACCOUNT", user);
            // Reply and DM actions are offered on every notification; retweet only when the status
            // is not a DM, and DMs are marked ISDM instead.
            n.CustomTextAttributes.Add("REPLY", "On");

            if (TwitterInfo.Type != "dm")
                n.CustomTextAttributes.Add("RETWEET", "On");
            else
                n.CustomTextAttributes.Add("ISDM", "Yes");

            n.CustomTextAttributes.Add("DMESSAGE", "On");
            return n;
        }

        /// <summary>
        /// Sends directly, without the queue or a callback context, so errors are not counted on
        /// screen. Error code examples: "001" and "002" for timeline polls, "101" and "102" for
        /// searches, "003" for stream errors.
        /// </summary>
        private void SendError(String ErrorTitle, String ErrorText, String ErrorCode)
        {
            Notification TrowlNotification = new Notification("Trowl", TrowlNotificationTypes.Error, ErrorCode, ErrorTitle, ErrorText, Properties.Resources.trowl, false, Priority.Normal, null);
            GrowlConnection.Notify(TrowlNotification);
        }

        // This is the primary method of pulling the timeline and determining which tweets to send with Growl
        public List<UserStatus> GetUserTimeLine()
        {
            // Runs on the UI thread at login and unsilence, and on the timer thread during
            // polling. Only the Visible branches touch lblStatus; the form is hidden whenever the
            // timer runs.
            List<UserStatus> resultStatus = new List<UserStatus>();
            // Keys are the username plus "LTI", "LMI" or "LDI", as in "meLTI". Two accounts with
            // the same username would make Add throw ArgumentException.
            Dictionary<String, Int64> newIdCutoffs = new Dictionary<String, Int64>();
            foreach (TrowlTwitterAccount ta in TwitterAccounts)
            {
                List<UserStatus> thisTurnResultsStatus = new List<UserStatus>();

                if (Visible)
                {
                    lblStatus.Text = "@" + ta.Username + ": Verifying. . . 0%";
                    Application.DoEvents();
                    user thisUser = ta.GetUserDetailsJson();

                    if (thisUser != null)
                    {
                        Int64 userId = Convert.ToInt64(thisUser.id);
                        String userName = thisUser.screen_name;
                        String avatarUrl = thisUser.profile_image_url;

                        // The name, ID and avatar are refreshed from Twitter. The username is
                        // fixed before the cutoff keys are built, and the final loop uses the same
                        // names.
                        if (ta.Username != userName) ta.Username = userName;
                        if (ta.AccountId != userId) ta.AccountId = userId;
                        // The avatar is downloaded again when its URL changed or the cached file
                        // is missing. It is saved as accountId.png, the file GetAccountAvatar and
                        // PopulateAvatarPictures read.
                        if (ta.AvatarUrl != avatarUrl || !File.Exists(Path.Combine(LocalAppDataLocation, "ImageCache", ta.AccountId + ".png")))
                        {
                            ta.AvatarUrl = avatarUrl;
                            if (ta.AccountId > 0 && ta.AvatarUrl != String.Empty)
                            {
                                Bitmap remoteImage = TwitterAccount.RetrieveRemoteImage(ta.AvatarUrl);
                                remoteImage.Save(Path.Combine(LocalAppDataLocation, "ImageCache", ta.AccountId + ".png"));
                                remoteImage.Dispose();
                            }
                        }
                    }
                }

                // The DM cutoff starts at the stored value, so it changes only if DMs are fetched
                // below.
                newIdCutoffs.Add(ta.Username + "LDI", ta.LatestDmId);

                // Dispatch and the Growl callback index this dictionary directly, so each polled
                // account gets an entry even when the tweet marker is not used.
                if (!TweetMarkerMark.ContainsKey(ta.Username) || TweetMarkerMark[ta.Username] == null)
                {
                    TweetMarkerMark[ta.Username] = new Dictionary<string, long>();
                }

                // With the tweet marker on, a positive marker position becomes the starting cutoff
                // even without a fetch. Marker 500 and stored ID 300 give a stored ID of 500 at
                // the end.
                Int64 tm = 0, mm = 0;
                if (ta.UseTweetMarker)
                {
                    tm = ta.GetIdFromTweetMarker("timeline");
                    mm = ta.GetIdFromTweetMarker("mentions");
                    TweetMarkerMark[ta.Username]["timeline"] = tm;
                    TweetMarkerMark[ta.Username]["mentions"] = mm;
                    Console.WriteLine("Using TweetMarker, starting with: " + tm);
                }
                else
                {
                    TweetMarkerMark[ta.Username]["timeline"] = 0;
                    TweetMarkerMark[ta.Username]["mentions"] = 0;
                }

                newIdCutoffs.Add(ta.Username + "LTI", (tm > 0 ? tm : ta.LatestTweetId));
                newIdCutoffs.Add(ta.Username + "LMI", (mm > 0 ? mm : ta.LatestMentionId));

                // When a stream is active and the window is hidden, the stream delivers new
                // statuses, so REST timelines are pulled only at login, for accounts without a
                // stream, or right after unsilencing.
                if (Visible || !ta.IsStreamActive || RecentlyUnsilenced) // Only pull timeline if we have to
                {
                    if (Visible)
                    {
                        lblStatus.Text = "@" + ta.Username + ": Getting Timeline. . . 33%";
                        Application.DoEvents();
                    }
                    // Max() picks the greatest status by UserStatus's own comparison, and its
                    // TweetID becomes the new cutoff. An empty result stores 1, so an account that
                    // has been fetched never keeps 0; miSettings_Click reads 0 as never started.
                    List<UserStatus> friendsTimeline = ta.GetFriendsTimeline(ta.LatestTweetId);
                    if (friendsTimeline != null)
                    {
                        if (friendsTimeline.Count() > 0)
                        {
                            UserStatus maxTimelineStatus = friendsTimeline.Max();

                            newIdCutoffs[ta.Username + "LTI"] = maxTimelineStatus.TweetID;
                        }
                        else
                        {
                            newIdCutoffs[ta.Username + "LTI"] = 1; // prevent 0 value
                        }

                        // Keeps timeline statuses whose author is in the account's friend list, so
                        // an empty friend list yields nothing. With OnlyRepliesToMe, replies are
                        // kept only when they answer this account; statuses that are not replies
                        // always pass.
                        thisTurnResultsStatus.AddRange(from u in friendsTimeline
                                                       from name in ta.Friends
                                                       where (u.Status != string.Empty && u.UserName == name) && (!ta.OnlyRepliesToMe || u.InReplyTo == String.Empty || u.InReplyTo == ta.Username)
                                                       select u);
                    }

                    if (ta.ShowAllReplies)
                    {
                        List<UserStatus> mentions = ta.GetAllMentions(ta.LatestMentionId);
                        if (Visible)
                        {
                            lblStatus.Text = "@" + ta.Username + ": Getting Timeline. . . 66%";
                            Application.DoEvents();
                        }
                        if (mentions != null)
                        {
                            // Mentions are added only when a mention cutoff already existed, so
                            // the first run records a starting point without notifying every old
                            // mention. DMs and lists follow the same rule.
                            if (ta.LatestMentionId > 0)
                            {
                                thisTurnResultsStatus = thisTurnResultsStatus.Union(mentions, new UserStatusComparer()).ToList();
                            }

                            if (mentions.Count() > 0)
                            {
                                UserStatus maxTimelineStatus = mentions.Max();
                                newIdCutoffs[ta.Username + "LMI"] = maxTimelineStatus.TweetID;
                            }
                            else
                            {
                                newIdCutoffs[ta.Username + "LMI"] = 1; // prevent 0 value
                            }
                        }
                    }

                    // DMs are fetched when either flag is set, so DM commands work even when DMs
                    // are not shown. They are added as notifications only when ShowAllDms is on.
                    if (ta.ShowAllDms || ta.CheckForDMCommunication)
                    {
                        List<UserStatus> directMessages = ProcessDirectMessages(ta);
                        if (directMessages != null)
                        {
                            if (ta.LatestDmId > 0 && ta.ShowAllDms)
                            {
                                thisTurnResultsStatus.AddRange(directMessages);
                            }

                            if (directMessages.Count() > 0)
                            {
                                UserStatus maxTimelineStatus = directMessages.Max();
                                newIdCutoffs[ta.Username + "LDI"] = maxTimelineStatus.TweetID;
                            }
                            else
                            {
                                newIdCutoffs[ta.Username + "LDI"] = 1; // prevent 0 value
                            }
                        }
                    }
                }

                // Check to see if we need to get twitter lists
                thisTurnResultsStatus = thisTurnResultsStatus.Union(ProcessLists(ta), new UserStatusComparer()).ToList();


                if (thisTurnResultsStatus.Count > 0)
                {
                    // && binds tighter than ||. A hidden poll that is not catch-up always counts.
                    // The login pass counts only with ShowMissedTweets. A hidden catch-up after
                    // unsilencing needs ShowMissedTweets and ShowMissedTweetsUnsilence.
                    if (!Visible && !RecentlyUnsilenced || (Visible && ta.ShowMissedTweets) || (!Visible && ta.ShowMissedTweets && ta.ShowMissedTweetsUnsilence && RecentlyUnsilenced))
                    {
                        if (Visible || RecentlyUnsilenced) // check to see if this is the first time we've checked, then turn off at the end
                        {
                            // In login or catch-up passes this can narrow the results to replies
                            // to the account or texts with "@account", matched case-insensitively:
                            // "thanks @Me" is kept for account "me".
                            if (ta.ShowOnlyMissedMentions)
                            {
                                // Only get missed mentions (must be a reply or contain tweeter's name with '@')
                                resultStatus.AddRange(from tweet in thisTurnResultsStatus
                                                      where tweet.InReplyTo == tweet.SourceAccount ||
                                                      tweet.Status.ToLower().Contains("@" + tweet.SourceAccount.ToLower())
                                                      select tweet);
                            }
                            else
                            {
                                resultStatus.AddRange(thisTurnResultsStatus);
                            }
                        }
                        else
                        {
                            resultStatus.AddRange(thisTurnResultsStatus);
                        }
                    }
                }
            }

            // For all accounts, update their latest tweet ID
            foreach (TrowlTwitterAccount ta in TwitterAccounts)
            {
                // Stored IDs only ever go up. A cutoff of 1 or a marker value lower than the
                // stored ID leaves the stored ID as it is.
                if (newIdCutoffs[ta.Username + "LTI"] > ta.LatestTweetId)
                    ta.LatestTweetId = newIdCutoffs[ta.Username + "LTI"];
                if (newIdCutoffs[ta.Username + "LMI"] > ta.LatestMentionId)
                    ta.LatestMentionId = newIdCutoffs[ta.Username + "LMI"];
                if (newIdCutoffs[ta.Username + "LDI"] > ta.LatestDmId)
                    ta.LatestDmId = newIdCutoffs[ta.Username + "LDI"];
            }

            // Saved after every poll, so a restart resumes from the new IDs rather than notifying
            // the same statuses again.
            SaveAccountSettings();

            // Cleared only when the whole pass completes; if an exception escapes, the flag stays
            // set for the next pass.
            RecentlyUnsilenced = false;

            return resultStatus;
        }

        /// <summary>
        /// Single-account version used after a stream error. It always fetches, and it skips the
        /// user check, the marker seeding, lists and missed-tweet filtering. A key in newIdCutoffs
        /// exists only when that fetch returned a list, so the caller checks ContainsKey before
        /// reading.
        /// </summary>
        private List<UserStatus> GetUserTimeLine(TrowlTwitterAccount ta, out Dictionary<String, Int64> newIdCutoffs)
        {
            List<UserStatus> resultStatus = new List<UserStatus>();

            newIdCutoffs = new Dictionary<String, Int64>();

            if (Visible)
            {
                lblStatus.Text = "@" + ta.Username + ": Getting Timeline. . . 33%";
                Application.DoEvents();
            }
            List<UserStatus> friendsTimeline = ta.GetFriendsTimeline(ta.LatestTweetId);
            if (friendsTimeline != null)
            {
                if (friendsTimeline.Count() > 0)
                {
                    UserStatus maxTimelineStatus = friendsTimeline.Max();

                    newIdCutoffs["LTI"] = maxTimelineStatus.TweetID;
                }
                else
                {
                    newIdCutoffs["LTI"] = 1; // prevent 0 value
                }

                resultStatus.AddRange(from u in friendsTimeline
                                      from name in ta.Friends
                                      where (u.Status != string.Empty && u.UserName == name) && (!ta.OnlyRepliesToMe || u.InReplyTo == String.Empty || u.InReplyTo == ta.Username)
                                      select u);
            }

            if (ta.ShowAllReplies)
            {
                List<UserStatus> mentions = ta.GetAllMentions(ta.LatestMentionId);
                if (Visible)
                {
                    lblStatus.Text = "@" + ta.Username + ": Getting Timeline. . . 66%";
                    Application.DoEvents();
                }
                if (mentions != null)
                {
                    if (ta.LatestMentionId > 0)
                    {
                        resultStatus = resultStatus.Union(mentions, new UserStatusComparer()).ToList();
                    }

                    if (mentions.Count() > 0)
                    {
                        UserStatus maxTimelineStatus = mentions.Max();
                        newIdCutoffs["LMI"] = maxTimelineStatus.TweetID;
                    }
                    else
                    {
                        newIdCutoffs["LMI"] = 1; // prevent 0 value
                    }
                }
            }

            if (ta.ShowAllDms || ta.CheckForDMCommunication)
            {
                List<UserStatus> directMessages = ProcessDirectMessages(ta);
                if (directMessages != null)
                {
                    if (ta.LatestDmId > 0 && ta.ShowAllDms)
                    {
                        resultStatus.AddRange(directMessages);
                    }

                    if (directMessages.Count() > 0)
                    {
                        UserStatus maxTimelineStatus = directMessages.Max();
                        newIdCutoffs["LDI"] = maxTimelineStatus.TweetID;
                    }
                    else
                    {
                        newIdCutoffs["LDI"] = 1; // prevent 0 value
                    }
                }
            }

            return resultStatus;
        }

        // Process Twitter lists and dig for statuses
        private List<UserStatus> ProcessLists(TrowlTwitterAccount ta)
        {
            List<UserStatus> resultStatus = new List<UserStatus>();
            Dictionary<TwitterList, Int64> newListIdCutoffs = new Dictionary<TwitterList, Int64>();

            foreach (TwitterList tl in ta.Lists)
            {
                List<UserStatus> listTimeline = ta.GetListStatuses(tl);
                if (listTimeline != null)
                {
                    List<UserStatus> listStatuses = GetStatusParseQuery(listTimeline, ta);
                    if (listStatuses.Count() > 0)
                    {
                        if (tl.LastTweetId > 0)
                        {
                            resultStatus = resultStatus.Union(listStatuses, new UserStatusComparer()).ToList();
                        }

                        UserStatus maxListStatus = listStatuses.Max();
                        newListIdCutoffs.Add(tl, maxListStatus.TweetID);
                    }
                    else if (tl.LastTweetId == 0)
                    {
                        newListIdCutoffs.Add(tl, 1);
                    }
                }
            }

            foreach (TwitterList tl in newListIdCutoffs.Keys)
            {
                tl.LastTweetId = newListIdCutoffs[tl];
            }

            return resultStatus;
        }

        /// <summary>
        /// Same status filter as the timeline query, without the friend check, because list members
        /// are chosen by the list itself.
        /// </summary>
        private List<UserStatus> GetStatusParseQuery(List<UserStatus> statuses, TrowlTwitterAccount ta)
        {
            List<UserStatus> resultStatus = new List<UserStatus>();
            resultStatus.AddRange(from u in statuses
                                  where u.Status != string.Empty && (!ta.OnlyRepliesToMe || u.InReplyTo == String.Empty || u.InReplyTo == ta.Username)
                                  select u);
            return resultStatus;
        }

        // Get direct messages and process communication direct messages
        private List<UserStatus> ProcessDirectMessages(TrowlTwitterAccount ta)
        {
            List<UserStatus> directMessages = ta.GetDms(ta.LatestDmId);
            if (Visible)
            {
                lblStatus.Text = "@" + ta.Username + ": Getting Timeline. . . 99%";
                Application.DoEvents();
            }
            if (directMessages != null)
            {
                List<UserStatus> filtered = new List<UserStatus>();
                foreach (UserStatus dm in directMessages)
                {
                    bool isCommand = false;
                    if (!isCommand && ta.CheckForDMCommunication && dm.UserName == ta.Username)
                    {
                        isCommand = CheckAndProcessDm(dm);

                        if (isCommand)
                        {
                            try
                            {
                                ta.DeleteDirectMessage(dm.TweetID);
                            }
                            catch (System.Net.WebException)
                            { }
                        }
                    }

                    if (!isCommand)
                        filtered.Add(dm);
                }

                return filtered;
            }
            return null;
        }

        private bool CheckAndProcessDm(UserStatus t)
        {
            bool result = false;
            if (t.Status.ToLower().StartsWith("@trowl"))
            {
                if (t.Status.ToLower().Contains("silence on"))
                {
                    SetSilenceStatusCallback d = new SetSilenceStatusCallback(SetSilenceStatus);
                    this.Invoke(d, new object[] { true });
                    result = true;
                }
                else if (t.Status.ToLower().Contains("silence off"))
                {
                    SetSilenceStatusCallback d = new SetSilenceStatusCallback(SetSilenceStatus);
                    this.Invoke(d, new object[] { false });
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Setting Checked raises miSilent_CheckedChanged, which does the unsilence catch-up; every
        /// path that changes silence goes through it.
        /// </summary>
        private void SetSilenceStatus(bool silent)
        {
            miSilent.Checked = silent;
        }

        private void SendNotification(Notification n, String notificationType)
        {
            // The callback context makes Growl report back to growl_NotificationCallback, which
            // finds the TweetsNotified entry by the notification ID. Only the search count is raised
            // here; the tweet count is raised by the dispatch loop once Growl acknowledges.
            CallbackContext cc = new CallbackContext("string", n.ID);
            GrowlConnection.Notify(n, cc);

            // Search results are counted as soon as they are sent, because no acknowledgement is
            // awaited for them.
            if (notificationType == TrowlNotificationTypes.SearchTweet)
                SearchNotificationsOnScreen++;
        }

        /// <summary>
        /// Body of the dispatch thread: one pass over both queues, then it ends. Tweets are sent
        /// one at a time, each waiting up to 10 s for Growl's OK. Search results are sent without
        /// waiting. ThreadAbortException from logoff is caught and logged.
        /// </summary>
        private void bwSendPendingNotifications()
        {
            try
            {
                // Sends when idle detection is off, when the user was active within the last 600
                // s, or when no tweet notification is on screen. With idle detection on, 900 s
                // idle and 2 notifications showing, nothing is sent and the cap is reset.
                if (!Properties.Settings.Default.use_idle || GetLastInputTime() <= 600 || TweetNotificationsOnScreen == 0)
                {
                    if (TweetNotificationQueue.Count > 0)
                    {
                        if (CURRENT_MAX_NOTIFICATIONS == 0)
                        {
                            // The cap is chosen once per batch: 10 queued tweets use the large cap
                            // and 3 use the regular one, until the queue empties and the cap
                            // returns to 0.
                            if (TweetNotificationQueue.Count >= 7)
                                CURRENT_MAX_NOTIFICATIONS = MAX_QUEUE_NOTIFICATION_LIMIT;
                            else
                                CURRENT_MAX_NOTIFICATIONS = NOTIFICATION_LIMIT;
                        }
                        Int32 numAvailable = CURRENT_MAX_NOTIFICATIONS - TweetNotificationsOnScreen;

                        if (numAvailable > 0)
                        {
                            // The on-screen count rises only on acknowledgement, so skipped or
                            // dropped notifications do not use up the cap.
                            while (TweetNotificationsOnScreen < CURRENT_MAX_NOTIFICATIONS && TweetNotificationQueue.Count > 0)
                            {
                                lock (TweetNotificationQueue)
                                {
                                    Notification tweetNotify = (Notification)TweetNotificationQueue.Dequeue();
                                    String account = tweetNotify.CustomTextAttributes["SOURCEACCOUNT"];
                                    Int64 uniqueID = Convert.ToInt64(tweetNotify.CustomTextAttributes["UNIQUEID"]);
                                    Int64 latestId = 0;

                                    // Picks the marker to compare with: "timeline" by default,
                                    // "mentions" when the tweet replies to the source account or
                                    // its text contains "@account", matched case-sensitively here.
                                    // Tweets with no source account compare with 0 and always
                                    // pass. TweetMarkerMark must hold the account, or the lookup
                                    // throws.
                                    if (account != String.Empty)
                                    {
                                        latestId = TweetMarkerMark[account]["timeline"];
                                        if ((tweetNotify.CustomTextAttributes["SOURCEACCOUNT"] == tweetNotify.CustomTextAttributes["REPLYACCOUNT"]) || tweetNotify.Text.Contains("@" + tweetNotify.CustomTextAttributes["SOURCEACCOUNT"]))
                                            latestId = TweetMarkerMark[account]["mentions"];
                                    }

                                    // Notifications for deleted tweets, or tweets older than the
                                    // marker position, are dropped without being sent.
                                    if (!TweetsBlacklisted.Contains(Convert.ToInt64(tweetNotify.ID)) && uniqueID >= latestId)
                                    {
                                        // Check to see if the notification was already sent to this client
                                        bool alreadySent = false;
                                        // Resends until Growl answers with an OK or the entry
                                        // leaves TweetsNotified, which happens when a callback has
                                        // already arrived for it. Monitor.Wait returns true when
                                        // growl_OKResponse pulses. On a timeout with Growl not
                                        // running locally, the tweet is given up without counting
                                        // it; with Growl running, it is sent again.
                                        while (!alreadySent && TweetsNotified.ContainsKey(Convert.ToInt64(tweetNotify.ID)))
                                        {
                                            SendNotification(tweetNotify, TrowlNotificationTypes.NewTweet);

                                            alreadySent = Monitor.Wait(TweetNotificationQueue, 10000);

                                            if (alreadySent)
                                            {
                                                Interlocked.Increment(ref TweetNotificationsOnScreen);
                                            }
                                            else
                                            {
                                                if (!Growl.Connector.GrowlConnector.IsGrowlRunningLocally())
                                                    alreadySent = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Get the search notifications
                    Int32 numAvailableSearch = Properties.Settings.Default.concurrent_notifications_search - SearchNotificationsOnScreen;
                    // Fills the free search slots: with a cap of 3 and 1 on screen, two results go
                    // out about 250 ms apart.
                    if (numAvailableSearch > 0 && SearchNotificationQueue.Count > 0)
                    {
                        for (int i = 0; i < numAvailableSearch && SearchNotificationQueue.Count > 0; i++)
                        {
                            if (i > 0)
                                Thread.Sleep(250); // Make search notifications appear somewhat separated, but they all land at nearly the same second intervals

                            Notification n = SearchNotificationQueue.Dequeue();
                            SendNotification(n, TrowlNotificationTypes.SearchTweet);
                        }
                    }
                }
                else
                {
                    // While the user is idle with notifications showing, the cap is cleared, so
                    // the next batch picks it again from the queue length at that time.
                    CURRENT_MAX_NOTIFICATIONS = 0;
                }

                if (TweetNotificationQueue.Count == 0)
                {
                    CURRENT_MAX_NOTIFICATIONS = 0;
                }
            }
            catch (ThreadAbortException tae)
            {
                WriteToLog("Aborting notification dispatch due to Trowl exit. (" + tae.Message + ")");
            }
        }

        /// <summary>
        /// Starts one dispatch pass if none is running, and does nothing while silenced. Anything
        /// queued during a running pass waits for the next call: a callback, a tick, a streamed
        /// status or unsilencing.
        /// </summary>
        private void SendPendingNotifications()
        {
            if (!miSilent.Checked)
            {
                if (tNotificationDispatch == null || !tNotificationDispatch.IsAlive)
                {
                    tNotificationDispatch = new Thread(bwSendPendingNotifications);
                    tNotificationDispatch.Start();
                }
            }
        }

        #endregion

        #region Save/Restore Settings
        // Read friend list
        private List<string> ReadFriendList()
        {
            List<string> friends = new List<string>();
            if (Properties.Settings.Default.friend_list != "")
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(Properties.Settings.Default.friend_list);
                XmlElement root = xmlDoc.DocumentElement;

                foreach (XmlElement friend in root.ChildNodes)
                {
                    friends.Add(friend.InnerText);
                }
            }
            return friends;
        }

        // Save account settings
        private void SaveAccountSettings()
        {
            string xml = "<accounts>";
            foreach (TrowlTwitterAccount account in TwitterAccounts)
            {
                xml += account.GenerateXml();
            }
            xml += "</accounts>";

            // The stream handlers of several accounts save on their own threads; two Saves at once
            // leave the settings file empty.
            lock (Properties.Settings.Default)
            {
                Properties.Settings.Default.account_data = xml;
                Properties.Settings.Default.Save();
            }
        }

        // Read account settings
        private List<TrowlTwitterAccount> ReadAccountSettings()
        {
            List<TrowlTwitterAccount> twitterAccounts = new List<TrowlTwitterAccount>();
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;

            try
            {
                xmlDoc.LoadXml(Properties.Settings.Default.account_data);
                XmlElement root = xmlDoc.DocumentElement;

                foreach (XmlElement account in root.ChildNodes)
                {
                    string username = String.Empty;
                    string token = String.Empty;
                    string tokenSecret = String.Empty;
                    string avatarUrl = String.Empty;
                    Int64 accountId = 0,
                          latestTweetId = 0,
                          latestMentionId = 0,
                          latestDmId = 0;
                    bool showAllReplies = false,
                         showNonfollowerReplies = false,
                         onlyRepliesToMe = false,
                         showAllDms = false,
                         showMissedTweets = false,
                         showOnlyMissedMentions = false,
                         useTweetMarker = false,
                         showMissedTweetsUnsilence = false,
                         checkForDMCommunication = false,
                         showSelfRetweets = true;

                    List<string> includedFriends = new List<string>();
                    List<string> otherUsers = new List<string>();
                    List<TwitterList> includedLists = new List<TwitterList>();
                    List<Int64> friendIds = new List<long>();

                    username = account.GetAttribute("username");

                    foreach (XmlElement accountNode in account.ChildNodes)
                    {
                        if (accountNode.Name == "Token")
                        {
                            token = accountNode.InnerText;
                        }
                        else if (accountNode.Name == "TokenSecret")
                        {
                            // Stored encrypted by GenerateXml's counterpart and decrypted here; a
                            // decryption failure ends parsing through the catch below.
                            tokenSecret = EncDec.Decrypt(accountNode.InnerText, "SECRET_KEY_HERE_");
                        }
                        else if (accountNode.Name == "Id")
                        {
                            accountId = Convert.ToInt64(accountNode.InnerText);
                        }
                        else if (accountNode.Name == "Avatar")
                        {
                            avatarUrl = accountNode.InnerText;
                        }
                        else if (accountNode.Name == "LatestTweetId")
                        {
                            latestTweetId = Convert.ToInt64(accountNode.InnerText);
                        }
                        else if (accountNode.Name == "LatestMentionId")
                        {
                            latestMentionId = Convert.ToInt64(accountNode.InnerText);
                        }
                        else if (accountNode.Name == "LatestDmId")
                        {
                            latestDmId = Convert.ToInt64(accountNode.InnerText);
                        }
                        else if (accountNode.Name == "ShowAllReplies")
                        {
                            if (accountNode.InnerText == "True")
                                showAllReplies = true;
                        }
                        else if (accountNode.Name == "ShowNonfollowerReplies")
                        {
                            if (accountNode.InnerText == "True")
                                showNonfollowerReplies = true;
                        }
                        else if (accountNode.Name == "OnlyRepliesToMe")
                        {
                            if (accountNode.InnerText == "True")
                                onlyRepliesToMe = true;
                        }
                        else if (accountNode.Name == "ShowAllDms")
                        {
                            if (accountNode.InnerText == "True")
                                showAllDms = true;
                        }
                        else if (accountNode.Name == "ShowMissedTweets")
                        {
                            if (accountNode.InnerText == "True")
                                showMissedTweets = true;
                        }
                        else if (accountNode.Name == "ShowOnlyMissedMentions")
                        {
                            if (accountNode.InnerText == "True")
                                showOnlyMissedMentions = true;
                        }
                        else if (accountNode.Name == "UseTweetMarker")
                        {
                            if (accountNode.InnerText == "True")
                                useTweetMarker = true;
                        }
                        else if (accountNode.Name == "ShowMissedTweetsUnsilence")
                        {
                            if (accountNode.InnerText == "True")
                                showMissedTweetsUnsilence = true;
                        }
                        else if (accountNode.Name == "CheckForDMCommunication")
                        {
                            if (accountNode.InnerText == "True")
                                checkForDMCommunication = true;
                        }
                        else if (accountNode.Name == "ShowRetweets")
                        {
                            if (accountNode.InnerText == "False")
                                showSelfRetweets = false;
                        }
                        else if (accountNode.Name == "FriendList")
                        {
                            foreach (XmlElement friendNode in accountNode.ChildNodes)
                            {
                                if (friendNode.Name == "friend")
                                {
                                    includedFriends.Add(friendNode.InnerText);
                                }
                            }
                        }
                        else if (accountNode.Name == "FriendIds")
                        {
                            foreach (XmlElement friendNode in accountNode.ChildNodes)
                            {
                                if (friendNode.Name == "FriendId")
                                {
                                    friendIds.Add(Convert.ToInt64(friendNode.InnerText));
                                }
                            }
                        }
                        else if (accountNode.Name == "OtherUserList")
                        {
                            foreach (XmlElement userNode in accountNode.ChildNodes)
                            {
                                if (userNode.Name == "user")
                                {
                                    otherUsers.Add(userNode.InnerText);
                                }
                            }
                        }
                        else if (accountNode.Name == "ListsList")
                        {
                            foreach (XmlElement listNode in accountNode.ChildNodes)
                            {
                                if (listNode.Name == "List")
                                {
                                    Int64 id = 0, lastid = 0;
                                    string name = string.Empty, fullname = string.Empty, description = string.Empty, listAccount = string.Empty;
                                    foreach (XmlElement value in listNode.ChildNodes)
                                    {
                                        if (value.Name == "Id")
                                        {
                                            id = Convert.ToInt64(value.InnerText);
                                        }
                                        else if (value.Name == "Name")
                                        {
                                            name = HttpUtility.HtmlDecode(value.InnerText);
                                        }
                                        else if (value.Name == "FullName")
                                        {
                                            fullname = value.InnerText;
                                        }
                                        else if (value.Name == "Description")
                                        {
                                            description = HttpUtility.HtmlDecode(value.InnerText);
                                        }
                                        else if (value.Name == "Account")
                                        {
                                            listAccount = value.InnerText;
                                        }
                                        else if (value.Name == "LastTweetId")
                                        {
                                            lastid = Convert.ToInt64(value.InnerText);
                                        }
                                    }

                                    // A list is kept only with a positive ID, a full name and an
                                    // owning account; other entries are skipped without error.
                                    if (id > 0 && fullname != string.Empty && listAccount != string.Empty)
                                    {
                                        TwitterList tl = new TwitterList(id, name, fullname, description, listAccount, lastid);
                                        includedLists.Add(tl);
                                    }
                                }
                            }
                        }
                    }

                    if (username != String.Empty && token != String.Empty && tokenSecret != String.Empty)
                    {
                        // Parameter order: connection, username, ID, avatar, the three latest IDs,
                        // then ShowAllReplies, OnlyRepliesToMe, ShowAllDms, ShowMissedTweets,
                        // ShowOnlyMissedMentions, UseTweetMarker, ShowMissedTweetsUnsilence,
                        // ShowRetweets, CheckForDMCommunication, ShowNonfollowerReplies. The other
                        // constructor calls in this file follow it positionally.
                        TrowlTwitterAccount TwitterAccount = new TrowlTwitterAccount(new TwitterConnection() { Token = token, TokenSecret = tokenSecret },
                                                                                    username, accountId, avatarUrl, latestTweetId, latestMentionId, latestDmId,
                                                                                    showAllReplies, onlyRepliesToMe, showAllDms, showMissedTweets, showOnlyMissedMentions,
                                                                                    useTweetMarker, showMissedTweetsUnsilence, showSelfRetweets, checkForDMCommunication, showNonfollowerReplies);
                        TwitterAccount.AddFriends(includedFriends);
                        TwitterAccount.AddOtherUsers(otherUsers);
                        TwitterAccount.AddLists(includedLists);
                        TwitterAccount.AddFriendIds(friendIds);

                        twitterAccounts.Add(TwitterAccount);
                    }
                }
            }
            catch
            {
                MessageBox.Show("There was a problem reading the account configuration.\nYou will need to re-configure your account(s).", "Configuration File Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return twitterAccounts;
        }

        // Save Search queries
        private static void SaveSearchSettings()
        {
            string search_xml = "<searches>";
            foreach (TwitterSearchQuery tsq in TwitterSearches)
            {
                search_xml += "<search lastid='" + tsq.LastId + "'>" + HttpUtility.UrlEncode(tsq.QueryString) + "</search>";
            }
            search_xml += "</searches>";
            Properties.Settings.Default.searches = search_xml;
            Properties.Settings.Default.Save();
        }

        // Read search queries
        private List<TwitterSearchQuery> ReadSearchSettings()
        {
            List<TwitterSearchQuery> resultSearchQuery = new List<TwitterSearchQuery>();
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            string searches = Properties.Settings.Default.searches;
            if (searches != String.Empty)
            {
                try
                {
                    xmlDoc.LoadXml(searches);
                    XmlElement root = xmlDoc.DocumentElement;

                    foreach (XmlElement search in root.ChildNodes)
                    {
                        if (search.Name == "search")
                        {
                            Int64 lastId = Convert.ToInt64(search.Attributes["lastid"].Value);
                            string query = HttpUtility.UrlDecode(search.InnerText);
                            resultSearchQuery.Add(new TwitterSearchQuery(query, lastId));
                        }
                    }
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show("ERROR: Could not parse Twitter Search settings.", "XML Parse Error", MessageBoxButtons.OKCancel);
                }
            }
            return resultSearchQuery;
        }

        /// <summary>
        /// Restores known settings from the flat backup file. Text values are HTML-decoded, and
        /// flags go through Convert.ToBoolean, which accepts "True" or "False" in any case. The
        /// backup name force_interval maps to force_tweet_interval. Save runs only after all
        /// elements parse; on an error, values already assigned stay in memory for this session
        /// without being saved.
        /// </summary>
        private void ReadSettingsBackup()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.Load(LocalAppDataLocation + @"\settings_backup.txt");
                XmlElement root = xmlDoc.DocumentElement;

                foreach (XmlElement setting in root.ChildNodes)
                {
                    if (setting.Name == "autologin")
                        Properties.Settings.Default.autologin = Convert.ToBoolean(setting.InnerText);
                    else if (setting.Name == "check_interval")
                        Properties.Settings.Default.check_interval = Convert.ToInt32(setting.InnerText);
                    else if (setting.Name == "auto_checkupdates")
                        Properties.Settings.Default.auto_checkupdates = Convert.ToBoolean(setting.InnerText);

                    else if (setting.Name == "account_data")
                        Properties.Settings.Default.account_data = HttpUtility.HtmlDecode(setting.InnerText);
                    else if (setting.Name == "show_source_account_name")
                        Properties.Settings.Default.show_source_account_name = Convert.ToBoolean(setting.InnerText);
                    else if (setting.Name == "show_source_account_image")
                        Properties.Settings.Default.show_source_account_image = Convert.ToBoolean(setting.InnerText);
                    else if (setting.Name == "last_account_used")
                        Properties.Settings.Default.last_account_used = HttpUtility.HtmlDecode(setting.InnerText);
                    else if (setting.Name == "shorten_urls")
                        Properties.Settings.Default.shorten_urls = Convert.ToBoolean(setting.InnerText);
                    else if (setting.Name == "concurrent_notifications")
                        Properties.Settings.Default.concurrent_notifications = Convert.ToInt32(setting.InnerText);
                    else if (setting.Name == "concurrent_notifications_search")
                        Properties.Settings.Default.concurrent_notifications_search = Convert.ToInt32(setting.InnerText);
                    else if (setting.Name == "always_check_tweets")
                        Properties.Settings.Default.always_check_tweets = Convert.ToBoolean(setting.InnerText);
                    else if (setting.Name == "searches")
                        Properties.Settings.Default.searches = HttpUtility.HtmlDecode(setting.InnerText);
                    else if (setting.Name == "multi_account_new_tweet")
                        Properties.Settings.Default.multi_account_new_tweet = Convert.ToBoolean(setting.InnerText);

                    else if (setting.Name == "auto_silence")
                        Properties.Settings.Default.auto_silence = Convert.ToBoolean(setting.InnerText);

                    else if (setting.Name == "hotkey_keys")
                        Properties.Settings.Default.hotkey_keys = HttpUtility.HtmlDecode(setting.InnerText);
                    else if (setting.Name == "use_hotkey")
                        Properties.Settings.Default.use_hotkey = Convert.ToBoolean(setting.InnerText);
                    else if (setting.Name == "use_idle")
                        Properties.Settings.Default.use_idle = Convert.ToBoolean(setting.InnerText);

                    else if (setting.Name == "force_interval")
                        Properties.Settings.Default.force_tweet_interval = Convert.ToBoolean(setting.InnerText);

                    // Tweet spam blocking
                    else if (setting.Name == "flag_spam")
                        Properties.Settings.Default.flag_spam = Convert.ToBoolean(setting.InnerText);
                    else if (setting.Name == "report_zerozero")
                        Properties.Settings.Default.report_zerozero = Convert.ToBoolean(setting.InnerText);
                }

                Properties.Settings.Default.Save();
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("ERROR: Could not parse settings backup file.", "XML Parse Error", MessageBoxButtons.OKCancel);
            }
        }
        #endregion

        #region Hotkey Methods
        /// <summary>
        /// Parses hotkey XML: each &lt;modifier&gt; names Control, Alt or Shift, and
        /// &lt;trigger&gt; holds the integer Keys value. For example, Control, Shift and trigger 84
        /// give Control, Shift and Keys.T. Malformed XML or a non-numeric trigger throws to the
        /// caller.
        /// </summary>
        public static List<Keys> ReadHotKey(string hotkeyXml)
        {
            List<Keys> keys = new List<Keys>();
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(hotkeyXml);
            XmlElement root = xmlDoc.DocumentElement;

            foreach (XmlElement hotkey in root.ChildNodes)
            {
                if (hotkey.Name == "modifier")
                {
                    if (hotkey.InnerText == "Control")
                        keys.Add(Keys.Control);
                    else if (hotkey.InnerText == "Alt")
                        keys.Add(Keys.Alt);
                    else if (hotkey.InnerText == "Shift")
                        keys.Add(Keys.Shift);
                }
                else if (hotkey.Name == "trigger")
                {
                    keys.Add((Keys)Convert.ToInt32(hotkey.InnerText));
                }
            }

            return keys;
        }

        /// <summary>
        /// The current hotkey is released first so settings changes can re-register. With
        /// use_hotkey off, none remains. If more than one trigger key is listed, the last one
        /// becomes KeyCode. When GetCanRegister fails, the new object stays assigned but
        /// unregistered, and the next call skips Unregister because Registered is false.
        /// </summary>
        private void SetHotkey()
        {
            if (GlobalHotKey != null && GlobalHotKey.Registered)
            {
                GlobalHotKey.Unregister();
                GlobalHotKey.Pressed -= hotkeyTriggered;
            }

            if (Properties.Settings.Default.use_hotkey)
            {
                GlobalHotKey = new Hotkey();
                GlobalHotKey.Pressed += hotkeyTriggered;
                List<Keys> hotKeys = ReadHotKey(Properties.Settings.Default.hotkey_keys);

                foreach (Keys key in hotKeys)
                {
                    if (key == Keys.Control) GlobalHotKey.Control = true;
                    else if (key == Keys.Alt) GlobalHotKey.Alt = true;
                    else if (key == Keys.Shift) GlobalHotKey.Shift = true;
                    else GlobalHotKey.KeyCode = key;
                }

                if (!GlobalHotKey.GetCanRegister(this))
                {
                    WriteToLog("Could not register New Tweet global hot key!");
                    return;
                }
                try
                {
                    GlobalHotKey.Register(this);
                }
                catch
                {
                    WriteToLog("Could not register New Tweet global hot key! Exception thrown.");
                }
            }
        }

        /// <summary>
        /// Opens the tweet dialog only after login, when the form is hidden and the tray icon is
        /// showing. The key press is marked handled in every case.
        /// </summary>
        private void hotkeyTriggered(object sender, System.ComponentModel.HandledEventArgs e)
        {
            if (!this.Visible && notifyTrowl.Visible)
                miNewTweet_Click(this, new EventArgs());
            e.Handled = true;
        }
        #endregion

        #region Timer Events
        /// <summary>
        /// Runs on a pool thread at each interval. While silenced, only DM commands are read, so a
        /// "silence off" DM can still end the silence. Otherwise it polls timelines and searches,
        /// sorts by date and queues the results, applies the notification timeout, and starts
        /// dispatch if anything is waiting.
        /// </summary>
        private void tmrTwitterCheck_Tick(object source, System.Timers.ElapsedEventArgs e)
        {
            if (miSilent.Checked)
            {
                try
                {
                    foreach (TrowlTwitterAccount ta in TwitterAccounts)
                    {
                        if (ta.CheckForDMCommunication)
                            ProcessDirectMessages(ta);
                    }
                }
                catch (System.Net.WebException we)
                {
                    SendError("Communication Error", TwitterConnection.GetError(we), "001");
                }
                catch (System.Xml.XmlException)
                {
                    SendError("Unexpected Response", "Received an invalid response from Twitter.", "002");
                }
            }
            else
            {
                List<UserStatus> allUserResults = new List<UserStatus>();

                try
                {
                    allUserResults.AddRange(GetUserTimeLine());
                }
                catch (System.Net.WebException we)
                {
                    SendError("Communication Error", TwitterConnection.GetError(we), "001");
                }
                catch (System.Xml.XmlException)
                {
                    SendError("Unexpected Response", "Received an invalid response from Twitter.", "002");
                }

                if (allUserResults.Count > 0)
                {
                    allUserResults.Sort(UserStatus.CompareByDate);
                    AddStatusesToQueue(allUserResults, TrowlNotificationTypes.NewTweet);
                }
            }

            if (!miSilent.Checked)
            {
                List<UserStatus> allSearchResults = new List<UserStatus>();
                try
                {
                    foreach (TwitterSearchQuery tsq in TwitterSearches)
                    {
                        // Every search runs through the first account in the list; the last IDs
                        // are saved only when all of them succeed.
                        allSearchResults.AddRange(TwitterAccountList.First().GetTwitterSearchResults(tsq));
                    }
                    SaveSearchSettings();
                }
                catch (System.Net.WebException we)
                {
                    SendError("Communication Error", TwitterConnection.GetError(we), "101");
                }
                catch (System.Xml.XmlException)
                {
                    SendError("Unexpected Response", "Received an invalid response from Twitter.", "102");
                }

                if (allSearchResults.Count > 0)
                {
                    allSearchResults.Sort(UserStatus.CompareByDate);
                    AddStatusesToQueue(allSearchResults, TrowlNotificationTypes.SearchTweet);
                }
            }

            // After an hour with no callbacks while items were queued, each tick frees one slot.
            if (System.DateTime.Now >= NotificationTimeOut && TweetNotificationsOnScreen > 0)
            {
                Interlocked.Decrement(ref TweetNotificationsOnScreen);
                // reset the notification count so we can get all the notifications, we're clearly missing something
            }
            if (TweetNotificationQueue.Count > 0 || SearchNotificationQueue.Count > 0)
            {
                SendPendingNotifications();
            }
        }
        #endregion

        #region Twitter Account Events
        /// <summary>
        /// Raised for one account when its stream fails. It reports the error, re-reads the tweet
        /// marker when used, catches up through the single-account GetUserTimeLine, raises only the
        /// IDs that fetch returned, saves, and queues the statuses. The stream is resumed whether
        /// or not the catch-up worked.
        /// </summary>
        private void TrowlTwitterAccount_AfterStreamError(TwitterAccount ta, StreamErrorEventArgs e)
        {
            SendError("Stream Error", e.Message, "003");

            try
            {
                Dictionary<String, Int64> newIdCutoffs;
                TrowlTwitterAccount account = (TrowlTwitterAccount)ta;

                if (account.UseTweetMarker)
                {
                    account.ResetTweetMarkerUpdates();
                    // TweetMarkerMark must already hold this account, which the login poll
                    // ensures.
                    TweetMarkerMark[account.Username]["timeline"] = account.GetIdFromTweetMarker("timeline");
                    TweetMarkerMark[account.Username]["mentions"] = account.GetIdFromTweetMarker("mentions");
                    WriteToLog("Recovering from Stream error; Using TweetMarker, starting with: " + TweetMarkerMark[account.Username]["timeline"]);
                }

                List<UserStatus> statuses = GetUserTimeLine(account, out newIdCutoffs);

                if (newIdCutoffs.ContainsKey("LTI") && newIdCutoffs["LTI"] > account.LatestTweetId)
                    account.LatestTweetId = newIdCutoffs["LTI"];
                if (newIdCutoffs.ContainsKey("LMI") && newIdCutoffs["LMI"] > account.LatestMentionId)
                    account.LatestMentionId = newIdCutoffs["LMI"];
                if (newIdCutoffs.ContainsKey("LDI") && newIdCutoffs["LDI"] > account.LatestDmId)
                    account.LatestDmId = newIdCutoffs["LDI"];

                SaveAccountSettings();

                AddStatusesToQueue(statuses, TrowlNotificationTypes.NewTweet);
                SendPendingNotifications();
            }
            catch (Exception ex)
            {
                WriteToLog("ERROR: Could not grab timeline after error! " + ex.Message);
            }

            ta.ResumeStream();
        }

        /// <summary>
        /// Handles both streamed tweets and streamed DMs. DM commands are consumed without a
        /// notification. Spam is queued even while silenced. Other statuses are queued only when
        /// not silenced, or when the account's missed-tweet settings allow it. A status not queued
        /// is left out of TweetsNotified, so the catch-up poll after unsilencing can still deliver
        /// it.
        /// </summary>
        private void TrowlTwitterAccount_AfterStatusReceived(TweetEventArgs e)
        {
            UserStatus newStatus = e.NewTweetStatus;
            TrowlTwitterAccount sourceAccount = e.SourceTwitterAccount;
            bool isCommand = false;

            if (newStatus.Type == "dm" && sourceAccount.CheckForDMCommunication)
                isCommand = CheckAndProcessDm(newStatus);

            lock (TweetsNotified)
            {
                if (!isCommand && !TweetsNotified.ContainsKey(newStatus.OriginalTweetID))
                {
                    if (FlagAsSpam(newStatus))
                    {
                        EnqueueTweetNotification(newStatus, TrowlNotificationTypes.NewSpam);
                        TweetsNotified.Add(newStatus.OriginalTweetID, newStatus);
                    }
                    else
                    {
                        String notifyType = TrowlNotificationTypes.NewTweet;
                        if (Properties.Settings.Default.multi_account_new_tweet)
                            notifyType += newStatus.SourceAccount;

                        if (!miSilent.Checked || (sourceAccount.ShowMissedTweets && sourceAccount.ShowMissedTweetsUnsilence && (!sourceAccount.ShowOnlyMissedMentions || newStatus.InReplyTo == sourceAccount.Username)))
                        {
                            EnqueueTweetNotification(newStatus, notifyType);
                            TweetsNotified.Add(newStatus.OriginalTweetID, newStatus);
                        }
                    }
                }
            }

            // Saves account data after every streamed status, whether or not it was queued.
            SaveAccountSettings();

            // With force_tweet_interval on, streamed statuses wait for the next timer tick instead
            // of being dispatched at once.
            if (!Properties.Settings.Default.force_tweet_interval)
                SendPendingNotifications();
        }

        private void TrowlTwitterAccount_AfterDeleteReceived(DeleteEventArgs e)
        {
            // Only positive IDs are recorded; later notifications for those IDs are dropped or
            // handled as deleted.
            if (e.deleted_id > 0)
                TweetsBlacklisted.Add(e.deleted_id);
        }

        /// <summary>
        /// Turns stream events into one-off notifications. Follow, favorite and retweet events
        /// count only when their target is this account; a posted event counts for any source. All
        /// use ID "1" and no callback context, so they never affect on-screen counts.
        /// </summary>
        private void TrowlTwitterAccount_AfterEventReceived(TwitterEventEventArgs e)
        {
            if (e.TwitterEvent != null)
            {
                Notification n = null;

                if (e.TwitterEvent.eventName == "follow" && e.TwitterEvent.target.screen_name == e.SourceTwitterAccount.Username)
                {
                    string title = "New Follower";
                    n = new Notification("Trowl", TrowlNotificationTypes.NewEvent, "1", title, "@" + e.TwitterEvent.source.screen_name + " is now following @" + e.SourceTwitterAccount.Username + ".");
                }
                if (e.TwitterEvent.eventName == "favorite" && e.TwitterEvent.target.screen_name == e.SourceTwitterAccount.Username)
                {
                    n = new Notification("Trowl", TrowlNotificationTypes.NewEvent, "1", "Favorite Set", "@" + e.TwitterEvent.source.screen_name + " marked this status as a favorite:\n" + HttpUtility.HtmlDecode(e.TwitterEvent.target_object.text));
                }
                if (e.TwitterEvent.eventName == "retweet" && e.TwitterEvent.target.screen_name == e.SourceTwitterAccount.Username)
                {
                    n = new Notification("Trowl", TrowlNotificationTypes.NewEvent, "1", "Retweet", "@" + e.TwitterEvent.source.screen_name + " retweeted your status:\n" + HttpUtility.HtmlDecode(e.TwitterEvent.target_object.text));
                }
                if (e.TwitterEvent.eventName == "posted")
                {
                    n = new Notification("Trowl", TrowlNotificationTypes.NewEvent, "1", "Tweet Posted", "New status on @" + e.TwitterEvent.source.screen_name + ":\n" + HttpUtility.HtmlDecode(e.TwitterEvent.target_object.text));
                }

                if (n != null)
                {
                    n.CustomTextAttributes.Add("ACTUALTIME", e.TwitterEvent.created_at != null ? e.TwitterEvent.created_at : DateTime.Now.ToString());
                    GrowlConnection.Notify(n);
                }
            }
        }
        #endregion

        #region TrowlLoad Buttons
        private void btnLogin_Click(object sender, EventArgs e)
        {
            // These are static events, so every handler added here must be removed in
            // miLogOff_Click, or below when the login fails. Otherwise a second login would
            // deliver every status twice.
            TrowlTwitterAccount.AfterNewTweetReceived += new NewTweetEventHandler(TrowlTwitterAccount_AfterStatusReceived);
            TrowlTwitterAccount.AfterNewDmReceived += new NewDmEventHandler(TrowlTwitterAccount_AfterStatusReceived);
            TrowlTwitterAccount.AfterDeleteMessageReceived += new DeleteMessageEventHandler(TrowlTwitterAccount_AfterDeleteReceived);
            TrowlTwitterAccount.AfterTwitterEventReceived += new NewEventEventHandler(TrowlTwitterAccount_AfterEventReceived);

            chkAutoLogin.Enabled = btnLogin.Enabled = btnManageAccounts.Enabled = false;
            lblVersion.Visible = lblAbout.Visible = false;
            lblStatus.ForeColor = System.Drawing.Color.Black;
            lblStatus.Text = "Connecting. . .";


            // Lets "Connecting. . ." paint before the blocking network calls that follow on the UI
            // thread.
            Application.DoEvents();

            List<UserStatus> results = null;
            try
            {
                // The first poll runs with the form visible, so accounts are verified, avatars
                // cached and markers seeded; results are sorted by date before queueing.
                results = GetUserTimeLine();
                results.Sort(UserStatus.CompareByDate);
            }
            catch (WebException we)
            {
                lblStatus.ForeColor = System.Drawing.Color.Red;
                lblStatus.Text = TwitterConnection.GetError(we);
            }
            catch (XmlException)
            {
                lblStatus.ForeColor = System.Drawing.Color.Red;
                lblStatus.Text = "Unexpected response from Twitter.";
            }
            catch (FormatException fe)
            {
                TrowlLoad.WriteToLog("ERROR: Unable to parse date: " + fe.Message);
                lblStatus.ForeColor = System.Drawing.Color.Red;
                lblStatus.Text = "Unable to parse Twitter response.";
            }
            catch (Exception eg)
            {
                TrowlLoad.WriteToLog("ERROR: General exception: " + eg.Message + "\n" + eg.StackTrace);
                lblStatus.ForeColor = System.Drawing.Color.Red;
                lblStatus.Text = "Unknown error occurred.";
            }

            // A null result means an exception was caught above. The controls come back, and
            // "Failed." replaces the text only when no catch above set a red message.
            if (results == null)
            {
                chkAutoLogin.Enabled = btnLogin.Enabled = btnManageAccounts.Enabled = true;

                // The next attempt adds the handlers again.
                TrowlTwitterAccount.AfterNewTweetReceived -= TrowlTwitterAccount_AfterStatusReceived;
                TrowlTwitterAccount.AfterNewDmReceived -= TrowlTwitterAccount_AfterStatusReceived;
                TrowlTwitterAccount.AfterDeleteMessageReceived -= TrowlTwitterAccount_AfterDeleteReceived;
                TrowlTwitterAccount.AfterTwitterEventReceived -= TrowlTwitterAccount_AfterEventReceived;

                if (lblStatus.ForeColor == System.Drawing.Color.Black)
                    lblStatus.Text = "Failed.";

                return;
            }

            lblStatus.Text = "Success!";
            Application.DoEvents();

            
            // The auto-login choice is saved only after a successful login.
            Properties.Settings.Default.autologin = chkAutoLogin.Checked;
            Properties.Settings.Default.Save();

            this.Visible = false;
            notifyTrowl.Visible = true;

            // Without a local Growl, the NoGrowl dialog appears; Cancel closes the form and ends
            // the login there.
            if (!Growl.Connector.GrowlConnector.IsGrowlRunningLocally() && Properties.Settings.Default.show_growl_alert)
            {
                NoGrowl frmNoGrowl = new NoGrowl();
                if (frmNoGrowl.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                {
                    Close();
                    return;
                }
            }

            // Each account gets the stream-error handler before its stream opens; miLogOff_Click
            // detaches it.
            foreach (TrowlTwitterAccount ta in TwitterAccounts)
            {
                ta.AfterStreamError += new StreamErrorEventHandler(TrowlTwitterAccount_AfterStreamError);
                ta.OpenUserStream();
            }

            // Initial results go out as CATCHUPTWEET ("While You Were Gone"), because
            // AddStatusesToQueue rewrites only the NEWTWEET type.
            AddStatusesToQueue(results, TrowlNotificationTypes.MissedTweet);

            if (TweetNotificationQueue.Count > 0)
                SendPendingNotifications();

            // Polling starts only after the first poll and the streams, so the first tick cannot
            // overlap the login poll.
            tmrTwitterCheck.Enabled = true;

            if (Properties.Settings.Default.auto_checkupdates)
            {
                // Check for updates
                string vData = GetLatestTrowlVersion();
                // An empty reply from the version request skips the prompt; otherwise
                // IsThisLatestVersion compares the running version with the server text.
                if (vData != "" && !IsThisLatestVersion(Application.ProductVersion, vData))
                    if (MessageBox.Show("There is a new version of Trowl available!\nWould you like to visit the website to download it?", "New Version Available", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) == DialogResult.Yes)
                        OpenURL("http://dorvira.example/trowl");
            }
        }

        /// <summary>
        /// Adds an account authorised in the AuthorizeAccount dialog. Its starting IDs and flags
        /// come from the old flat settings, with the same literals as the migration in the
        /// constructor. The account is saved, the avatars and buttons are refreshed, and settings
        /// open for further setup.
        /// </summary>
        private void btnAuthorize_Click(object sender, EventArgs e)
        {
            AuthorizeAccount frmAuthorize = new AuthorizeAccount();
            if (frmAuthorize.ShowDialog() == DialogResult.OK && frmAuthorize.AuthorizedTwitterConnection != null)
            {
                TwitterConnection twitterConnection = frmAuthorize.AuthorizedTwitterConnection;
                String authorizedUsername = frmAuthorize.AuthorizedUsername;
                Int64 authAccountId = frmAuthorize.AuthorizedAccountId;
                String authAvatarUrl = frmAuthorize.AuthorizedUserAvatar;
                frmAuthorize.Dispose();

                TrowlTwitterAccount TwitterAccount = new TrowlTwitterAccount(twitterConnection, authorizedUsername,
                                                                                authAccountId, authAvatarUrl,
                                                                                Properties.Settings.Default.last_timeline_id,
                                                                                Properties.Settings.Default.last_mention_id,
                                                                                Properties.Settings.Default.last_dm_id,
                                                                                Properties.Settings.Default.replies_show_all,
                                                                                Properties.Settings.Default.replies_only_to_me,
                                                                                Properties.Settings.Default.dm_show_all,
                                                                                Properties.Settings.Default.show_missed_tweets,
                                                                                false, false, false, true,
                                                                                Properties.Settings.Default.dm_communication_enabled,
                                                                                false);
                // Seeds the friend filter from the old flat friend list; without it the timeline
                // query matches no authors.
                TwitterAccount.AddFriends(ReadFriendList());

                TwitterAccounts.Add(TwitterAccount);
                SaveAccountSettings();
                PopulateAvatarPictures();
                btnAuthorize.Enabled = btnAuthorize.Visible = false;
                btnManageAccounts.Visible = true;
                btnLogin.Enabled = chkAutoLogin.Enabled = true;
                lblOauthAccounts.Text = "You have authorized Trowl for the following account:";
                pnlAvatarLayout.Visible = true;

                // Opens settings right away so the new account can be configured; Cancel there
                // reloads accounts from the data just saved.
                miSettings_Click(sender, e);
            }
        }

        private void btnManageAccounts_Click(object sender, EventArgs e)
        {
            miSettings_Click(sender, e);
        }
        #endregion

        #region Menu Events
        /// <summary>
        /// Logging off first closes the streams and stops the timer and dispatch thread before the
        /// message loop ends.
        /// </summary>
        private void miExit_Click(object sender, EventArgs e)
        {
            miLogOff_Click(sender, e);
            Application.Exit();
        }

        /// <summary>
        /// Ignored while a tray dialog is open. Stops polling, closes streams, detaches handlers,
        /// aborts dispatch and brings the login window back. Queues, TweetsNotified and counts are
        /// not cleared, so anything still queued is sent after the next login.
        /// </summary>
        private void miLogOff_Click(object sender, EventArgs e)
        {
            if (!FormVisible)
            {
                tmrTwitterCheck.Enabled = false;

                foreach (TrowlTwitterAccount ta in TwitterAccounts)
                {
                    if (ta.IsStreamActive)
                        ta.CloseUserStream();
                    // The next login attaches it again.
                    ta.AfterStreamError -= TrowlTwitterAccount_AfterStreamError;
                }

                // Abort raises ThreadAbortException in the dispatch thread, which its catch logs.
                if (tNotificationDispatch != null && tNotificationDispatch.IsAlive)
                    tNotificationDispatch.Abort();

                chkAutoLogin.Enabled = true;
                btnLogin.Enabled = btnManageAccounts.Enabled = true;
                lblStatus.Text = null;
                lblAbout.Visible = lblVersion.Visible = true;
                notifyTrowl.Visible = false;
                
                TrowlTwitterAccount.AfterNewTweetReceived -= TrowlTwitterAccount_AfterStatusReceived;
                TrowlTwitterAccount.AfterNewDmReceived -= TrowlTwitterAccount_AfterStatusReceived;
                TrowlTwitterAccount.AfterDeleteMessageReceived -= TrowlTwitterAccount_AfterDeleteReceived;
                TrowlTwitterAccount.AfterTwitterEventReceived -= TrowlTwitterAccount_AfterEventReceived;

                this.Visible = true;
            }
        }

        /// <summary>
        /// Opened from the tray (form hidden), it pauses polling and sets FormVisible; opened from
        /// the login window, neither. OK adopts the dialog's accounts, re-registers Growl types,
        /// avatars, hotkey and interval, and marks for a new stream any account with LatestTweetId
        /// 0, meaning not yet polled. Cancel reloads accounts from settings, moves live streams
        /// onto the reloaded objects by username, and marks those for reopening.
        /// </summary>
        private void miSettings_Click(object sender, EventArgs e)
        {
            if (!FormVisible)
            {
                if (!this.Visible)
                {
                    FormVisible = true;
                    tmrTwitterCheck.Enabled = false;
                }

                TrowlSettings frmSettings = new TrowlSettings();
                List<string> accountRestartReset = new List<string>();

                if (frmSettings.ShowDialog() == DialogResult.OK)
                {
                    TwitterAccounts = frmSettings.AccountResults;
                    SaveAccountSettings();
                    SaveSearchSettings();
                    InitializeGrowlNotifications();
                    PopulateAvatarPictures();

                    try
                    {
                        SetHotkey();
                    }
                    catch
                    {
                        WriteToLog("ERROR: Could not set hot key; top level failure.");
                    }

                    tmrTwitterCheck.Interval = Properties.Settings.Default.check_interval * 60 * 1000;
                    chkAutoLogin.Checked = Properties.Settings.Default.autologin;

                    foreach (TrowlTwitterAccount TwitterAccount in TwitterAccounts)
                    {
                        if (TwitterAccount.LatestTweetId == 0 && !Visible)
                        {
                            accountRestartReset.Add(TwitterAccount.Username);
                        }
                    }
                }
                else
                {
                    List<TrowlTwitterAccount> oldTwitterAccounts = ReadAccountSettings();
                    TwitterSearches = ReadSearchSettings();

                    foreach (TrowlTwitterAccount oldTwitterAccount in oldTwitterAccounts)
                    {
                        foreach (TrowlTwitterAccount currTwitterAccount in TwitterAccounts)
                        {
                            if (oldTwitterAccount.Username == currTwitterAccount.Username)
                            {
                                if (currTwitterAccount.IsStreamActive)
                                {
                                    oldTwitterAccount.TransferTwitterStream(currTwitterAccount);
                                    currTwitterAccount.AfterStreamError -= TrowlTwitterAccount_AfterStreamError;
                                    accountRestartReset.Add(currTwitterAccount.Username);

                                    Console.WriteLine("Transferred stream");
                                }
                            }
                        }
                        if (!oldTwitterAccount.IsStreamActive && !Visible) {
                            accountRestartReset.Add(oldTwitterAccount.Username);
                        }
                    }

                    TwitterAccounts = oldTwitterAccounts;
                }

                if (accountRestartReset.Count > 0)
                {
                    foreach (TrowlTwitterAccount TwitterAccount in TwitterAccounts)
                    {
                        if (accountRestartReset.Contains(TwitterAccount.Username))
                        {
                            // Pumps messages until the transferred or old stream reports that it
                            // has ended, then attaches the error handler and opens a fresh stream.
                            while (TwitterAccount.IsStreamActive)
                                Application.DoEvents();
                            Console.WriteLine("Opening new stream");
                            TwitterAccount.AfterStreamError += new StreamErrorEventHandler(TrowlTwitterAccount_AfterStreamError);
                            TwitterAccount.OpenUserStream();
                        }
                    }
                }

                frmSettings.Dispose();
                // Polling resumes only when logged in; at the login window the timer stays off.
                if (!Visible)
                {
                    tmrTwitterCheck.Enabled = true;
                    FormVisible = false;
                }
            }
        }

        /// <summary>
        /// Also reached from the hotkey and a tray double-click. Invoke from the UI thread runs
        /// openNewTweet synchronously, so FormVisible stays set until the modal dialog closes.
        /// </summary>
        private void miNewTweet_Click(object sender, EventArgs e)
        {
            if (!FormVisible)
            {
                FormVisible = true;
                
                openNewTweetCallback d = new openNewTweetCallback(openNewTweet);
                this.Invoke(d, new object[] { TrowlNotificationTypes.NewTweet, null });
                
                FormVisible = false;
            }
        }
        private delegate void openNewTweetCallback(String task, UserStatus tweet);
        /// <summary>
        /// Polling is paused while the dialog is open and re-enabled after it closes, so sending
        /// and polling do not run together.
        /// </summary>
        private void openNewTweet(String task, UserStatus tweet)
        {
            tmrTwitterCheck.Enabled = false;

            NewTweet frmNewTweet;
            if (tweet == null)
                frmNewTweet = new NewTweet();
            else
                frmNewTweet = new NewTweet(task, tweet);

            frmNewTweet.ShowDialog();
            tmrTwitterCheck.Enabled = true;
            frmNewTweet.Dispose();
        }

        /// <summary>
        /// The item has no CheckOnClick, so this handler toggles it through SetSilenceStatus.
        /// Silencing is refused while RecentlyUnsilenced is set, that is, until the catch-up poll
        /// after unsilencing completes.
        /// </summary>
        private void miSilent_Click(object sender, EventArgs e)
        {
            if (!miSilent.Checked)
            {
                if (!RecentlyUnsilenced)
                {
                    SetSilenceStatus(true);
                }
            }
            else
            {
                SetSilenceStatus(false);
            }
        }

        /// <summary>
        /// Runs for every change to the check: the menu, a DM command or power resume. On
        /// unsilence, it polls with RecentlyUnsilenced set, up to 5 attempts while there is no
        /// error or the error is "Twitter is down or overloaded." Three overloads and then a
        /// success take 4 attempts. Other exceptions escape. If every attempt fails, the flag stays
        /// set and the next timer poll runs the catch-up rules.
        /// </summary>
        private void miSilent_CheckedChanged(object sender, EventArgs e)
        {
            if (!miSilent.Checked)
            {
                RecentlyUnsilenced = true;
                Application.DoEvents();
                List<UserStatus> results = null;
                string error = string.Empty;
                int iTimes = 0;
                while (results == null && iTimes < 5 && (error == string.Empty || error == "Twitter is down or overloaded."))
                {
                    try
                    {
                        results = GetUserTimeLine();
                        results.Sort(UserStatus.CompareByDate);
                    }
                    catch (WebException we)
                    {
                        error = TwitterConnection.GetError(we);
                    }
                    catch (XmlException)
                    {
                        error = "Unexpected response from Twitter.";
                    }
                    finally
                    {
                        iTimes++;
                    }
                }    
                if (results != null)
                {
                    // Catch-up results go out as CATCHUPTWEET, so they keep the "While You Were
                    // Gone" type.
                    AddStatusesToQueue(results, TrowlNotificationTypes.MissedTweet);
                }

                if (TweetNotificationQueue.Count > 0)
                    SendPendingNotifications();
            }
        }
        #endregion

        #region Trend Methods
        private delegate void TwitterConnection_TrendsUpdatedCallback(TrendEventArgs e);
        /// <summary>
        /// Acts only when TwitterConnection.TrendsRecent is set. It re-invokes itself on the UI
        /// thread when needed, then rebuilds the Trends submenu: the old items are copied out
        /// before Clear and disposed afterwards, because disposing during enumeration would change
        /// the collection. Each new item carries its search query in Tag.
        /// </summary>
        void TwitterConnection_TrendsUpdated(TrendEventArgs e)
        {
            if (TwitterConnection.TrendsRecent)
            {
                if (cmsNotify.InvokeRequired == true)
                {
                    TwitterConnection_TrendsUpdatedCallback d = new TwitterConnection_TrendsUpdatedCallback(TwitterConnection_TrendsUpdated);
                    this.Invoke(d, new object[] { e });
                }
                else
                {
                    miTrends.Visible = false;
                    List<ToolStripMenuItem> lstRemoveTrends = new List<ToolStripMenuItem>();

                    // Get rid of menu items
                    foreach (ToolStripMenuItem tsmi in miTrends.DropDownItems)
                    {
                        lstRemoveTrends.Add(tsmi);
                    }
                    miTrends.DropDownItems.Clear();
                    foreach (ToolStripMenuItem tsmi in lstRemoveTrends)
                    {
                        tsmi.Tag = null;
                        tsmi.Dispose();
                    }
                    lstRemoveTrends.Clear();

                    // Build menu items
                    TwitterTrends ttrends = e.newTrends;
                    foreach (TwitterTrends.Trend ttrend in ttrends.Trends)
                    {
                        ToolStripMenuItem tsmi = new ToolStripMenuItem(ttrend.Name);
                        tsmi.Click += new EventHandler(miTrend_Click);
                        tsmi.Tag = ttrend.QueryForSearch;

                        miTrends.DropDownItems.Add(tsmi);
                    }

                    miTrends.Visible = true;
                }
            }
        }

        /// <summary>
        /// Opens Twitter search for the query stored in the item's Tag; an empty or missing query
        /// does nothing.
        /// </summary>
        void miTrend_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem clicked = (ToolStripMenuItem)sender;
            if (clicked != null)
            {
                if (clicked.Tag != null && (string)clicked.Tag != "") OpenURL(TwitterConnection.GetTwitterSearchUrl((string)clicked.Tag));
            }
        }
        #endregion

        #region Events
        private void notifyTrowl_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            miNewTweet_Click(sender, e);
        }

        /// <summary>
        /// A stored password from the old login scheme shows the intro form once and clears
        /// username and password in memory; they are saved by the next Settings.Save elsewhere.
        /// Otherwise auto-login starts at once with null arguments, which btnLogin_Click does not
        /// use.
        /// </summary>
        private void TrowlLoad_Shown(object sender, EventArgs e)
        {
            if (Properties.Settings.Default.password != String.Empty)
            {
                IntroForm frmIntro = new IntroForm();
                frmIntro.ShowDialog();
                Properties.Settings.Default.username = Properties.Settings.Default.password = "";
            }
            else if (chkAutoLogin.Checked)
            {
                btnLogin_Click(null, null);
            }
        }

        /// <summary>
        /// Releases the system-wide hotkey and the static power-event handler, which the OS and
        /// SystemEvents would otherwise keep after the form closes.
        /// </summary>
        private void TrowlLoad_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (GlobalHotKey != null)
                if (GlobalHotKey.Registered)
                    GlobalHotKey.Unregister();
            SystemEvents.PowerModeChanged -= SystemPowerModeChanged;
        }

        /// <summary>
        /// Acts only when logged in (form hidden, tray icon showing) and auto_silence is on.
        /// Suspend silences, and resume unsilences, which starts the catch-up poll through
        /// miSilent_CheckedChanged.
        /// </summary>
        public void SystemPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (!this.Visible && notifyTrowl.Visible && Properties.Settings.Default.auto_silence)
            {
                if (e.Mode == PowerModes.Suspend)
                {
                    WriteToLog("System entering suspend mode!");
                    miSilent.Checked = true;
                }
                else if (e.Mode == PowerModes.Resume)
                {
                    WriteToLog("System resuming!");
                    miSilent.Checked = false;
                }
            }
        }

        private void TrowlLoad_Load(object sender, EventArgs e)
        {
            PopulateAvatarPictures();
        }
        #endregion

        /// <summary>
        /// Rebuilds the avatar row. The controls are copied into an array first, because removing
        /// them while enumerating the live collection would change it. The old tooltips kept in Tag
        /// are disposed with their pictures. Each account gets a 45 x 45 picture from its cached
        /// PNG, or the shared default when the ID is unknown or the file is missing.
        /// </summary>
        private void PopulateAvatarPictures()
        {
            Control[] c = new Control[pnlAvatarLayout.Controls.Count];
            pnlAvatarLayout.Controls.CopyTo(c, 0);
            foreach (Control cC in c)
            {
                if (cC is PictureBox)
                {
                    pnlAvatarLayout.Controls.Remove(cC);
                    ((PictureBox)cC).Image = null;
                    if (cC.Tag is ToolTip)
                        ((ToolTip)cC.Tag).Dispose();
                    cC.Dispose();
                }
            }

            foreach (TrowlTwitterAccount TwitterAccount in TwitterAccounts)
            {
                string filePath = Path.Combine(LocalAppDataLocation, "ImageCache", TwitterAccount.AccountId + ".png");

                PictureBox pbAccount = new PictureBox();
                pbAccount.InitialImage = null;
                pbAccount.MinimumSize = new Size(45, 45);
                pbAccount.SizeMode = PictureBoxSizeMode.StretchImage;

                ToolTip ttAccount = new ToolTip();
                ttAccount.SetToolTip(pbAccount, "@" + TwitterAccount.Username);
                // Kept with the picture, so the next rebuild disposes it too.
                pbAccount.Tag = ttAccount;

                if (TwitterAccount.AccountId > 0 && File.Exists(filePath))
                    pbAccount.ImageLocation = filePath;
                else
                    pbAccount.Image = DEFAULT_AVATAR;

                pbAccount.Size = new Size(45, 45);
                pnlAvatarLayout.Controls.Add(pbAccount);
            }
        }
    }
}
