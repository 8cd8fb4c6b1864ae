using System;
using System.Runtime.InteropServices;
using System.Net;
using System.IO;
using System.Web;
using System.Windows.Forms;
using System.Drawing;

namespace Trowl
{
    class UrlShorteningTextBox : TextBox
    {
        [DllImport("user32", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr handle, int msg, int wParam, int lParam);
        [DllImport("user32.dll")]
        static extern bool GetCaretPos(ref Point lpPoint);

        const int WM_PASTE = 0x302;
        const int EM_POSFROMCHAR = 0x00D6;

        /// <summary>
        /// Set to true in the constructor; when false, pastes pass through untouched.
        /// </summary>
        public Boolean AutoShortenUrls { get; set; }

        public event BeforeUrlShortenEventHandler BeforeUrlShorten;
        protected virtual void OnBeforeShorten(EventArgs e)
        {
            if (BeforeUrlShorten != null) { BeforeUrlShorten(this, e); }
        }

        public event AfterUrlShortenEventHandler AfterUrlShorten;
        protected virtual void OnAfterShorten(EventArgs e)
        {
            if (AfterUrlShorten != null) { AfterUrlShorten(this, e); }
        }


        public UrlShorteningTextBox()
        {
            AutoShortenUrls = true;
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_PASTE && AutoShortenUrls && Clipboard.ContainsText())
            {
                String sNewClipboard = Clipboard.GetText();
                if (sNewClipboard.StartsWith("http://") && !sNewClipboard.Contains(" "))
                {
                    OnBeforeShorten(EventArgs.Empty);
                    sNewClipboard = ShortenUrl(sNewClipboard);
                    // The clipboard is rewritten before base.WndProc runs, so the edit control
                    // pastes the short form. The clipboard keeps the short form afterwards, and
                    // After fires even when shortening fell back to the original.
                    Clipboard.SetText(sNewClipboard);
                    OnAfterShorten(EventArgs.Empty);
                }
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Mono's text box pastes Ctrl+V itself, without a WM_PASTE message, so there the paste
        /// goes through WndProc first and is then made here; Windows' edit control sends WM_PASTE
        /// on its own.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Type.GetType("Mono.Runtime") resolves only under Mono, so on Windows Ctrl+V takes
            // the normal path.
            if (keyData == (Keys.Control | Keys.V) && Type.GetType("Mono.Runtime") != null)
            {
                Message paste = Message.Create(Handle, WM_PASTE, IntPtr.Zero, IntPtr.Zero);
                WndProc(ref paste);
                Paste();
                // Returning true marks the key as handled, so it is not processed a second time.
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private String ShortenUrl(String sLongUrl)
        {
            string sData = null;

            // UrlEncode escapes characters such as & and ? so the whole long URL stays one query
            // value.
            String url = "http://is.gd/api.php?longurl=" + HttpUtility.UrlEncode(sLongUrl);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";

            try
            {
                using (WebResponse response = request.GetResponse())
                using (StreamReader instream = new StreamReader(response.GetResponseStream()))
                {
                    sData = instream.ReadToEnd();
                }
            }
            catch
            {
                return sLongUrl; //eat all exceptions, this method is best effort anyway.
            }

            if (sData != null && sData.StartsWith("http://")) {
                return sData;
            }

            return sLongUrl;
        }

        public override Point GetPositionFromCharIndex(int index)
        {
            Point pt = new Point();
            GetCaretPos(ref pt);
            return pt;
        }
    }
}
