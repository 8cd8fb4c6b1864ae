namespace Trowl
{
    partial class NewTweet
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NewTweet));
            this.lblCounter = new System.Windows.Forms.Label();
            this.btnTweet = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblMask = new System.Windows.Forms.Label();
            this.pnlRetweet = new System.Windows.Forms.Panel();
            this.lblRetweetStatus = new System.Windows.Forms.Label();
            this.picRetweetAvatar = new System.Windows.Forms.PictureBox();
            this.lblRetweetTitle = new System.Windows.Forms.Label();
            this.toolStripTweetControls = new System.Windows.Forms.ToolStrip();
            this.tscbAccount = new System.Windows.Forms.ToolStripComboBox();
            this.btnLocation = new System.Windows.Forms.ToolStripButton();
            this.toolbtnQuoteTweet = new System.Windows.Forms.ToolStripButton();
            this.toolbtnShrinkUrls = new System.Windows.Forms.ToolStripButton();
            this.btnMedia = new System.Windows.Forms.ToolStripSplitButton();
            this.addPhotoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonTweetType = new System.Windows.Forms.ToolStripDropDownButton();
            this.replyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.retweetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pnlTools = new System.Windows.Forms.Panel();
            this.lstUsernames = new System.Windows.Forms.ListBox();
            this.lblShortLink = new System.Windows.Forms.Label();
            this.txtTweet = new UrlShorteningTextBox();
            this.pnlRetweet.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picRetweetAvatar)).BeginInit();
            this.toolStripTweetControls.SuspendLayout();
            this.pnlTools.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblCounter
            // 
            this.lblCounter.AutoSize = true;
            this.lblCounter.BackColor = System.Drawing.SystemColors.Window;
            this.lblCounter.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblCounter.Font = new System.Drawing.Font("Constantia", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCounter.Location = new System.Drawing.Point(11, 92);
            this.lblCounter.Margin = new System.Windows.Forms.Padding(0);
            this.lblCounter.MinimumSize = new System.Drawing.Size(56, 2);
            this.lblCounter.Name = "lblCounter";
            this.lblCounter.Padding = new System.Windows.Forms.Padding(2, 0, 0, 3);
            this.lblCounter.Size = new System.Drawing.Size(56, 38);
            this.lblCounter.TabIndex = 1;
            this.lblCounter.Text = "140";
            this.lblCounter.Resize += new System.EventHandler(this.lblCounter_Resize);
            // 
            // btnTweet
            // 
            this.btnTweet.Enabled = false;
            this.btnTweet.Location = new System.Drawing.Point(364, 146);
            this.btnTweet.Name = "btnTweet";
            this.btnTweet.Size = new System.Drawing.Size(75, 27);
            this.btnTweet.TabIndex = 2;
            this.btnTweet.Text = "Send Tweet";
            this.btnTweet.UseVisualStyleBackColor = true;
            this.btnTweet.Click += new System.EventHandler(this.btnTweet_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(283, 146);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 27);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblMask
            // 
            this.lblMask.BackColor = System.Drawing.SystemColors.Window;
            this.lblMask.Location = new System.Drawing.Point(12, 97);
            this.lblMask.Name = "lblMask";
            this.lblMask.Size = new System.Drawing.Size(54, 2);
            this.lblMask.TabIndex = 4;
            // 
            // pnlRetweet
            // 
            this.pnlRetweet.AutoScroll = true;
            this.pnlRetweet.Controls.Add(this.lblRetweetStatus);
            this.pnlRetweet.Controls.Add(this.picRetweetAvatar);
            this.pnlRetweet.Controls.Add(this.lblRetweetTitle);
            this.pnlRetweet.Location = new System.Drawing.Point(12, 12);
            this.pnlRetweet.Name = "pnlRetweet";
            this.pnlRetweet.Size = new System.Drawing.Size(427, 86);
            this.pnlRetweet.TabIndex = 8;
            this.pnlRetweet.Visible = false;
            // 
            // lblRetweetStatus
            // 
            this.lblRetweetStatus.AutoSize = true;
            this.lblRetweetStatus.Location = new System.Drawing.Point(70, 29);
            this.lblRetweetStatus.MaximumSize = new System.Drawing.Size(350, 0);
            this.lblRetweetStatus.Name = "lblRetweetStatus";
            this.lblRetweetStatus.Size = new System.Drawing.Size(79, 13);
            this.lblRetweetStatus.TabIndex = 10;
            this.lblRetweetStatus.Text = "[retweet status]";
            this.lblRetweetStatus.UseMnemonic = false;
            this.lblRetweetStatus.TextChanged += new System.EventHandler(this.lblRetweetStatus_TextChanged);
            // 
            // picRetweetAvatar
            // 
            this.picRetweetAvatar.InitialImage = global::Trowl.Properties.Resources.default_avatar;
            this.picRetweetAvatar.Location = new System.Drawing.Point(17, 30);
            this.picRetweetAvatar.Name = "picRetweetAvatar";
            this.picRetweetAvatar.Size = new System.Drawing.Size(48, 48);
            this.picRetweetAvatar.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picRetweetAvatar.TabIndex = 9;
            this.picRetweetAvatar.TabStop = false;
            // 
            // lblRetweetTitle
            // 
            this.lblRetweetTitle.AutoSize = true;
            this.lblRetweetTitle.Font = new System.Drawing.Font("Calibri", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblRetweetTitle.Location = new System.Drawing.Point(3, 6);
            this.lblRetweetTitle.Name = "lblRetweetTitle";
            this.lblRetweetTitle.Size = new System.Drawing.Size(311, 18);
            this.lblRetweetTitle.TabIndex = 1;
            this.lblRetweetTitle.Text = "Would you like to retweet this to your followers?";
            // 
            // toolStripTweetControls
            // 
            this.toolStripTweetControls.BackColor = System.Drawing.SystemColors.ControlLight;
            this.toolStripTweetControls.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.toolStripTweetControls.CanOverflow = false;
            this.toolStripTweetControls.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripTweetControls.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripTweetControls.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tscbAccount,
            this.btnLocation,
            this.toolbtnQuoteTweet,
            this.toolbtnShrinkUrls,
            this.btnMedia,
            this.toolStripSeparator,
            this.toolStripButtonTweetType});
            this.toolStripTweetControls.Location = new System.Drawing.Point(0, 0);
            this.toolStripTweetControls.Name = "toolStripTweetControls";
            this.toolStripTweetControls.Padding = new System.Windows.Forms.Padding(0, 3, 5, 3);
            this.toolStripTweetControls.Size = new System.Drawing.Size(382, 38);
            this.toolStripTweetControls.TabIndex = 10;
            this.toolStripTweetControls.Text = "toolStrip1";
            // 
            // tscbAccount
            // 
            this.tscbAccount.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tscbAccount.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tscbAccount.Margin = new System.Windows.Forms.Padding(15, 0, 1, 0);
            this.tscbAccount.Name = "tscbAccount";
            this.tscbAccount.Size = new System.Drawing.Size(121, 32);
            this.tscbAccount.SelectedIndexChanged += new System.EventHandler(this.tscbAccount_SelectedIndexChanged);
            // 
            // btnLocation
            // 
            this.btnLocation.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnLocation.CheckOnClick = true;
            this.btnLocation.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnLocation.Enabled = false;
            this.btnLocation.Image = global::Trowl.Properties.Resources.pushpin_small;
            this.btnLocation.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnLocation.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnLocation.Name = "btnLocation";
            this.btnLocation.Padding = new System.Windows.Forms.Padding(7, 0, 6, 0);
            this.btnLocation.Size = new System.Drawing.Size(29, 29);
            this.btnLocation.Text = "Location features are not enabled in this version.";
            // 
            // toolbtnQuoteTweet
            // 
            this.toolbtnQuoteTweet.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolbtnQuoteTweet.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolbtnQuoteTweet.Enabled = false;
            this.toolbtnQuoteTweet.Image = global::Trowl.Properties.Resources.quotes;
            this.toolbtnQuoteTweet.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolbtnQuoteTweet.Margin = new System.Windows.Forms.Padding(3, 1, 1, 2);
            this.toolbtnQuoteTweet.Name = "toolbtnQuoteTweet";
            this.toolbtnQuoteTweet.Padding = new System.Windows.Forms.Padding(4, 0, 5, 0);
            this.toolbtnQuoteTweet.Size = new System.Drawing.Size(29, 29);
            this.toolbtnQuoteTweet.Text = "Quote Tweet";
            this.toolbtnQuoteTweet.Click += new System.EventHandler(this.toolbtnQuoteTweet_Click);
            // 
            // toolbtnShrinkUrls
            // 
            this.toolbtnShrinkUrls.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolbtnShrinkUrls.Checked = true;
            this.toolbtnShrinkUrls.CheckOnClick = true;
            this.toolbtnShrinkUrls.CheckState = System.Windows.Forms.CheckState.Checked;
            this.toolbtnShrinkUrls.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolbtnShrinkUrls.Image = global::Trowl.Properties.Resources.shrink_pasted_urls2;
            this.toolbtnShrinkUrls.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolbtnShrinkUrls.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolbtnShrinkUrls.Margin = new System.Windows.Forms.Padding(2, 1, 3, 2);
            this.toolbtnShrinkUrls.Name = "toolbtnShrinkUrls";
            this.toolbtnShrinkUrls.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.toolbtnShrinkUrls.Size = new System.Drawing.Size(33, 29);
            this.toolbtnShrinkUrls.Text = "Shrink URLs on Paste";
            this.toolbtnShrinkUrls.CheckedChanged += new System.EventHandler(this.toolbtnShrinkUrls_CheckedChanged);
            // 
            // btnMedia
            // 
            this.btnMedia.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnMedia.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addPhotoToolStripMenuItem});
            this.btnMedia.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnMedia.Image = global::Trowl.Properties.Resources.media_sm;
            this.btnMedia.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnMedia.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMedia.Name = "btnMedia";
            this.btnMedia.Size = new System.Drawing.Size(36, 29);
            this.btnMedia.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
            this.btnMedia.ToolTipText = "Add Media";
            this.btnMedia.ButtonClick += new System.EventHandler(this.addPhotoToolStripMenuItem_Click);
            // 
            // addPhotoToolStripMenuItem
            // 
            this.addPhotoToolStripMenuItem.Name = "addPhotoToolStripMenuItem";
            this.addPhotoToolStripMenuItem.Size = new System.Drawing.Size(138, 22);
            this.addPhotoToolStripMenuItem.Text = "Add Photo...";
            this.addPhotoToolStripMenuItem.Click += new System.EventHandler(this.addPhotoToolStripMenuItem_Click);
            // 
            // toolStripSeparator
            // 
            this.toolStripSeparator.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripSeparator.Margin = new System.Windows.Forms.Padding(2, 0, 3, 0);
            this.toolStripSeparator.Name = "toolStripSeparator";
            this.toolStripSeparator.Size = new System.Drawing.Size(6, 32);
            this.toolStripSeparator.Visible = false;
            // 
            // toolStripButtonTweetType
            // 
            this.toolStripButtonTweetType.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripButtonTweetType.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonTweetType.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.replyToolStripMenuItem,
            this.retweetToolStripMenuItem});
            this.toolStripButtonTweetType.Image = global::Trowl.Properties.Resources.reply_drop_item;
            this.toolStripButtonTweetType.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonTweetType.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonTweetType.Name = "toolStripButtonTweetType";
            this.toolStripButtonTweetType.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.toolStripButtonTweetType.Size = new System.Drawing.Size(36, 29);
            this.toolStripButtonTweetType.Text = "Reply";
            this.toolStripButtonTweetType.ToolTipText = "Tweet Type";
            this.toolStripButtonTweetType.Visible = false;
            // 
            // replyToolStripMenuItem
            // 
            this.replyToolStripMenuItem.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.replyToolStripMenuItem.Image = global::Trowl.Properties.Resources.reply_drop_item;
            this.replyToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.replyToolStripMenuItem.Name = "replyToolStripMenuItem";
            this.replyToolStripMenuItem.Size = new System.Drawing.Size(118, 22);
            this.replyToolStripMenuItem.Text = "Reply";
            this.replyToolStripMenuItem.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
            this.replyToolStripMenuItem.Click += new System.EventHandler(this.tweettypeToolStripMenuItem_Click);
            // 
            // retweetToolStripMenuItem
            // 
            this.retweetToolStripMenuItem.Image = global::Trowl.Properties.Resources.retweet_drop_item;
            this.retweetToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.retweetToolStripMenuItem.Name = "retweetToolStripMenuItem";
            this.retweetToolStripMenuItem.Size = new System.Drawing.Size(118, 22);
            this.retweetToolStripMenuItem.Text = "Retweet";
            this.retweetToolStripMenuItem.Click += new System.EventHandler(this.tweettypeToolStripMenuItem_Click);
            // 
            // pnlTools
            // 
            this.pnlTools.BackColor = System.Drawing.SystemColors.ControlLight;
            this.pnlTools.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlTools.Controls.Add(this.toolStripTweetControls);
            this.pnlTools.Location = new System.Drawing.Point(56, 97);
            this.pnlTools.Name = "pnlTools";
            this.pnlTools.Size = new System.Drawing.Size(384, 40);
            this.pnlTools.TabIndex = 11;
            // 
            // lstUsernames
            // 
            this.lstUsernames.FormattingEnabled = true;
            this.lstUsernames.Location = new System.Drawing.Point(155, 116);
            this.lstUsernames.Name = "lstUsernames";
            this.lstUsernames.Size = new System.Drawing.Size(120, 56);
            this.lstUsernames.Sorted = true;
            this.lstUsernames.TabIndex = 12;
            this.lstUsernames.Visible = false;
            this.lstUsernames.SelectedIndexChanged += new System.EventHandler(this.lstUsernames_SelectedIndexChanged);
            this.lstUsernames.VisibleChanged += new System.EventHandler(this.lstUsernames_VisibleChanged);
            this.lstUsernames.DoubleClick += new System.EventHandler(this.lstUsernames_DoubleClick);
            // 
            // lblShortLink
            // 
            this.lblShortLink.AutoSize = true;
            this.lblShortLink.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.lblShortLink.Location = new System.Drawing.Point(9, 153);
            this.lblShortLink.Name = "lblShortLink";
            this.lblShortLink.Size = new System.Drawing.Size(117, 13);
            this.lblShortLink.TabIndex = 13;
            this.lblShortLink.Text = "Links will be shortened.";
            this.lblShortLink.Visible = false;
            // 
            // txtTweet
            // 
            this.txtTweet.AcceptsTab = true;
            this.txtTweet.AutoShortenUrls = true;
            this.txtTweet.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtTweet.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtTweet.Location = new System.Drawing.Point(11, 11);
            this.txtTweet.Multiline = true;
            this.txtTweet.Name = "txtTweet";
            this.txtTweet.Size = new System.Drawing.Size(429, 87);
            this.txtTweet.TabIndex = 0;
            this.txtTweet.BeforeUrlShorten += new Trowl.BeforeUrlShortenEventHandler(this.txtTweet_BeforeUrlShorten);
            this.txtTweet.AfterUrlShorten += new Trowl.AfterUrlShortenEventHandler(this.txtTweet_AfterUrlShorten);
            this.txtTweet.TextChanged += new System.EventHandler(this.txtTweet_TextChanged);
            this.txtTweet.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtTweet_KeyDown);
            this.txtTweet.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtTweet_KeyPress);
            this.txtTweet.MouseDown += new System.Windows.Forms.MouseEventHandler(this.txtTweet_MouseDown);
            // 
            // NewTweet
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(451, 179);
            this.Controls.Add(this.lblShortLink);
            this.Controls.Add(this.lstUsernames);
            this.Controls.Add(this.lblMask);
            this.Controls.Add(this.txtTweet);
            this.Controls.Add(this.lblCounter);
            this.Controls.Add(this.pnlTools);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnTweet);
            this.Controls.Add(this.pnlRetweet);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewTweet";
            this.Text = "New Tweet";
            this.Load += new System.EventHandler(this.NewTweet_Load);
            this.Shown += new System.EventHandler(this.NewTweet_Shown);
            this.pnlRetweet.ResumeLayout(false);
            this.pnlRetweet.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picRetweetAvatar)).EndInit();
            this.toolStripTweetControls.ResumeLayout(false);
            this.toolStripTweetControls.PerformLayout();
            this.pnlTools.ResumeLayout(false);
            this.pnlTools.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private UrlShorteningTextBox txtTweet;
        private System.Windows.Forms.Label lblCounter;
        private System.Windows.Forms.Button btnTweet;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblMask;
        private System.Windows.Forms.Panel pnlRetweet;
        private System.Windows.Forms.Label lblRetweetTitle;
        private System.Windows.Forms.Label lblRetweetStatus;
        private System.Windows.Forms.PictureBox picRetweetAvatar;
        private System.Windows.Forms.ToolStrip toolStripTweetControls;
        private System.Windows.Forms.ToolStripButton toolbtnShrinkUrls;
        private System.Windows.Forms.ToolStripButton toolbtnQuoteTweet;
        private System.Windows.Forms.Panel pnlTools;
        private System.Windows.Forms.ToolStripComboBox tscbAccount;
        private System.Windows.Forms.ToolStripButton btnLocation;
        private System.Windows.Forms.ToolStripDropDownButton toolStripButtonTweetType;
        private System.Windows.Forms.ToolStripMenuItem replyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem retweetToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator;
        private System.Windows.Forms.ListBox lstUsernames;
        private System.Windows.Forms.Label lblShortLink;
        private System.Windows.Forms.ToolStripSplitButton btnMedia;
        private System.Windows.Forms.ToolStripMenuItem addPhotoToolStripMenuItem;

    }
}
