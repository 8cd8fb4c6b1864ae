namespace Trowl {
    partial class TrowlSettings {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TrowlSettings));
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.bgRetrieveFriends = new System.ComponentModel.BackgroundWorker();
            this.tabSettings = new System.Windows.Forms.TabControl();
            this.tabTweets = new System.Windows.Forms.TabPage();
            this.lblAPI = new System.Windows.Forms.Label();
            this.pnlIcon = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblSeparaterBar = new System.Windows.Forms.Label();
            this.pnlAccountSettings = new System.Windows.Forms.Panel();
            this.comboNonfollowerReplies = new System.Windows.Forms.ComboBox();
            this.chkUnsilenceToo = new System.Windows.Forms.CheckBox();
            this.comboMissedTweets = new System.Windows.Forms.ComboBox();
            this.lblTabBlend = new System.Windows.Forms.Label();
            this.lblListsTab = new System.Windows.Forms.Label();
            this.lblFriendsTab = new System.Windows.Forms.Label();
            this.chkRetweets = new System.Windows.Forms.CheckBox();
            this.chkGrowlMissedTweets = new System.Windows.Forms.CheckBox();
            this.lblDMHelp = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.chkDM = new System.Windows.Forms.CheckBox();
            this.chkMonitorDMs = new System.Windows.Forms.CheckBox();
            this.chkAllFriendsToggle = new System.Windows.Forms.CheckBox();
            this.chkAllReplies = new System.Windows.Forms.CheckBox();
            this.lstFriendChecklist = new System.Windows.Forms.CheckedListBox();
            this.chkOtherReplies = new System.Windows.Forms.CheckBox();
            this.lblMissedTweets = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lblFriends = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.lblChooseAccount = new System.Windows.Forms.Label();
            this.lstListChecklist = new System.Windows.Forms.CheckedListBox();
            this.cmenuLists = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuDetail = new System.Windows.Forms.ToolStripMenuItem();
            this.btnRemoveAccount = new System.Windows.Forms.Button();
            this.btnAddAccount = new System.Windows.Forms.Button();
            this.lstAccounts = new System.Windows.Forms.ListBox();
            this.tabSearch = new System.Windows.Forms.TabPage();
            this.lblTrendsLastUpdated = new System.Windows.Forms.Label();
            this.lblSearchWhiteLine = new System.Windows.Forms.Label();
            this.lblTrendsWhiteLine = new System.Windows.Forms.Label();
            this.lblTrendsBlackLine = new System.Windows.Forms.Label();
            this.lblTrends = new System.Windows.Forms.Label();
            this.lblSearch = new System.Windows.Forms.Label();
            this.pnlTrends = new System.Windows.Forms.TableLayoutPanel();
            this.label6 = new System.Windows.Forms.Label();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnAdd = new System.Windows.Forms.Button();
            this.lblSearchQueries = new System.Windows.Forms.Label();
            this.lstSearchTerms = new System.Windows.Forms.ListBox();
            this.lblNoTrends = new System.Windows.Forms.Label();
            this.tabSpam = new System.Windows.Forms.TabPage();
            this.pnlSpamCriteria = new System.Windows.Forms.TableLayoutPanel();
            this.chkFlagZeroZero = new System.Windows.Forms.CheckBox();
            this.label10 = new System.Windows.Forms.Label();
            this.lblSpam = new System.Windows.Forms.Label();
            this.chkFlagSpam = new System.Windows.Forms.CheckBox();
            this.tabStartup = new System.Windows.Forms.TabPage();
            this.chkShowGrowlAlert = new System.Windows.Forms.CheckBox();
            this.chkPauseOnIdle = new System.Windows.Forms.CheckBox();
            this.chkForceTweetInterval = new System.Windows.Forms.CheckBox();
            this.picExclamation = new System.Windows.Forms.PictureBox();
            this.txtHotkey = new System.Windows.Forms.TextBox();
            this.chkHotkey = new System.Windows.Forms.CheckBox();
            this.chkAutoSilence = new System.Windows.Forms.CheckBox();
            this.chkAlwaysCheckTweets = new System.Windows.Forms.CheckBox();
            this.grpAdvancedNotificationSettings = new System.Windows.Forms.GroupBox();
            this.lblConcurrentSearch = new System.Windows.Forms.Label();
            this.numConcurrentSearch = new System.Windows.Forms.NumericUpDown();
            this.lblConcurrentTweets = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.lblConcurrent = new System.Windows.Forms.Label();
            this.numConcurrent = new System.Windows.Forms.NumericUpDown();
            this.chkMultiNewTweetGrowls = new System.Windows.Forms.CheckBox();
            this.lblNotificationSettings = new System.Windows.Forms.Label();
            this.lblGeneral = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.chkShowAccountImage = new System.Windows.Forms.CheckBox();
            this.chkShowAccountName = new System.Windows.Forms.CheckBox();
            this.lblMin = new System.Windows.Forms.Label();
            this.txtInterval = new System.Windows.Forms.TextBox();
            this.lblInterval = new System.Windows.Forms.Label();
            this.chkNewVersionCheck = new System.Windows.Forms.CheckBox();
            this.chkAutoLogin = new System.Windows.Forms.CheckBox();
            this.tabAbout = new System.Windows.Forms.TabPage();
            this.btnBackupSettings = new System.Windows.Forms.Button();
            this.label8 = new System.Windows.Forms.Label();
            this.lnkGoogleGroup = new System.Windows.Forms.LinkLabel();
            this.label7 = new System.Windows.Forms.Label();
            this.lnkTwitter = new System.Windows.Forms.LinkLabel();
            this.label4 = new System.Windows.Forms.Label();
            this.lblLink = new System.Windows.Forms.LinkLabel();
            this.lblCredits = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.lblAppName = new System.Windows.Forms.Label();
            this.picTrowlLogo = new System.Windows.Forms.PictureBox();
            this.tipDMHelp = new System.Windows.Forms.ToolTip(this.components);
            this.cmenuTrends = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addToSearchListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewSearchResultsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tipHotkeyWarning = new System.Windows.Forms.ToolTip(this.components);
            this.tipGeneric = new System.Windows.Forms.ToolTip(this.components);
            this.tabSettings.SuspendLayout();
            this.tabTweets.SuspendLayout();
            this.pnlIcon.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.pnlAccountSettings.SuspendLayout();
            this.cmenuLists.SuspendLayout();
            this.tabSearch.SuspendLayout();
            this.tabSpam.SuspendLayout();
            this.pnlSpamCriteria.SuspendLayout();
            this.tabStartup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picExclamation)).BeginInit();
            this.grpAdvancedNotificationSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numConcurrentSearch)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numConcurrent)).BeginInit();
            this.tabAbout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picTrowlLogo)).BeginInit();
            this.cmenuTrends.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnSave
            // 
            this.btnSave.Enabled = false;
            this.btnSave.Location = new System.Drawing.Point(528, 543);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 20;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(447, 543);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 21;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // bgRetrieveFriends
            // 
            this.bgRetrieveFriends.WorkerSupportsCancellation = true;
            this.bgRetrieveFriends.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgRetrieveFriends_DoWork);
            this.bgRetrieveFriends.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgRetrieveFriends_RunWorkerCompleted);
            // 
            // tabSettings
            // 
            this.tabSettings.Controls.Add(this.tabTweets);
            this.tabSettings.Controls.Add(this.tabSearch);
            this.tabSettings.Controls.Add(this.tabSpam);
            this.tabSettings.Controls.Add(this.tabStartup);
            this.tabSettings.Controls.Add(this.tabAbout);
            this.tabSettings.Location = new System.Drawing.Point(12, 12);
            this.tabSettings.Name = "tabSettings";
            this.tabSettings.SelectedIndex = 0;
            this.tabSettings.Size = new System.Drawing.Size(591, 525);
            this.tabSettings.TabIndex = 15;
            // 
            // tabTweets
            // 
            this.tabTweets.Controls.Add(this.lblAPI);
            this.tabTweets.Controls.Add(this.pnlIcon);
            this.tabTweets.Controls.Add(this.lblSeparaterBar);
            this.tabTweets.Controls.Add(this.pnlAccountSettings);
            this.tabTweets.Controls.Add(this.btnRemoveAccount);
            this.tabTweets.Controls.Add(this.btnAddAccount);
            this.tabTweets.Controls.Add(this.lstAccounts);
            this.tabTweets.Location = new System.Drawing.Point(4, 22);
            this.tabTweets.Name = "tabTweets";
            this.tabTweets.Padding = new System.Windows.Forms.Padding(3);
            this.tabTweets.Size = new System.Drawing.Size(583, 499);
            this.tabTweets.TabIndex = 0;
            this.tabTweets.Text = "Twitter Accounts";
            this.tabTweets.UseVisualStyleBackColor = true;
            // 
            // lblAPI
            // 
            this.lblAPI.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblAPI.ForeColor = System.Drawing.SystemColors.ControlDark;
            this.lblAPI.Location = new System.Drawing.Point(239, 474);
            this.lblAPI.Name = "lblAPI";
            this.lblAPI.Size = new System.Drawing.Size(330, 13);
            this.lblAPI.TabIndex = 29;
            this.lblAPI.Text = "API: ";
            this.lblAPI.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblAPI.Visible = false;
            // 
            // pnlIcon
            // 
            this.pnlIcon.AutoSize = true;
            this.pnlIcon.BackColor = System.Drawing.SystemColors.Control;
            this.pnlIcon.Controls.Add(this.pictureBox1);
            this.pnlIcon.Location = new System.Drawing.Point(537, 26);
            this.pnlIcon.Name = "pnlIcon";
            this.pnlIcon.Size = new System.Drawing.Size(19, 20);
            this.pnlIcon.TabIndex = 28;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::Trowl.Properties.Resources.progress_icon;
            this.pictureBox1.Location = new System.Drawing.Point(0, 1);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(16, 16);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 27;
            this.pictureBox1.TabStop = false;
            // 
            // lblSeparaterBar
            // 
            this.lblSeparaterBar.BackColor = System.Drawing.Color.Gainsboro;
            this.lblSeparaterBar.Location = new System.Drawing.Point(201, 12);
            this.lblSeparaterBar.Name = "lblSeparaterBar";
            this.lblSeparaterBar.Size = new System.Drawing.Size(1, 452);
            this.lblSeparaterBar.TabIndex = 22;
            // 
            // pnlAccountSettings
            // 
            this.pnlAccountSettings.BackColor = System.Drawing.SystemColors.Control;
            this.pnlAccountSettings.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlAccountSettings.Controls.Add(this.comboNonfollowerReplies);
            this.pnlAccountSettings.Controls.Add(this.chkUnsilenceToo);
            this.pnlAccountSettings.Controls.Add(this.comboMissedTweets);
            this.pnlAccountSettings.Controls.Add(this.lblTabBlend);
            this.pnlAccountSettings.Controls.Add(this.lblListsTab);
            this.pnlAccountSettings.Controls.Add(this.lblFriendsTab);
            this.pnlAccountSettings.Controls.Add(this.chkRetweets);
            this.pnlAccountSettings.Controls.Add(this.chkGrowlMissedTweets);
            this.pnlAccountSettings.Controls.Add(this.lblDMHelp);
            this.pnlAccountSettings.Controls.Add(this.label3);
            this.pnlAccountSettings.Controls.Add(this.chkDM);
            this.pnlAccountSettings.Controls.Add(this.chkMonitorDMs);
            this.pnlAccountSettings.Controls.Add(this.chkAllFriendsToggle);
            this.pnlAccountSettings.Controls.Add(this.chkAllReplies);
            this.pnlAccountSettings.Controls.Add(this.lstFriendChecklist);
            this.pnlAccountSettings.Controls.Add(this.chkOtherReplies);
            this.pnlAccountSettings.Controls.Add(this.lblMissedTweets);
            this.pnlAccountSettings.Controls.Add(this.label2);
            this.pnlAccountSettings.Controls.Add(this.lblFriends);
            this.pnlAccountSettings.Controls.Add(this.label1);
            this.pnlAccountSettings.Controls.Add(this.lblChooseAccount);
            this.pnlAccountSettings.Controls.Add(this.lstListChecklist);
            this.pnlAccountSettings.Location = new System.Drawing.Point(201, 11);
            this.pnlAccountSettings.Name = "pnlAccountSettings";
            this.pnlAccountSettings.Size = new System.Drawing.Size(368, 454);
            this.pnlAccountSettings.TabIndex = 21;
            // 
            // comboNonfollowerReplies
            // 
            this.comboNonfollowerReplies.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboNonfollowerReplies.Enabled = false;
            this.comboNonfollowerReplies.FormattingEnabled = true;
            this.comboNonfollowerReplies.Items.AddRange(new object[] {
            "mutual followers",
            "anyone"});
            this.comboNonfollowerReplies.Location = new System.Drawing.Point(152, 312);
            this.comboNonfollowerReplies.Name = "comboNonfollowerReplies";
            this.comboNonfollowerReplies.Size = new System.Drawing.Size(121, 21);
            this.comboNonfollowerReplies.TabIndex = 36;
            this.comboNonfollowerReplies.SelectedIndexChanged += new System.EventHandler(this.comboNonfollowerReplies_SelectedIndexChanged);
            // 
            // chkUnsilenceToo
            // 
            this.chkUnsilenceToo.AutoSize = true;
            this.chkUnsilenceToo.Enabled = false;
            this.chkUnsilenceToo.Location = new System.Drawing.Point(37, 427);
            this.chkUnsilenceToo.Name = "chkUnsilenceToo";
            this.chkUnsilenceToo.Size = new System.Drawing.Size(214, 17);
            this.chkUnsilenceToo.TabIndex = 11;
            this.chkUnsilenceToo.Text = "Also do this when coming out of Silence";
            this.chkUnsilenceToo.UseVisualStyleBackColor = true;
            this.chkUnsilenceToo.CheckedChanged += new System.EventHandler(this.chkUnsilenceToo_CheckedChanged);
            // 
            // comboMissedTweets
            // 
            this.comboMissedTweets.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboMissedTweets.Enabled = false;
            this.comboMissedTweets.FormattingEnabled = true;
            this.comboMissedTweets.Items.AddRange(new object[] {
            "tweets & mentions",
            "mentions only",
            "tweets via TweetMarker"});
            this.comboMissedTweets.Location = new System.Drawing.Point(164, 403);
            this.comboMissedTweets.Name = "comboMissedTweets";
            this.comboMissedTweets.Size = new System.Drawing.Size(154, 21);
            this.comboMissedTweets.TabIndex = 10;
            this.comboMissedTweets.SelectedIndexChanged += new System.EventHandler(this.comboMissedTweets_SelectedIndexChanged);
            // 
            // lblTabBlend
            // 
            this.lblTabBlend.BackColor = System.Drawing.SystemColors.Window;
            this.lblTabBlend.Location = new System.Drawing.Point(13, 226);
            this.lblTabBlend.Name = "lblTabBlend";
            this.lblTabBlend.Size = new System.Drawing.Size(73, 1);
            this.lblTabBlend.TabIndex = 35;
            this.lblTabBlend.Text = "label6";
            // 
            // lblListsTab
            // 
            this.lblListsTab.BackColor = System.Drawing.SystemColors.Control;
            this.lblListsTab.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblListsTab.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblListsTab.Image = global::Trowl.Properties.Resources.list_birds;
            this.lblListsTab.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblListsTab.Location = new System.Drawing.Point(86, 226);
            this.lblListsTab.Name = "lblListsTab";
            this.lblListsTab.Padding = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblListsTab.Size = new System.Drawing.Size(75, 23);
            this.lblListsTab.TabIndex = 34;
            this.lblListsTab.Text = "Lists";
            this.lblListsTab.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblListsTab.Click += new System.EventHandler(this.lblListsTab_Click);
            // 
            // lblFriendsTab
            // 
            this.lblFriendsTab.BackColor = System.Drawing.SystemColors.Window;
            this.lblFriendsTab.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblFriendsTab.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFriendsTab.Image = global::Trowl.Properties.Resources.friend_bird;
            this.lblFriendsTab.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblFriendsTab.Location = new System.Drawing.Point(12, 226);
            this.lblFriendsTab.Name = "lblFriendsTab";
            this.lblFriendsTab.Size = new System.Drawing.Size(75, 23);
            this.lblFriendsTab.TabIndex = 33;
            this.lblFriendsTab.Text = "Friends";
            this.lblFriendsTab.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblFriendsTab.Click += new System.EventHandler(this.lblFriendsTab_Click);
            // 
            // chkRetweets
            // 
            this.chkRetweets.AutoSize = true;
            this.chkRetweets.Location = new System.Drawing.Point(21, 275);
            this.chkRetweets.Name = "chkRetweets";
            this.chkRetweets.Size = new System.Drawing.Size(129, 17);
            this.chkRetweets.TabIndex = 4;
            this.chkRetweets.Text = "Growl official retweets";
            this.chkRetweets.UseVisualStyleBackColor = true;
            this.chkRetweets.CheckedChanged += new System.EventHandler(this.chkRetweets_CheckedChanged);
            // 
            // chkGrowlMissedTweets
            // 
            this.chkGrowlMissedTweets.AutoSize = true;
            this.chkGrowlMissedTweets.Location = new System.Drawing.Point(25, 406);
            this.chkGrowlMissedTweets.Name = "chkGrowlMissedTweets";
            this.chkGrowlMissedTweets.Size = new System.Drawing.Size(139, 17);
            this.chkGrowlMissedTweets.TabIndex = 9;
            this.chkGrowlMissedTweets.Text = "After login, growl missed";
            this.chkGrowlMissedTweets.UseVisualStyleBackColor = true;
            this.chkGrowlMissedTweets.CheckedChanged += new System.EventHandler(this.chkGrowlMissedTweets_CheckedChanged);
            this.chkGrowlMissedTweets.SizeChanged += new System.EventHandler(this.chkGrowlMissedTweets_SizeChanged);
            // 
            // lblDMHelp
            // 
            this.lblDMHelp.AutoSize = true;
            this.lblDMHelp.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblDMHelp.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDMHelp.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.lblDMHelp.Location = new System.Drawing.Point(299, 368);
            this.lblDMHelp.Name = "lblDMHelp";
            this.lblDMHelp.Size = new System.Drawing.Size(19, 13);
            this.lblDMHelp.TabIndex = 29;
            this.lblDMHelp.Text = "[?]";
            this.lblDMHelp.Click += new System.EventHandler(this.lblDMHelp_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 11);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(82, 13);
            this.label3.TabIndex = 25;
            this.label3.Text = "General Tweets";
            // 
            // chkDM
            // 
            this.chkDM.AutoSize = true;
            this.chkDM.Location = new System.Drawing.Point(21, 351);
            this.chkDM.Name = "chkDM";
            this.chkDM.Size = new System.Drawing.Size(155, 17);
            this.chkDM.TabIndex = 7;
            this.chkDM.Text = "Growl all DMs, from anyone";
            this.chkDM.UseVisualStyleBackColor = true;
            this.chkDM.CheckedChanged += new System.EventHandler(this.chkDM_CheckedChanged);
            // 
            // chkMonitorDMs
            // 
            this.chkMonitorDMs.AutoSize = true;
            this.chkMonitorDMs.Location = new System.Drawing.Point(21, 369);
            this.chkMonitorDMs.Name = "chkMonitorDMs";
            this.chkMonitorDMs.Size = new System.Drawing.Size(282, 17);
            this.chkMonitorDMs.TabIndex = 8;
            this.chkMonitorDMs.Text = "Enable monitoring of DMs for controling Trowl remotely";
            this.chkMonitorDMs.UseVisualStyleBackColor = true;
            this.chkMonitorDMs.CheckedChanged += new System.EventHandler(this.chkMonitorDMs_CheckedChanged);
            // 
            // chkAllFriendsToggle
            // 
            this.chkAllFriendsToggle.AutoSize = true;
            this.chkAllFriendsToggle.Enabled = false;
            this.chkAllFriendsToggle.Location = new System.Drawing.Point(253, 230);
            this.chkAllFriendsToggle.Name = "chkAllFriendsToggle";
            this.chkAllFriendsToggle.Size = new System.Drawing.Size(101, 17);
            this.chkAllFriendsToggle.TabIndex = 3;
            this.chkAllFriendsToggle.Text = "Select All/None";
            this.chkAllFriendsToggle.UseVisualStyleBackColor = true;
            this.chkAllFriendsToggle.Click += new System.EventHandler(this.chkAllFriendsToggle_Click);
            // 
            // chkAllReplies
            // 
            this.chkAllReplies.AutoSize = true;
            this.chkAllReplies.Location = new System.Drawing.Point(21, 294);
            this.chkAllReplies.Name = "chkAllReplies";
            this.chkAllReplies.Size = new System.Drawing.Size(269, 17);
            this.chkAllReplies.TabIndex = 5;
            this.chkAllReplies.Text = "Growl all @replies and mentions to me, from anyone";
            this.chkAllReplies.UseVisualStyleBackColor = true;
            this.chkAllReplies.CheckedChanged += new System.EventHandler(this.chkAllReplies_CheckedChanged);
            // 
            // lstFriendChecklist
            // 
            this.lstFriendChecklist.CheckOnClick = true;
            this.lstFriendChecklist.Enabled = false;
            this.lstFriendChecklist.FormattingEnabled = true;
            this.lstFriendChecklist.Location = new System.Drawing.Point(12, 43);
            this.lstFriendChecklist.Name = "lstFriendChecklist";
            this.lstFriendChecklist.Size = new System.Drawing.Size(340, 184);
            this.lstFriendChecklist.Sorted = true;
            this.lstFriendChecklist.TabIndex = 2;
            this.lstFriendChecklist.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lstFriendChecklist_ItemCheck);
            // 
            // chkOtherReplies
            // 
            this.chkOtherReplies.AutoSize = true;
            this.chkOtherReplies.Location = new System.Drawing.Point(21, 315);
            this.chkOtherReplies.Name = "chkOtherReplies";
            this.chkOtherReplies.Size = new System.Drawing.Size(132, 17);
            this.chkOtherReplies.TabIndex = 6;
            this.chkOtherReplies.Text = "Growl @replies sent to";
            this.chkOtherReplies.UseVisualStyleBackColor = true;
            this.chkOtherReplies.CheckedChanged += new System.EventHandler(this.chkOtherReplies_CheckedChanged);
            // 
            // lblMissedTweets
            // 
            this.lblMissedTweets.AutoSize = true;
            this.lblMissedTweets.Location = new System.Drawing.Point(14, 389);
            this.lblMissedTweets.Name = "lblMissedTweets";
            this.lblMissedTweets.Size = new System.Drawing.Size(78, 13);
            this.lblMissedTweets.TabIndex = 4;
            this.lblMissedTweets.Text = "Missed Tweets";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 335);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(29, 13);
            this.label2.TabIndex = 23;
            this.label2.Text = "DMs";
            // 
            // lblFriends
            // 
            this.lblFriends.AutoSize = true;
            this.lblFriends.Location = new System.Drawing.Point(14, 26);
            this.lblFriends.Name = "lblFriends";
            this.lblFriends.Size = new System.Drawing.Size(290, 13);
            this.lblFriends.TabIndex = 16;
            this.lblFriends.Text = "Select the friends and lists whose tweets you\'d like Growled.";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 257);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(152, 13);
            this.label1.TabIndex = 20;
            this.label1.Text = "Replies / Mentions / Retweets";
            // 
            // lblChooseAccount
            // 
            this.lblChooseAccount.Location = new System.Drawing.Point(8, 4);
            this.lblChooseAccount.Name = "lblChooseAccount";
            this.lblChooseAccount.Size = new System.Drawing.Size(351, 442);
            this.lblChooseAccount.TabIndex = 28;
            this.lblChooseAccount.Text = "Select an Account to Begin";
            this.lblChooseAccount.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblChooseAccount.Visible = false;
            // 
            // lstListChecklist
            // 
            this.lstListChecklist.ContextMenuStrip = this.cmenuLists;
            this.lstListChecklist.Enabled = false;
            this.lstListChecklist.FormattingEnabled = true;
            this.lstListChecklist.Location = new System.Drawing.Point(12, 43);
            this.lstListChecklist.Name = "lstListChecklist";
            this.lstListChecklist.Size = new System.Drawing.Size(340, 184);
            this.lstListChecklist.Sorted = true;
            this.lstListChecklist.TabIndex = 32;
            this.lstListChecklist.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lstListChecklist_ItemCheck);
            // 
            // cmenuLists
            // 
            this.cmenuLists.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuDetail});
            this.cmenuLists.Name = "cmenuLists";
            this.cmenuLists.Size = new System.Drawing.Size(119, 26);
            // 
            // mnuDetail
            // 
            this.mnuDetail.Name = "mnuDetail";
            this.mnuDetail.Size = new System.Drawing.Size(118, 22);
            this.mnuDetail.Text = "Details...";
            this.mnuDetail.Click += new System.EventHandler(this.mnuDetail_Click);
            // 
            // btnRemoveAccount
            // 
            this.btnRemoveAccount.Location = new System.Drawing.Point(100, 469);
            this.btnRemoveAccount.Name = "btnRemoveAccount";
            this.btnRemoveAccount.Size = new System.Drawing.Size(101, 23);
            this.btnRemoveAccount.TabIndex = 13;
            this.btnRemoveAccount.Text = "Remove Account";
            this.btnRemoveAccount.UseVisualStyleBackColor = true;
            this.btnRemoveAccount.Click += new System.EventHandler(this.btnRemoveAccount_Click);
            // 
            // btnAddAccount
            // 
            this.btnAddAccount.Location = new System.Drawing.Point(15, 469);
            this.btnAddAccount.Name = "btnAddAccount";
            this.btnAddAccount.Size = new System.Drawing.Size(81, 23);
            this.btnAddAccount.TabIndex = 12;
            this.btnAddAccount.Text = "Add Account";
            this.btnAddAccount.UseVisualStyleBackColor = true;
            this.btnAddAccount.Click += new System.EventHandler(this.btnAddAccount_Click);
            // 
            // lstAccounts
            // 
            this.lstAccounts.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.lstAccounts.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lstAccounts.FormattingEnabled = true;
            this.lstAccounts.ItemHeight = 45;
            this.lstAccounts.Location = new System.Drawing.Point(15, 11);
            this.lstAccounts.Name = "lstAccounts";
            this.lstAccounts.Size = new System.Drawing.Size(188, 454);
            this.lstAccounts.TabIndex = 1;
            this.lstAccounts.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.lstAccounts_DrawItem);
            this.lstAccounts.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.lstAccounts_MeasureItem);
            this.lstAccounts.SelectedIndexChanged += new System.EventHandler(this.lstAccounts_SelectedIndexChanged);
            // 
            // tabSearch
            // 
            this.tabSearch.Controls.Add(this.lblTrendsLastUpdated);
            this.tabSearch.Controls.Add(this.lblSearchWhiteLine);
            this.tabSearch.Controls.Add(this.lblTrendsWhiteLine);
            this.tabSearch.Controls.Add(this.lblTrendsBlackLine);
            this.tabSearch.Controls.Add(this.lblTrends);
            this.tabSearch.Controls.Add(this.lblSearch);
            this.tabSearch.Controls.Add(this.pnlTrends);
            this.tabSearch.Controls.Add(this.label6);
            this.tabSearch.Controls.Add(this.btnRemove);
            this.tabSearch.Controls.Add(this.btnAdd);
            this.tabSearch.Controls.Add(this.lblSearchQueries);
            this.tabSearch.Controls.Add(this.lstSearchTerms);
            this.tabSearch.Controls.Add(this.lblNoTrends);
            this.tabSearch.Location = new System.Drawing.Point(4, 22);
            this.tabSearch.Name = "tabSearch";
            this.tabSearch.Padding = new System.Windows.Forms.Padding(3);
            this.tabSearch.Size = new System.Drawing.Size(583, 499);
            this.tabSearch.TabIndex = 3;
            this.tabSearch.Text = "Search";
            this.tabSearch.UseVisualStyleBackColor = true;
            // 
            // lblTrendsLastUpdated
            // 
            this.lblTrendsLastUpdated.AutoEllipsis = true;
            this.lblTrendsLastUpdated.Enabled = false;
            this.lblTrendsLastUpdated.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTrendsLastUpdated.Location = new System.Drawing.Point(101, 463);
            this.lblTrendsLastUpdated.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.lblTrendsLastUpdated.Name = "lblTrendsLastUpdated";
            this.lblTrendsLastUpdated.Size = new System.Drawing.Size(353, 13);
            this.lblTrendsLastUpdated.TabIndex = 13;
            this.lblTrendsLastUpdated.Text = "Last Updated:";
            this.lblTrendsLastUpdated.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.lblTrendsLastUpdated.Visible = false;
            // 
            // lblSearchWhiteLine
            // 
            this.lblSearchWhiteLine.BackColor = System.Drawing.SystemColors.Window;
            this.lblSearchWhiteLine.Location = new System.Drawing.Point(32, 188);
            this.lblSearchWhiteLine.Name = "lblSearchWhiteLine";
            this.lblSearchWhiteLine.Size = new System.Drawing.Size(62, 1);
            this.lblSearchWhiteLine.TabIndex = 12;
            // 
            // lblTrendsWhiteLine
            // 
            this.lblTrendsWhiteLine.BackColor = System.Drawing.SystemColors.Window;
            this.lblTrendsWhiteLine.Location = new System.Drawing.Point(32, 457);
            this.lblTrendsWhiteLine.Name = "lblTrendsWhiteLine";
            this.lblTrendsWhiteLine.Size = new System.Drawing.Size(62, 1);
            this.lblTrendsWhiteLine.TabIndex = 11;
            // 
            // lblTrendsBlackLine
            // 
            this.lblTrendsBlackLine.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblTrendsBlackLine.Location = new System.Drawing.Point(95, 457);
            this.lblTrendsBlackLine.Name = "lblTrendsBlackLine";
            this.lblTrendsBlackLine.Size = new System.Drawing.Size(359, 1);
            this.lblTrendsBlackLine.TabIndex = 10;
            // 
            // lblTrends
            // 
            this.lblTrends.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblTrends.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTrends.Location = new System.Drawing.Point(31, 457);
            this.lblTrends.Name = "lblTrends";
            this.lblTrends.Size = new System.Drawing.Size(64, 23);
            this.lblTrends.TabIndex = 9;
            this.lblTrends.Text = "Trends";
            this.lblTrends.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblSearch
            // 
            this.lblSearch.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblSearch.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSearch.Location = new System.Drawing.Point(31, 188);
            this.lblSearch.Name = "lblSearch";
            this.lblSearch.Size = new System.Drawing.Size(64, 23);
            this.lblSearch.TabIndex = 8;
            this.lblSearch.Text = "Search";
            this.lblSearch.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pnlTrends
            // 
            this.pnlTrends.AutoScroll = true;
            this.pnlTrends.ColumnCount = 2;
            this.pnlTrends.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.pnlTrends.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.pnlTrends.Location = new System.Drawing.Point(31, 259);
            this.pnlTrends.Name = "pnlTrends";
            this.pnlTrends.RowCount = 5;
            this.pnlTrends.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.pnlTrends.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.pnlTrends.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.pnlTrends.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.pnlTrends.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.pnlTrends.Size = new System.Drawing.Size(458, 199);
            this.pnlTrends.TabIndex = 6;
            this.pnlTrends.Visible = false;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(28, 234);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(186, 13);
            this.label6.TabIndex = 5;
            this.label6.Text = "You can also choose a trending topic:";
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point(298, 195);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(75, 23);
            this.btnRemove.TabIndex = 3;
            this.btnRemove.Text = "Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(379, 195);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(75, 23);
            this.btnAdd.TabIndex = 2;
            this.btnAdd.Text = "Add...";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // lblSearchQueries
            // 
            this.lblSearchQueries.AutoSize = true;
            this.lblSearchQueries.Location = new System.Drawing.Point(28, 22);
            this.lblSearchQueries.Name = "lblSearchQueries";
            this.lblSearchQueries.Size = new System.Drawing.Size(318, 13);
            this.lblSearchQueries.TabIndex = 2;
            this.lblSearchQueries.Text = "Trowl is set up to growl the search results for the following queries:";
            // 
            // lstSearchTerms
            // 
            this.lstSearchTerms.FormattingEnabled = true;
            this.lstSearchTerms.Location = new System.Drawing.Point(31, 42);
            this.lstSearchTerms.Name = "lstSearchTerms";
            this.lstSearchTerms.Size = new System.Drawing.Size(423, 147);
            this.lstSearchTerms.Sorted = true;
            this.lstSearchTerms.TabIndex = 1;
            // 
            // lblNoTrends
            // 
            this.lblNoTrends.AutoSize = true;
            this.lblNoTrends.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNoTrends.Location = new System.Drawing.Point(118, 334);
            this.lblNoTrends.Name = "lblNoTrends";
            this.lblNoTrends.Size = new System.Drawing.Size(250, 16);
            this.lblNoTrends.TabIndex = 7;
            this.lblNoTrends.Text = "Trends not Available or Not Yet Updated";
            // 
            // tabSpam
            // 
            this.tabSpam.Controls.Add(this.pnlSpamCriteria);
            this.tabSpam.Controls.Add(this.lblSpam);
            this.tabSpam.Controls.Add(this.chkFlagSpam);
            this.tabSpam.Location = new System.Drawing.Point(4, 22);
            this.tabSpam.Name = "tabSpam";
            this.tabSpam.Padding = new System.Windows.Forms.Padding(3);
            this.tabSpam.Size = new System.Drawing.Size(583, 499);
            this.tabSpam.TabIndex = 4;
            this.tabSpam.Text = "Spam";
            this.tabSpam.UseVisualStyleBackColor = true;
            // 
            // pnlSpamCriteria
            // 
            this.pnlSpamCriteria.ColumnCount = 2;
            this.pnlSpamCriteria.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.pnlSpamCriteria.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.pnlSpamCriteria.Controls.Add(this.chkFlagZeroZero, 1, 0);
            this.pnlSpamCriteria.Controls.Add(this.label10, 0, 0);
            this.pnlSpamCriteria.Enabled = false;
            this.pnlSpamCriteria.Location = new System.Drawing.Point(45, 95);
            this.pnlSpamCriteria.Name = "pnlSpamCriteria";
            this.pnlSpamCriteria.RowCount = 2;
            this.pnlSpamCriteria.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.pnlSpamCriteria.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.pnlSpamCriteria.Size = new System.Drawing.Size(470, 100);
            this.pnlSpamCriteria.TabIndex = 3;
            // 
            // chkFlagZeroZero
            // 
            this.chkFlagZeroZero.AutoSize = true;
            this.chkFlagZeroZero.Location = new System.Drawing.Point(194, 3);
            this.chkFlagZeroZero.Name = "chkFlagZeroZero";
            this.chkFlagZeroZero.Padding = new System.Windows.Forms.Padding(0, 1, 0, 0);
            this.chkFlagZeroZero.Size = new System.Drawing.Size(78, 18);
            this.chkFlagZeroZero.TabIndex = 1;
            this.chkFlagZeroZero.Text = "Auto-report";
            this.chkFlagZeroZero.UseVisualStyleBackColor = true;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(3, 0);
            this.label10.Name = "label10";
            this.label10.Padding = new System.Windows.Forms.Padding(0, 5, 5, 0);
            this.label10.Size = new System.Drawing.Size(185, 18);
            this.label10.TabIndex = 2;
            this.label10.Text = "* Users with 0 friends and 0 followers";
            // 
            // lblSpam
            // 
            this.lblSpam.AutoSize = true;
            this.lblSpam.Location = new System.Drawing.Point(20, 21);
            this.lblSpam.MaximumSize = new System.Drawing.Size(500, 0);
            this.lblSpam.Name = "lblSpam";
            this.lblSpam.Size = new System.Drawing.Size(495, 39);
            this.lblSpam.TabIndex = 2;
            this.lblSpam.Text = resources.GetString("lblSpam.Text");
            // 
            // chkFlagSpam
            // 
            this.chkFlagSpam.AutoSize = true;
            this.chkFlagSpam.Location = new System.Drawing.Point(23, 72);
            this.chkFlagSpam.Name = "chkFlagSpam";
            this.chkFlagSpam.Size = new System.Drawing.Size(340, 17);
            this.chkFlagSpam.TabIndex = 0;
            this.chkFlagSpam.Text = "Detect Possible Spam Tweets or Users, using the following criteria:";
            this.chkFlagSpam.UseVisualStyleBackColor = true;
            this.chkFlagSpam.CheckedChanged += new System.EventHandler(this.chkFlagSpam_CheckedChanged);
            // 
            // tabStartup
            // 
            this.tabStartup.Controls.Add(this.chkShowGrowlAlert);
            this.tabStartup.Controls.Add(this.chkPauseOnIdle);
            this.tabStartup.Controls.Add(this.chkForceTweetInterval);
            this.tabStartup.Controls.Add(this.picExclamation);
            this.tabStartup.Controls.Add(this.txtHotkey);
            this.tabStartup.Controls.Add(this.chkHotkey);
            this.tabStartup.Controls.Add(this.chkAutoSilence);
            this.tabStartup.Controls.Add(this.chkAlwaysCheckTweets);
            this.tabStartup.Controls.Add(this.grpAdvancedNotificationSettings);
            this.tabStartup.Controls.Add(this.lblNotificationSettings);
            this.tabStartup.Controls.Add(this.lblGeneral);
            this.tabStartup.Controls.Add(this.label9);
            this.tabStartup.Controls.Add(this.chkShowAccountImage);
            this.tabStartup.Controls.Add(this.chkShowAccountName);
            this.tabStartup.Controls.Add(this.lblMin);
            this.tabStartup.Controls.Add(this.txtInterval);
            this.tabStartup.Controls.Add(this.lblInterval);
            this.tabStartup.Controls.Add(this.chkNewVersionCheck);
            this.tabStartup.Controls.Add(this.chkAutoLogin);
            this.tabStartup.Location = new System.Drawing.Point(4, 22);
            this.tabStartup.Name = "tabStartup";
            this.tabStartup.Padding = new System.Windows.Forms.Padding(3);
            this.tabStartup.Size = new System.Drawing.Size(583, 499);
            this.tabStartup.TabIndex = 1;
            this.tabStartup.Text = "Trowl";
            this.tabStartup.UseVisualStyleBackColor = true;
            // 
            // chkShowGrowlAlert
            // 
            this.chkShowGrowlAlert.AutoSize = true;
            this.chkShowGrowlAlert.Location = new System.Drawing.Point(35, 144);
            this.chkShowGrowlAlert.Name = "chkShowGrowlAlert";
            this.chkShowGrowlAlert.Size = new System.Drawing.Size(173, 17);
            this.chkShowGrowlAlert.TabIndex = 36;
            this.chkShowGrowlAlert.Text = "Show alert if Growl isn\'t running";
            this.chkShowGrowlAlert.UseVisualStyleBackColor = true;
            // 
            // chkPauseOnIdle
            // 
            this.chkPauseOnIdle.AutoSize = true;
            this.chkPauseOnIdle.Location = new System.Drawing.Point(55, 89);
            this.chkPauseOnIdle.Name = "chkPauseOnIdle";
            this.chkPauseOnIdle.Size = new System.Drawing.Size(142, 17);
            this.chkPauseOnIdle.TabIndex = 35;
            this.chkPauseOnIdle.Text = "Pause notifications if idle";
            this.chkPauseOnIdle.UseVisualStyleBackColor = true;
            // 
            // chkForceTweetInterval
            // 
            this.chkForceTweetInterval.AutoSize = true;
            this.chkForceTweetInterval.Location = new System.Drawing.Point(55, 66);
            this.chkForceTweetInterval.Name = "chkForceTweetInterval";
            this.chkForceTweetInterval.Size = new System.Drawing.Size(193, 17);
            this.chkForceTweetInterval.TabIndex = 34;
            this.chkForceTweetInterval.Text = "Force tweets to use this interval too";
            this.chkForceTweetInterval.UseVisualStyleBackColor = true;
            // 
            // picExclamation
            // 
            this.picExclamation.Image = global::Trowl.Properties.Resources.exclamation_icon;
            this.picExclamation.Location = new System.Drawing.Point(329, 206);
            this.picExclamation.Name = "picExclamation";
            this.picExclamation.Size = new System.Drawing.Size(21, 23);
            this.picExclamation.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picExclamation.TabIndex = 33;
            this.picExclamation.TabStop = false;
            this.tipHotkeyWarning.SetToolTip(this.picExclamation, "If you proceed, the hotkey may not work, or may override the existing hotkey.");
            this.picExclamation.Visible = false;
            // 
            // txtHotkey
            // 
            this.txtHotkey.Enabled = false;
            this.txtHotkey.Location = new System.Drawing.Point(223, 209);
            this.txtHotkey.Name = "txtHotkey";
            this.txtHotkey.Size = new System.Drawing.Size(100, 20);
            this.txtHotkey.TabIndex = 6;
            this.txtHotkey.Enter += new System.EventHandler(this.txtHotkey_Enter);
            this.txtHotkey.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox1_KeyDown);
            this.txtHotkey.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox1_KeyPress);
            this.txtHotkey.Leave += new System.EventHandler(this.txtHotkey_Leave);
            // 
            // chkHotkey
            // 
            this.chkHotkey.AutoSize = true;
            this.chkHotkey.Location = new System.Drawing.Point(35, 211);
            this.chkHotkey.Name = "chkHotkey";
            this.chkHotkey.Size = new System.Drawing.Size(189, 17);
            this.chkHotkey.TabIndex = 5;
            this.chkHotkey.Text = "Use a hotkey to open New Tweet:";
            this.chkHotkey.UseVisualStyleBackColor = true;
            this.chkHotkey.CheckedChanged += new System.EventHandler(this.chkHotkey_CheckedChanged);
            // 
            // chkAutoSilence
            // 
            this.chkAutoSilence.AutoSize = true;
            this.chkAutoSilence.Location = new System.Drawing.Point(35, 186);
            this.chkAutoSilence.Name = "chkAutoSilence";
            this.chkAutoSilence.Size = new System.Drawing.Size(262, 17);
            this.chkAutoSilence.TabIndex = 4;
            this.chkAutoSilence.Text = "Automatically Silence when computer enters sleep";
            this.chkAutoSilence.UseVisualStyleBackColor = true;
            // 
            // chkAlwaysCheckTweets
            // 
            this.chkAlwaysCheckTweets.AutoSize = true;
            this.chkAlwaysCheckTweets.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkAlwaysCheckTweets.Location = new System.Drawing.Point(258, 247);
            this.chkAlwaysCheckTweets.Name = "chkAlwaysCheckTweets";
            this.chkAlwaysCheckTweets.Size = new System.Drawing.Size(285, 17);
            this.chkAlwaysCheckTweets.TabIndex = 10;
            this.chkAlwaysCheckTweets.Text = "Check for new tweets, even if notifications are pending";
            this.chkAlwaysCheckTweets.UseVisualStyleBackColor = true;
            this.chkAlwaysCheckTweets.Visible = false;
            // 
            // grpAdvancedNotificationSettings
            // 
            this.grpAdvancedNotificationSettings.Controls.Add(this.lblConcurrentSearch);
            this.grpAdvancedNotificationSettings.Controls.Add(this.numConcurrentSearch);
            this.grpAdvancedNotificationSettings.Controls.Add(this.lblConcurrentTweets);
            this.grpAdvancedNotificationSettings.Controls.Add(this.label5);
            this.grpAdvancedNotificationSettings.Controls.Add(this.lblConcurrent);
            this.grpAdvancedNotificationSettings.Controls.Add(this.numConcurrent);
            this.grpAdvancedNotificationSettings.Controls.Add(this.chkMultiNewTweetGrowls);
            this.grpAdvancedNotificationSettings.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpAdvancedNotificationSettings.Location = new System.Drawing.Point(18, 370);
            this.grpAdvancedNotificationSettings.Name = "grpAdvancedNotificationSettings";
            this.grpAdvancedNotificationSettings.Size = new System.Drawing.Size(547, 115);
            this.grpAdvancedNotificationSettings.TabIndex = 32;
            this.grpAdvancedNotificationSettings.TabStop = false;
            this.grpAdvancedNotificationSettings.Text = "Advanced Notification Settings";
            // 
            // lblConcurrentSearch
            // 
            this.lblConcurrentSearch.AutoSize = true;
            this.lblConcurrentSearch.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblConcurrentSearch.Location = new System.Drawing.Point(486, 28);
            this.lblConcurrentSearch.Name = "lblConcurrentSearch";
            this.lblConcurrentSearch.Size = new System.Drawing.Size(55, 13);
            this.lblConcurrentSearch.TabIndex = 33;
            this.lblConcurrentSearch.Text = "Searches:";
            this.lblConcurrentSearch.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.lblConcurrentSearch.Visible = false;
            // 
            // numConcurrentSearch
            // 
            this.numConcurrentSearch.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.numConcurrentSearch.Location = new System.Drawing.Point(256, 20);
            this.numConcurrentSearch.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numConcurrentSearch.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numConcurrentSearch.Name = "numConcurrentSearch";
            this.numConcurrentSearch.Size = new System.Drawing.Size(49, 20);
            this.numConcurrentSearch.TabIndex = 32;
            this.numConcurrentSearch.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // lblConcurrentTweets
            // 
            this.lblConcurrentTweets.AutoSize = true;
            this.lblConcurrentTweets.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblConcurrentTweets.Location = new System.Drawing.Point(447, 46);
            this.lblConcurrentTweets.Name = "lblConcurrentTweets";
            this.lblConcurrentTweets.Size = new System.Drawing.Size(45, 13);
            this.lblConcurrentTweets.TabIndex = 31;
            this.lblConcurrentTweets.Text = "Tweets:";
            this.lblConcurrentTweets.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.lblConcurrentTweets.Visible = false;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(34, 67);
            this.label5.MaximumSize = new System.Drawing.Size(400, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(374, 39);
            this.label5.TabIndex = 30;
            this.label5.Text = "Selecting this option will add a Growl notification type for each of your Twitter" +
    " accounts. This allows you to configure different displays and settings for each" +
    " account.";
            // 
            // lblConcurrent
            // 
            this.lblConcurrent.AutoSize = true;
            this.lblConcurrent.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblConcurrent.Location = new System.Drawing.Point(12, 22);
            this.lblConcurrent.Name = "lblConcurrent";
            this.lblConcurrent.Size = new System.Drawing.Size(242, 13);
            this.lblConcurrent.TabIndex = 27;
            this.lblConcurrent.Text = "Number of search notifications on screen at once:";
            // 
            // numConcurrent
            // 
            this.numConcurrent.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.numConcurrent.Location = new System.Drawing.Point(492, 44);
            this.numConcurrent.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numConcurrent.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numConcurrent.Name = "numConcurrent";
            this.numConcurrent.Size = new System.Drawing.Size(49, 20);
            this.numConcurrent.TabIndex = 9;
            this.numConcurrent.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numConcurrent.Visible = false;
            // 
            // chkMultiNewTweetGrowls
            // 
            this.chkMultiNewTweetGrowls.AutoSize = true;
            this.chkMultiNewTweetGrowls.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkMultiNewTweetGrowls.Location = new System.Drawing.Point(14, 47);
            this.chkMultiNewTweetGrowls.Name = "chkMultiNewTweetGrowls";
            this.chkMultiNewTweetGrowls.Size = new System.Drawing.Size(307, 17);
            this.chkMultiNewTweetGrowls.TabIndex = 11;
            this.chkMultiNewTweetGrowls.Text = "Configure \"New Tweet\" growls separately for each account";
            this.chkMultiNewTweetGrowls.UseVisualStyleBackColor = true;
            // 
            // lblNotificationSettings
            // 
            this.lblNotificationSettings.AutoSize = true;
            this.lblNotificationSettings.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNotificationSettings.Location = new System.Drawing.Point(15, 249);
            this.lblNotificationSettings.Name = "lblNotificationSettings";
            this.lblNotificationSettings.Size = new System.Drawing.Size(121, 15);
            this.lblNotificationSettings.TabIndex = 31;
            this.lblNotificationSettings.Text = "Notification Settings";
            // 
            // lblGeneral
            // 
            this.lblGeneral.AutoSize = true;
            this.lblGeneral.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblGeneral.Location = new System.Drawing.Point(15, 24);
            this.lblGeneral.Name = "lblGeneral";
            this.lblGeneral.Size = new System.Drawing.Size(51, 15);
            this.lblGeneral.TabIndex = 30;
            this.lblGeneral.Text = "General";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(32, 272);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(294, 26);
            this.label9.TabIndex = 24;
            this.label9.Text = "Your tweets can show which account they were pulled from. \r\nThis is especially use" +
    "ful if you have multiple accounts set up.";
            // 
            // chkShowAccountImage
            // 
            this.chkShowAccountImage.AutoSize = true;
            this.chkShowAccountImage.Location = new System.Drawing.Point(55, 326);
            this.chkShowAccountImage.Name = "chkShowAccountImage";
            this.chkShowAccountImage.Size = new System.Drawing.Size(268, 17);
            this.chkShowAccountImage.TabIndex = 8;
            this.chkShowAccountImage.Text = "Display the icon for the account it was received on.";
            this.chkShowAccountImage.UseVisualStyleBackColor = true;
            // 
            // chkShowAccountName
            // 
            this.chkShowAccountName.AutoSize = true;
            this.chkShowAccountName.Location = new System.Drawing.Point(55, 303);
            this.chkShowAccountName.Name = "chkShowAccountName";
            this.chkShowAccountName.Size = new System.Drawing.Size(271, 17);
            this.chkShowAccountName.TabIndex = 7;
            this.chkShowAccountName.Text = "Display the name of the account it was received on.";
            this.chkShowAccountName.UseVisualStyleBackColor = true;
            // 
            // lblMin
            // 
            this.lblMin.AutoSize = true;
            this.lblMin.Location = new System.Drawing.Point(272, 44);
            this.lblMin.Name = "lblMin";
            this.lblMin.Size = new System.Drawing.Size(52, 13);
            this.lblMin.TabIndex = 19;
            this.lblMin.Text = "minute(s).";
            // 
            // txtInterval
            // 
            this.txtInterval.Location = new System.Drawing.Point(243, 40);
            this.txtInterval.MaxLength = 4;
            this.txtInterval.Name = "txtInterval";
            this.txtInterval.Size = new System.Drawing.Size(29, 20);
            this.txtInterval.TabIndex = 1;
            this.txtInterval.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtInterval_KeyPress);
            // 
            // lblInterval
            // 
            this.lblInterval.AutoSize = true;
            this.lblInterval.Location = new System.Drawing.Point(32, 44);
            this.lblInterval.Name = "lblInterval";
            this.lblInterval.Size = new System.Drawing.Size(212, 13);
            this.lblInterval.TabIndex = 17;
            this.lblInterval.Text = "Check for new search and list results every:";
            // 
            // chkNewVersionCheck
            // 
            this.chkNewVersionCheck.AutoSize = true;
            this.chkNewVersionCheck.Location = new System.Drawing.Point(35, 165);
            this.chkNewVersionCheck.Name = "chkNewVersionCheck";
            this.chkNewVersionCheck.Size = new System.Drawing.Size(214, 17);
            this.chkNewVersionCheck.TabIndex = 3;
            this.chkNewVersionCheck.Text = "Check for new versions when logging in";
            this.chkNewVersionCheck.UseVisualStyleBackColor = true;
            // 
            // chkAutoLogin
            // 
            this.chkAutoLogin.AutoSize = true;
            this.chkAutoLogin.Location = new System.Drawing.Point(35, 124);
            this.chkAutoLogin.Name = "chkAutoLogin";
            this.chkAutoLogin.Size = new System.Drawing.Size(203, 17);
            this.chkAutoLogin.TabIndex = 2;
            this.chkAutoLogin.Text = "Login Automatically when Trowl starts";
            this.chkAutoLogin.UseVisualStyleBackColor = true;
            // 
            // tabAbout
            // 
            this.tabAbout.Controls.Add(this.btnBackupSettings);
            this.tabAbout.Controls.Add(this.label8);
            this.tabAbout.Controls.Add(this.lnkGoogleGroup);
            this.tabAbout.Controls.Add(this.label7);
            this.tabAbout.Controls.Add(this.lnkTwitter);
            this.tabAbout.Controls.Add(this.label4);
            this.tabAbout.Controls.Add(this.lblLink);
            this.tabAbout.Controls.Add(this.lblCredits);
            this.tabAbout.Controls.Add(this.lblVersion);
            this.tabAbout.Controls.Add(this.lblAppName);
            this.tabAbout.Controls.Add(this.picTrowlLogo);
            this.tabAbout.Location = new System.Drawing.Point(4, 22);
            this.tabAbout.Name = "tabAbout";
            this.tabAbout.Padding = new System.Windows.Forms.Padding(3);
            this.tabAbout.Size = new System.Drawing.Size(583, 499);
            this.tabAbout.TabIndex = 2;
            this.tabAbout.Text = "About";
            this.tabAbout.UseVisualStyleBackColor = true;
            // 
            // btnBackupSettings
            // 
            this.btnBackupSettings.Location = new System.Drawing.Point(17, 460);
            this.btnBackupSettings.Name = "btnBackupSettings";
            this.btnBackupSettings.Size = new System.Drawing.Size(116, 23);
            this.btnBackupSettings.TabIndex = 1;
            this.btnBackupSettings.Text = "Backup Settings";
            this.btnBackupSettings.UseVisualStyleBackColor = true;
            this.btnBackupSettings.Click += new System.EventHandler(this.btnBackupSettings_Click);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(326, 147);
            this.label8.MaximumSize = new System.Drawing.Size(225, 0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(206, 26);
            this.label8.TabIndex = 9;
            this.label8.Text = "Special thanks to @test_helper, and everyone who takes the time to help test!";
            this.label8.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lnkGoogleGroup
            // 
            this.lnkGoogleGroup.AutoSize = true;
            this.lnkGoogleGroup.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lnkGoogleGroup.Location = new System.Drawing.Point(299, 297);
            this.lnkGoogleGroup.Name = "lnkGoogleGroup";
            this.lnkGoogleGroup.Size = new System.Drawing.Size(125, 14);
            this.lnkGoogleGroup.TabIndex = 8;
            this.lnkGoogleGroup.TabStop = true;
            this.lnkGoogleGroup.Text = "Trowl\'s Google Group";
            this.lnkGoogleGroup.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabel_LinkClicked);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(134, 297);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(168, 14);
            this.label7.TabIndex = 7;
            this.label7.Text = "Get Help or Give Feedback at";
            // 
            // lnkTwitter
            // 
            this.lnkTwitter.AutoSize = true;
            this.lnkTwitter.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lnkTwitter.Location = new System.Drawing.Point(297, 274);
            this.lnkTwitter.Name = "lnkTwitter";
            this.lnkTwitter.Size = new System.Drawing.Size(116, 14);
            this.lnkTwitter.TabIndex = 6;
            this.lnkTwitter.TabStop = true;
            this.lnkTwitter.Text = "@TrowlForWindows";
            this.lnkTwitter.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabel_LinkClicked);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(145, 275);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(154, 14);
            this.label4.TabIndex = 5;
            this.label4.Text = "Follow Trowl on Twitter at";
            // 
            // lblLink
            // 
            this.lblLink.AutoSize = true;
            this.lblLink.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblLink.Location = new System.Drawing.Point(360, 194);
            this.lblLink.Name = "lblLink";
            this.lblLink.Size = new System.Drawing.Size(149, 14);
            this.lblLink.TabIndex = 4;
            this.lblLink.TabStop = true;
            this.lblLink.Text = "http://dorvira.example/trowl";
            this.lblLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabel_LinkClicked);
            // 
            // lblCredits
            // 
            this.lblCredits.AutoSize = true;
            this.lblCredits.Location = new System.Drawing.Point(335, 104);
            this.lblCredits.Name = "lblCredits";
            this.lblCredits.Size = new System.Drawing.Size(195, 26);
            this.lblCredits.TabIndex = 3;
            this.lblCredits.Text = "Designed and Developed by @dorvira\r\nTrowl logo designed by @ralnedor";
            this.lblCredits.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Location = new System.Drawing.Point(411, 81);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(13, 13);
            this.lblVersion.TabIndex = 2;
            this.lblVersion.Text = "v";
            // 
            // lblAppName
            // 
            this.lblAppName.AutoSize = true;
            this.lblAppName.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAppName.Location = new System.Drawing.Point(393, 52);
            this.lblAppName.Name = "lblAppName";
            this.lblAppName.Size = new System.Drawing.Size(72, 29);
            this.lblAppName.TabIndex = 1;
            this.lblAppName.Text = "Trowl";
            // 
            // picTrowlLogo
            // 
            this.picTrowlLogo.Image = global::Trowl.Properties.Resources.about_trowl_new;
            this.picTrowlLogo.Location = new System.Drawing.Point(46, 30);
            this.picTrowlLogo.Name = "picTrowlLogo";
            this.picTrowlLogo.Size = new System.Drawing.Size(274, 200);
            this.picTrowlLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picTrowlLogo.TabIndex = 0;
            this.picTrowlLogo.TabStop = false;
            // 
            // tipDMHelp
            // 
            this.tipDMHelp.AutoPopDelay = 30000;
            this.tipDMHelp.InitialDelay = 0;
            this.tipDMHelp.ReshowDelay = 100;
            this.tipDMHelp.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.tipDMHelp.ToolTipTitle = "DM Communication";
            // 
            // cmenuTrends
            // 
            this.cmenuTrends.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addToSearchListToolStripMenuItem,
            this.viewSearchResultsToolStripMenuItem});
            this.cmenuTrends.Name = "cmenuTrends";
            this.cmenuTrends.Size = new System.Drawing.Size(187, 48);
            // 
            // addToSearchListToolStripMenuItem
            // 
            this.addToSearchListToolStripMenuItem.Name = "addToSearchListToolStripMenuItem";
            this.addToSearchListToolStripMenuItem.Size = new System.Drawing.Size(186, 22);
            this.addToSearchListToolStripMenuItem.Text = "Add to Search List";
            this.addToSearchListToolStripMenuItem.Click += new System.EventHandler(this.addToSearchListToolStripMenuItem_Click);
            // 
            // viewSearchResultsToolStripMenuItem
            // 
            this.viewSearchResultsToolStripMenuItem.Name = "viewSearchResultsToolStripMenuItem";
            this.viewSearchResultsToolStripMenuItem.Size = new System.Drawing.Size(186, 22);
            this.viewSearchResultsToolStripMenuItem.Text = "View Search Results...";
            this.viewSearchResultsToolStripMenuItem.Click += new System.EventHandler(this.viewSearchResultsToolStripMenuItem_Click);
            // 
            // tipHotkeyWarning
            // 
            this.tipHotkeyWarning.ToolTipTitle = "Hotkey may already be used.";
            // 
            // tipGeneric
            // 
            this.tipGeneric.Active = false;
            // 
            // TrowlSettings
            // 
            this.AcceptButton = this.btnSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(615, 576);
            this.Controls.Add(this.tabSettings);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TrowlSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Settings";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.TrowlSettings_FormClosed);
            this.Load += new System.EventHandler(this.TrowlSettings_Load);
            this.tabSettings.ResumeLayout(false);
            this.tabTweets.ResumeLayout(false);
            this.tabTweets.PerformLayout();
            this.pnlIcon.ResumeLayout(false);
            this.pnlIcon.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.pnlAccountSettings.ResumeLayout(false);
            this.pnlAccountSettings.PerformLayout();
            this.cmenuLists.ResumeLayout(false);
            this.tabSearch.ResumeLayout(false);
            this.tabSearch.PerformLayout();
            this.tabSpam.ResumeLayout(false);
            this.tabSpam.PerformLayout();
            this.pnlSpamCriteria.ResumeLayout(false);
            this.pnlSpamCriteria.PerformLayout();
            this.tabStartup.ResumeLayout(false);
            this.tabStartup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picExclamation)).EndInit();
            this.grpAdvancedNotificationSettings.ResumeLayout(false);
            this.grpAdvancedNotificationSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numConcurrentSearch)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numConcurrent)).EndInit();
            this.tabAbout.ResumeLayout(false);
            this.tabAbout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picTrowlLogo)).EndInit();
            this.cmenuTrends.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnCancel;
        private System.ComponentModel.BackgroundWorker bgRetrieveFriends;
        private System.Windows.Forms.TabControl tabSettings;
        private System.Windows.Forms.TabPage tabTweets;
        private System.Windows.Forms.TabPage tabStartup;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.CheckBox chkAllFriendsToggle;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox chkDM;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox chkAllReplies;
        private System.Windows.Forms.CheckBox chkOtherReplies;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblMin;
        private System.Windows.Forms.TextBox txtInterval;
        private System.Windows.Forms.Label lblInterval;
        private System.Windows.Forms.Label lblFriends;
        private System.Windows.Forms.CheckedListBox lstFriendChecklist;
        private System.Windows.Forms.CheckBox chkGrowlMissedTweets;
        private System.Windows.Forms.CheckBox chkAutoLogin;
        private System.Windows.Forms.TabPage tabAbout;
        private System.Windows.Forms.PictureBox picTrowlLogo;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Label lblAppName;
        private System.Windows.Forms.LinkLabel lblLink;
        private System.Windows.Forms.Label lblCredits;
        private System.Windows.Forms.CheckBox chkNewVersionCheck;
        private System.Windows.Forms.Label lblMissedTweets;
        private System.Windows.Forms.CheckBox chkMonitorDMs;
        private System.Windows.Forms.Label lblChooseAccount;
        private System.Windows.Forms.ListBox lstAccounts;
        private System.Windows.Forms.Button btnRemoveAccount;
        private System.Windows.Forms.Button btnAddAccount;
        private System.Windows.Forms.Panel pnlAccountSettings;
        private System.Windows.Forms.Label lblSeparaterBar;
        private System.Windows.Forms.Label lblDMHelp;
        private System.Windows.Forms.ToolTip tipDMHelp;
        private System.Windows.Forms.Panel pnlIcon;
        private System.Windows.Forms.CheckBox chkShowAccountName;
        private System.Windows.Forms.CheckBox chkShowAccountImage;
        private System.Windows.Forms.LinkLabel lnkGoogleGroup;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.LinkLabel lnkTwitter;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.CheckBox chkRetweets;
        private System.Windows.Forms.CheckedListBox lstListChecklist;
        private System.Windows.Forms.Label lblFriendsTab;
        private System.Windows.Forms.Label lblListsTab;
        private System.Windows.Forms.Label lblTabBlend;
        private System.Windows.Forms.ContextMenuStrip cmenuLists;
        private System.Windows.Forms.ToolStripMenuItem mnuDetail;
        private System.Windows.Forms.Label lblConcurrent;
        private System.Windows.Forms.NumericUpDown numConcurrent;
        private System.Windows.Forms.CheckBox chkAlwaysCheckTweets;
        private System.Windows.Forms.TabPage tabSearch;
        private System.Windows.Forms.ListBox lstSearchTerms;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Label lblSearchQueries;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TableLayoutPanel pnlTrends;
        private System.Windows.Forms.Label lblNoTrends;
        private System.Windows.Forms.Label lblSearch;
        private System.Windows.Forms.Label lblTrends;
        private System.Windows.Forms.Label lblTrendsBlackLine;
        private System.Windows.Forms.Label lblTrendsWhiteLine;
        private System.Windows.Forms.Label lblSearchWhiteLine;
        private System.Windows.Forms.Label lblTrendsLastUpdated;
        private System.Windows.Forms.ContextMenuStrip cmenuTrends;
        private System.Windows.Forms.ToolStripMenuItem addToSearchListToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewSearchResultsToolStripMenuItem;
        private System.Windows.Forms.ComboBox comboMissedTweets;
        private System.Windows.Forms.CheckBox chkMultiNewTweetGrowls;
        private System.Windows.Forms.Label lblNotificationSettings;
        private System.Windows.Forms.Label lblGeneral;
        private System.Windows.Forms.GroupBox grpAdvancedNotificationSettings;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button btnBackupSettings;
        private System.Windows.Forms.CheckBox chkUnsilenceToo;
        private System.Windows.Forms.CheckBox chkAutoSilence;
        private System.Windows.Forms.Label lblAPI;
        private System.Windows.Forms.TextBox txtHotkey;
        private System.Windows.Forms.CheckBox chkHotkey;
        private System.Windows.Forms.PictureBox picExclamation;
        private System.Windows.Forms.ToolTip tipHotkeyWarning;
        private System.Windows.Forms.ToolTip tipGeneric;
        private System.Windows.Forms.Label lblConcurrentSearch;
        private System.Windows.Forms.NumericUpDown numConcurrentSearch;
        private System.Windows.Forms.Label lblConcurrentTweets;
        private System.Windows.Forms.CheckBox chkPauseOnIdle;
        private System.Windows.Forms.CheckBox chkForceTweetInterval;
        private System.Windows.Forms.ComboBox comboNonfollowerReplies;
        private System.Windows.Forms.TabPage tabSpam;
        private System.Windows.Forms.CheckBox chkFlagZeroZero;
        private System.Windows.Forms.CheckBox chkFlagSpam;
        private System.Windows.Forms.TableLayoutPanel pnlSpamCriteria;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label lblSpam;
        private System.Windows.Forms.CheckBox chkShowGrowlAlert;
    }
}
