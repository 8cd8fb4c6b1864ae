// Stand-in for Growl's connector library and display (Growl.CoreLibrary): Resource, what a
// notification or application icon is given as. An image is copied at once, because callers
// dispose or reuse theirs right after building the notification; a URL is fetched when the
// notification is shown.
using System.Drawing;
using System.IO;
using System.Net;

namespace Growl.CoreLibrary
{
    public class Resource
    {
        private readonly Image image;
        private readonly string url;

        private Resource(Image image, string url)
        {
            this.image = image;
            this.url = url;
        }

        public static implicit operator Resource(Image image)
        {
            return image == null ? null : new Resource(new Bitmap(image), null);
        }

        public static implicit operator Resource(string url)
        {
            return string.IsNullOrEmpty(url) ? null : new Resource(null, url);
        }

        /// <summary>
        /// The image, fetched with WebRequest for a URL (so through the program's proxy); null when
        /// the fetch fails. Called off the UI thread.
        /// </summary>
        internal Image Load()
        {
            if (image != null)
                return image;
            try
            {
                WebRequest request = WebRequest.Create(url);
                using (WebResponse response = request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (MemoryStream buffer = new MemoryStream())
                {
                    stream.CopyTo(buffer);
                    buffer.Position = 0;
                    using (Image fetched = Image.FromStream(buffer))
                        return new Bitmap(fetched);
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
