// Stand-in for Growl's connector library and display: one notification on screen. A plain
// borderless, topmost window with the icon, title and text, a close button, and Reply, Retweet and
// Message buttons for the notification's REPLY, RETWEET and DMESSAGE attributes that are "On".
// It goes away when clicked, closed, or after some seconds unless sticky.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Growl.Connector
{
    internal class NotificationWindow : Form
    {
        private const int WindowWidth = 340;
        private const int IconSize = 48;
        private const int TextLeft = 8 + IconSize + 8;
        private const int TimeoutMilliseconds = 8000;

        private readonly Timer timer = new Timer();
        private bool finished;

        /// <summary>
        /// Raised once, on the UI thread, when the window goes away: with the button clicked
        /// (REPLY, RETWEET, DMESSAGE, or null) and CLICK, CLOSE or TIMEDOUT.
        /// </summary>
        internal event Action<string, CallbackResult> Finished;

        internal NotificationWindow(Notification notification, Image icon)
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            BackColor = Color.FromArgb(250, 250, 250);
            Text = notification.Title ?? "";

            PictureBox picture = new PictureBox();
            picture.Bounds = new Rectangle(8, 8, IconSize, IconSize);
            picture.SizeMode = PictureBoxSizeMode.Zoom;
            picture.Image = icon;
            AddClickable(picture);

            Label close = new Label();
            close.Text = "x";
            close.TextAlign = ContentAlignment.MiddleCenter;
            close.BorderStyle = BorderStyle.FixedSingle;
            close.Bounds = new Rectangle(WindowWidth - 24, 4, 20, 20);
            close.Click += (sender, e) => Finish(null, CallbackResult.CLOSE);
            Controls.Add(close);

            Label title = new Label();
            title.Text = notification.Title ?? "";
            title.Font = new Font(Font, FontStyle.Bold);
            title.AutoEllipsis = true;
            title.Bounds = new Rectangle(TextLeft, 8, WindowWidth - TextLeft - 28, 18);
            AddClickable(title);

            Label text = new Label();
            text.Text = notification.Text ?? "";
            int textWidth = WindowWidth - TextLeft - 8;
            int textHeight = TextRenderer.MeasureText(text.Text, text.Font, new Size(textWidth, 0), TextFormatFlags.WordBreak).Height;
            text.Bounds = new Rectangle(TextLeft, 28, textWidth, Math.Min(textHeight, 120));
            AddClickable(text);

            int bottom = Math.Max(8 + IconSize, text.Bottom) + 8;
            int left = TextLeft;
            foreach (string[] action in new[] { new[] { "REPLY", "Reply" }, new[] { "RETWEET", "Retweet" }, new[] { "DMESSAGE", "Message" } })
            {
                if (notification.CustomTextAttributes[action[0]] != "On")
                    continue;
                string choice = action[0];
                Button button = new Button();
                button.Text = action[1];
                button.FlatStyle = FlatStyle.Flat;
                button.Bounds = new Rectangle(left, bottom, 76, 24);
                button.Click += (sender, e) => Finish(choice, CallbackResult.CLICK);
                Controls.Add(button);
                left += 76 + 6;
            }
            if (left != TextLeft)
                bottom += 24 + 8;

            ClientSize = new Size(WindowWidth, bottom);
            // While another form is modal, Mono's WinForms disables this one and hands it the
            // clicks on its controls too, so those go on to the control under the pointer.
            MouseClick += (sender, e) =>
            {
                Control child = GetChildAtPoint(e.Location);
                if (child != null)
                    InvokeOnClick(child, EventArgs.Empty);
                else
                    Finish(null, CallbackResult.CLICK);
            };

            if (!notification.Sticky)
            {
                timer.Interval = TimeoutMilliseconds;
                timer.Tick += (sender, e) => Finish(null, CallbackResult.TIMEDOUT);
                timer.Start();
            }
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        /// <summary>
        /// Shows the window without taking the keyboard focus. Mono's WinForms focuses a form when
        /// it is shown, whatever ShowWithoutActivation says, unless the form cannot take focus; so
        /// the window is disabled while it is shown.
        /// </summary>
        internal void ShowInactive()
        {
            Enabled = false;
            Show();
            Enabled = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawRectangle(Pens.Gray, 0, 0, Width - 1, Height - 1);
        }

        private void AddClickable(Control control)
        {
            control.Click += (sender, e) => Finish(null, CallbackResult.CLICK);
            Controls.Add(control);
        }

        private void Finish(string choice, CallbackResult how)
        {
            if (finished)
                return;
            finished = true;
            timer.Stop();
            timer.Dispose();
            // Mono's WinForms ignores Close while another form is modal, so the window is hidden
            // and disposed instead.
            Hide();
            BeginInvoke((MethodInvoker)Dispose);
            if (Finished != null)
                Finished(choice, how);
        }
    }
}
