/*
 * Runs a two-step PIN authorization dialog for a Twitter account. When the form is first shown, it
 * fetches an authorize link from its own TwitterConnection and shows it. Clicking the link opens
 * it and unlocks the PIN box, and a non-empty PIN unlocks the Authorize button. Authorize passes
 * the trimmed PIN to a BackgroundWorker, which authorizes the connection, reads the account's
 * screen name, id and avatar URL into fields, and caches the avatar image to disk. On completion,
 * the dialog closes with DialogResult.OK if the connection is authorized and a screen name was
 * read; the caller then reads the results through the Authorized* properties.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Net;
using System.IO;

namespace Trowl
{
    public class AuthorizeAccount : Form
    {
        #region Variables
            private IContainer components;
            private Label lblDescrIntro;
            private Label lblDescrStepOne;
            private LinkLabel lnkTwitterAuthorize;
            private Label lblDescrStepTwo;
            private TextBox txtPIN;
            private Button btnAuthorize;
            private Button btnCancel;
            private Label lblFirst;
            private Label lblSecond;
            private Label label2;
            private Panel panel1;
            private PictureBox picStatusSpinner;
            private Label lblAuthorize;
            private BackgroundWorker bwAuthorizer;
            private Label lblLinkRetrieve;

            private TwitterConnection Twitter;
            private string Username;
            private string AvatarUrl;
            private long Id;
        #endregion

        #region Form Designer
            protected override void Dispose(bool disposing)
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }
            #region Windows Form Designer generated code
                private void InitializeComponent()
                {
                    this.lblDescrIntro = new System.Windows.Forms.Label();
                    this.lblDescrStepOne = new System.Windows.Forms.Label();
                    this.lnkTwitterAuthorize = new System.Windows.Forms.LinkLabel();
                    this.lblDescrStepTwo = new System.Windows.Forms.Label();
                    this.txtPIN = new System.Windows.Forms.TextBox();
                    this.btnAuthorize = new System.Windows.Forms.Button();
                    this.btnCancel = new System.Windows.Forms.Button();
                    this.lblFirst = new System.Windows.Forms.Label();
                    this.lblSecond = new System.Windows.Forms.Label();
                    this.label2 = new System.Windows.Forms.Label();
                    this.panel1 = new System.Windows.Forms.Panel();
                    this.picStatusSpinner = new System.Windows.Forms.PictureBox();
                    this.lblAuthorize = new System.Windows.Forms.Label();
                    this.bwAuthorizer = new System.ComponentModel.BackgroundWorker();
                    this.lblLinkRetrieve = new System.Windows.Forms.Label();
                    this.panel1.SuspendLayout();
                    ((System.ComponentModel.ISupportInitialize)(this.picStatusSpinner)).BeginInit();
                    this.SuspendLayout();
                    // 
                    // lblDescrIntro
                    // 
                    this.lblDescrIntro.Location = new System.Drawing.Point(13, 39);
                    this.lblDescrIntro.Name = "lblDescrIntro";
                    this.lblDescrIntro.Size = new System.Drawing.Size(342, 36);
                    this.lblDescrIntro.TabIndex = 2;
                    this.lblDescrIntro.Text = "Authorizing your account provides a secure way to access Twitter without having t" +
                        "o give up your password.";
                    // 
                    // lblDescrStepOne
                    // 
                    this.lblDescrStepOne.Location = new System.Drawing.Point(40, 86);
                    this.lblDescrStepOne.Name = "lblDescrStepOne";
                    this.lblDescrStepOne.Size = new System.Drawing.Size(276, 29);
                    this.lblDescrStepOne.TabIndex = 3;
                    this.lblDescrStepOne.Text = "Please visit the following page at Twitter to authorize your account for Trowl:";
                    // 
                    // lnkTwitterAuthorize
                    // 
                    this.lnkTwitterAuthorize.AutoSize = true;
                    this.lnkTwitterAuthorize.Location = new System.Drawing.Point(39, 118);
                    this.lnkTwitterAuthorize.MaximumSize = new System.Drawing.Size(290, 50);
                    this.lnkTwitterAuthorize.Name = "lnkTwitterAuthorize";
                    this.lnkTwitterAuthorize.Size = new System.Drawing.Size(38, 13);
                    this.lnkTwitterAuthorize.TabIndex = 4;
                    this.lnkTwitterAuthorize.TabStop = true;
                    this.lnkTwitterAuthorize.Text = "http://";
                    this.lnkTwitterAuthorize.Visible = false;
                    this.lnkTwitterAuthorize.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkTwitterAuthorize_LinkClicked);
                    // 
                    // lblDescrStepTwo
                    // 
                    this.lblDescrStepTwo.Location = new System.Drawing.Point(40, 161);
                    this.lblDescrStepTwo.Name = "lblDescrStepTwo";
                    this.lblDescrStepTwo.Size = new System.Drawing.Size(215, 36);
                    this.lblDescrStepTwo.TabIndex = 5;
                    this.lblDescrStepTwo.Text = "Once authorized, you will be given a PIN.  Please enter it here:";
                    // 
                    // txtPIN
                    // 
                    this.txtPIN.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                    this.txtPIN.Enabled = false;
                    this.txtPIN.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                    this.txtPIN.Location = new System.Drawing.Point(125, 194);
                    this.txtPIN.Name = "txtPIN";
                    this.txtPIN.Size = new System.Drawing.Size(99, 27);
                    this.txtPIN.TabIndex = 6;
                    this.txtPIN.TextChanged += new System.EventHandler(this.txtPIN_TextChanged);
                    // 
                    // btnAuthorize
                    // 
                    this.btnAuthorize.Enabled = false;
                    this.btnAuthorize.Location = new System.Drawing.Point(280, 228);
                    this.btnAuthorize.Name = "btnAuthorize";
                    this.btnAuthorize.Size = new System.Drawing.Size(75, 25);
                    this.btnAuthorize.TabIndex = 7;
                    this.btnAuthorize.Text = "Authorize";
                    this.btnAuthorize.UseVisualStyleBackColor = true;
                    this.btnAuthorize.Click += new System.EventHandler(this.btnAuthorize_Click);
                    // 
                    // btnCancel
                    // 
                    this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                    this.btnCancel.Location = new System.Drawing.Point(13, 228);
                    this.btnCancel.Name = "btnCancel";
                    this.btnCancel.Size = new System.Drawing.Size(62, 25);
                    this.btnCancel.TabIndex = 8;
                    this.btnCancel.Text = "Cancel";
                    this.btnCancel.UseVisualStyleBackColor = true;
                    this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
                    // 
                    // lblFirst
                    // 
                    this.lblFirst.AutoSize = true;
                    this.lblFirst.Font = new System.Drawing.Font("Constantia", 30F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                    this.lblFirst.Location = new System.Drawing.Point(10, 58);
                    this.lblFirst.Name = "lblFirst";
                    this.lblFirst.Size = new System.Drawing.Size(37, 49);
                    this.lblFirst.TabIndex = 9;
                    this.lblFirst.Text = "1";
                    // 
                    // lblSecond
                    // 
                    this.lblSecond.AutoSize = true;
                    this.lblSecond.Font = new System.Drawing.Font("Constantia", 30F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                    this.lblSecond.Location = new System.Drawing.Point(9, 134);
                    this.lblSecond.Name = "lblSecond";
                    this.lblSecond.Size = new System.Drawing.Size(41, 49);
                    this.lblSecond.TabIndex = 10;
                    this.lblSecond.Text = "2";
                    // 
                    // label2
                    // 
                    this.label2.BackColor = System.Drawing.Color.Black;
                    this.label2.Location = new System.Drawing.Point(123, 192);
                    this.label2.Name = "label2";
                    this.label2.Size = new System.Drawing.Size(103, 31);
                    this.label2.TabIndex = 11;
                    // 
                    // panel1
                    // 
                    this.panel1.BackColor = System.Drawing.Color.White;
                    this.panel1.Controls.Add(this.picStatusSpinner);
                    this.panel1.Controls.Add(this.lblAuthorize);
                    this.panel1.Location = new System.Drawing.Point(-5, 0);
                    this.panel1.Name = "panel1";
                    this.panel1.Size = new System.Drawing.Size(377, 31);
                    this.panel1.TabIndex = 29;
                    // 
                    // picStatusSpinner
                    // 
                    this.picStatusSpinner.Image = global::Trowl.Properties.Resources.progress_icon;
                    this.picStatusSpinner.Location = new System.Drawing.Point(347, 8);
                    this.picStatusSpinner.Name = "picStatusSpinner";
                    this.picStatusSpinner.Size = new System.Drawing.Size(16, 16);
                    this.picStatusSpinner.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
                    this.picStatusSpinner.TabIndex = 30;
                    this.picStatusSpinner.TabStop = false;
                    this.picStatusSpinner.Visible = false;
                    // 
                    // lblAuthorize
                    // 
                    this.lblAuthorize.AutoSize = true;
                    this.lblAuthorize.BackColor = System.Drawing.Color.White;
                    this.lblAuthorize.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                    this.lblAuthorize.Location = new System.Drawing.Point(13, 6);
                    this.lblAuthorize.Name = "lblAuthorize";
                    this.lblAuthorize.Size = new System.Drawing.Size(139, 19);
                    this.lblAuthorize.TabIndex = 29;
                    this.lblAuthorize.Text = "Authorize Account";
                    // 
                    // bwAuthorizer
                    // 
                    this.bwAuthorizer.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bwAuthorizer_DoWork);
                    this.bwAuthorizer.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bwAuthorizer_RunWorkerCompleted);
                    // 
                    // lblLinkRetrieve
                    // 
                    this.lblLinkRetrieve.AutoSize = true;
                    this.lblLinkRetrieve.Location = new System.Drawing.Point(42, 118);
                    this.lblLinkRetrieve.Name = "lblLinkRetrieve";
                    this.lblLinkRetrieve.Size = new System.Drawing.Size(89, 13);
                    this.lblLinkRetrieve.TabIndex = 30;
                    this.lblLinkRetrieve.Text = "Retrieving link. . .";
                    // 
                    // AuthorizeAccount
                    // 
                    this.AcceptButton = this.btnAuthorize;
                    this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                    this.CancelButton = this.btnCancel;
                    this.ClientSize = new System.Drawing.Size(367, 265);
                    this.Controls.Add(this.txtPIN);
                    this.Controls.Add(this.lblDescrIntro);
                    this.Controls.Add(this.lblDescrStepOne);
                    this.Controls.Add(this.lblFirst);
                    this.Controls.Add(this.btnCancel);
                    this.Controls.Add(this.btnAuthorize);
                    this.Controls.Add(this.lnkTwitterAuthorize);
                    this.Controls.Add(this.label2);
                    this.Controls.Add(this.lblDescrStepTwo);
                    this.Controls.Add(this.lblSecond);
                    this.Controls.Add(this.panel1);
                    this.Controls.Add(this.lblLinkRetrieve);
                    this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
                    this.MaximizeBox = false;
                    this.MinimizeBox = false;
                    this.Name = "AuthorizeAccount";
                    this.ShowIcon = false;
                    this.ShowInTaskbar = false;
                    this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                    this.Text = "Authorize Account";
                    this.Shown += new System.EventHandler(this.AuthorizeAccount_Shown);
                    this.panel1.ResumeLayout(false);
                    this.panel1.PerformLayout();
                    ((System.ComponentModel.ISupportInitialize)(this.picStatusSpinner)).EndInit();
                    this.ResumeLayout(false);
                    this.PerformLayout();
                }
            #endregion
        #endregion

        #region "Get Methods"
            /// <summary>
            /// These results only mean something once the dialog has closed with DialogResult.OK;
            /// Username, AvatarUrl and Id are filled in by bwAuthorizer_DoWork.
            /// </summary>
            public TwitterConnection AuthorizedTwitterConnection
            {
                get { return this.Twitter; }
            }
            public string AuthorizedUsername
            {
                get { return this.Username; }
            }
            public string AuthorizedUserAvatar
            {
                get { return this.AvatarUrl; }
            }
            public long AuthorizedAccountId
            {
                get { return this.Id; }
            }
        #endregion

        #region Constructors
            public AuthorizeAccount()
            {
                InitializeComponent();
                // Each dialog gets its own new connection, and that same object is handed back
                // through AuthorizedTwitterConnection.
                this.Twitter = new TwitterConnection();
            }
        #endregion

        #region Control Change Methods
            private void txtPIN_TextChanged(object sender, EventArgs e)
            {
                // Any non-empty text, even spaces only, enables Authorize; the PIN is trimmed only
                // when it is sent to the worker.
                if (txtPIN.Text.Length == 0)
                {
                    btnAuthorize.Enabled = false;
                }
                else
                {
                    if (!btnAuthorize.Enabled)
                    {
                        btnAuthorize.Enabled = true;
                    }
                }
            }
            private void lnkTwitterAuthorize_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
            {
                TrowlLoad.OpenURL(lnkTwitterAuthorize.Text);
                // The PIN box unlocks only after the link has been opened, which keeps the two
                // steps in order.
                txtPIN.Enabled = true;
            }
        #endregion

        #region Form Loaders
            private void AuthorizeAccount_Shown(object sender, EventArgs e)
            {
                // Lets the form paint before the link request blocks the UI thread.
                Application.DoEvents();

                try
                {
                    lnkTwitterAuthorize.Text = Twitter.GetTwitterAuthorizeLink();
                }
                catch
                {
                    MessageBox.Show("ERROR: Could not retrieve the link to authorize your Twitter account.\n" + 
                                     "Please try again later.", "Link Retrieval Error", MessageBoxButtons.OKCancel, MessageBoxIcon.Error);
                }

                if (lnkTwitterAuthorize.Text != "http://")
                {
                    lnkTwitterAuthorize.Visible = true;
                }

                // The "Retrieving link" label is hidden whether or not the fetch succeeded.
                lblLinkRetrieve.Visible = false;
            }
        #endregion

        #region Control Action Methods
            private void btnAuthorize_Click(object sender, EventArgs e)
            {
                // Disabling both controls stops a second click from calling RunWorkerAsync while
                // the worker is still busy.
                btnAuthorize.Enabled = txtPIN.Enabled = false;
                picStatusSpinner.Visible = true;
                Application.DoEvents();

                //Set background worker to authorize and get user details; the PIN is read here, on
                //the thread that owns the text box
                bwAuthorizer.RunWorkerAsync(txtPIN.Text.Trim());
            }
            private void btnCancel_Click(object sender, EventArgs e)
            {
                Close();
            }
        #endregion

        #region Background Worker Methods
            private void bwAuthorizer_DoWork(object sender, DoWorkEventArgs e)
            {
                // Runs on the worker thread. Authorization is skipped when the connection is
                // already authorized, so a retry after a failed detail lookup only fetches the
                // details again. Exceptions from both steps are discarded; RunWorkerCompleted
                // judges the outcome from IsAuthorized and Username.
                try
                {
                    //Authorize
                    if (!Twitter.IsAuthorized)
                    {
                        Twitter.AuthorizeTwitterAccount((string)e.Argument);
                    }
                }
                catch { }

                try
                {
                    //Retrieve account details
                    string ret = Twitter.GetUserDetailsJson();

                    user u = TwitterConnection.TranslateJson<user>(ret);

                    Username = u.screen_name;
                    Id = Convert.ToInt64(u.id);
                    AvatarUrl = u.profile_image_url;

                    // The avatar is saved only when an id above zero and a non-empty avatar URL
                    // were read, as ImageCache/<Id>.png under the local app data folder; for
                    // example, id 12345 gives 12345.png.
                    if ((Id > 0) && (AvatarUrl != String.Empty))
                    {
                        WebRequest w = WebRequest.Create(AvatarUrl);
                        using (WebResponse r = w.GetResponse())
                        using (Stream s = r.GetResponseStream())
                        using (Bitmap b = new Bitmap(s))
                        {
                            b.Save(Path.Combine(TrowlLoad.LocalAppDataLocation, "ImageCache", Id.ToString() + ".png"));
                        }
                    }
                }
                catch { }
            }
            private void bwAuthorizer_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                // Success needs both an authorized connection and a non-empty screen name.
                // Otherwise the PIN box and Authorize button are re-enabled so the user can try
                // again.
                if (Twitter.IsAuthorized && (Username != null) && (Username != String.Empty))
                {
                    //Correct so close and save
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else
                {
                    //Error
                    MessageBox.Show("ERROR: There was a problem authorizing your account.\n" + 
                                    "Please make sure Twitter is accessible and that you've entered your PIN correctly.", "Authorization Error", MessageBoxButtons.OKCancel, MessageBoxIcon.Error);
                    txtPIN.Enabled = btnAuthorize.Enabled = true;

                    picStatusSpinner.Visible = false;
                }
            }
        #endregion
    }
}
