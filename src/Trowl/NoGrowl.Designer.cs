namespace Trowl
{
    partial class NoGrowl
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
            this.picGrowlMissing = new System.Windows.Forms.PictureBox();
            this.lblNoGrowl = new System.Windows.Forms.Label();
            this.btnContinue = new System.Windows.Forms.Button();
            this.btnQuit = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.picGrowlMissing)).BeginInit();
            this.SuspendLayout();
            // 
            // picGrowlMissing
            // 
            this.picGrowlMissing.Image = global::Trowl.Properties.Resources.growlmissing;
            this.picGrowlMissing.Location = new System.Drawing.Point(12, 12);
            this.picGrowlMissing.Name = "picGrowlMissing";
            this.picGrowlMissing.Size = new System.Drawing.Size(64, 64);
            this.picGrowlMissing.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picGrowlMissing.TabIndex = 0;
            this.picGrowlMissing.TabStop = false;
            // 
            // lblNoGrowl
            // 
            this.lblNoGrowl.Location = new System.Drawing.Point(88, 12);
            this.lblNoGrowl.Name = "lblNoGrowl";
            this.lblNoGrowl.Size = new System.Drawing.Size(260, 64);
            this.lblNoGrowl.TabIndex = 1;
            this.lblNoGrowl.Text = "Growl is not running, so Trowl cannot show your tweets.\nPlease start Growl, then continue, or quit Trowl.";
            // 
            // btnContinue
            // 
            this.btnContinue.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnContinue.Location = new System.Drawing.Point(192, 88);
            this.btnContinue.Name = "btnContinue";
            this.btnContinue.Size = new System.Drawing.Size(75, 25);
            this.btnContinue.TabIndex = 2;
            this.btnContinue.Text = "Continue";
            this.btnContinue.UseVisualStyleBackColor = true;
            // 
            // btnQuit
            // 
            this.btnQuit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnQuit.Location = new System.Drawing.Point(273, 88);
            this.btnQuit.Name = "btnQuit";
            this.btnQuit.Size = new System.Drawing.Size(75, 25);
            this.btnQuit.TabIndex = 3;
            this.btnQuit.Text = "Quit Trowl";
            this.btnQuit.UseVisualStyleBackColor = true;
            // 
            // NoGrowl
            // 
            this.AcceptButton = this.btnContinue;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnQuit;
            this.ClientSize = new System.Drawing.Size(360, 125);
            this.Controls.Add(this.btnQuit);
            this.Controls.Add(this.btnContinue);
            this.Controls.Add(this.lblNoGrowl);
            this.Controls.Add(this.picGrowlMissing);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NoGrowl";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Growl Is Not Running";
            ((System.ComponentModel.ISupportInitialize)(this.picGrowlMissing)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.PictureBox picGrowlMissing;
        private System.Windows.Forms.Label lblNoGrowl;
        private System.Windows.Forms.Button btnContinue;
        private System.Windows.Forms.Button btnQuit;
    }
}
