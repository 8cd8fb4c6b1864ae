/*
 * Signs Twitter REST calls with OAuth 1.0a HMAC-SHA1 and holds at most one user-stream connection
 * per instance. A request goes through SplitUrl, which moves the decoded query into the signed
 * parameters. AuthorizationHeader then adds the oauth_ values, Sign hashes the sorted set, and
 * ReadResponse reads the answer and records rate-limit headers. The PIN flow must run in order on
 * one instance: AuthorizationLinkGet stores the request token secret that AccessTokenGet signs
 * with, and only then are Token and TokenSecret filled for later calls. The three stream fields
 * are opened, moved and cleared together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace oAuth
{
    /// <summary>
    /// OAuth 1.0a (HMAC-SHA1) client for Twitter: the PIN flow, signed REST requests (form and
    /// multipart), the long-lived user stream and OAuth Echo for third-party services.
    /// </summary>
    public class oAuthTwitter
    {
        public enum Method { GET, POST }

        /// <summary>
        /// Consumer credentials. The secret forms the first half of every HMAC key built in Sign.
        /// </summary>
        private const string CONSUMER_KEY = "YOUR_TWITTER_CONSUMER_KEY";
        private const string CONSUMER_SECRET = "YOUR_TWITTER_CONSUMER_SECRET";
        private const string REQUEST_TOKEN = "https://api.twitter.com/oauth/request_token";
        private const string AUTHORIZE = "https://api.twitter.com/oauth/authorize";
        private const string ACCESS_TOKEN = "https://api.twitter.com/oauth/access_token";

        /// <summary>
        /// Secret of the request token from AuthorizationLinkGet. It is used only to sign the
        /// access-token call and stays empty until then.
        /// </summary>
        private string requestTokenSecret = "";

        /// <summary>
        /// Shared stream state. oAuthOpenStream sets it, oAuthTransferStream moves it,
        /// oAuthCloseStream clears it, and oAuthReadStream reads through streamReader.
        /// </summary>
        private HttpWebRequest streamRequest;
        private WebResponse streamResponse;
        private StreamReader streamReader;

        /// <summary>
        /// Access token and secret; both stay empty until authorized.
        /// </summary>
        public string Token { get; set; }
        public string TokenSecret { get; set; }
        /// <summary>
        /// The request token of the PIN flow, kept apart from the access token.
        /// </summary>
        public string OAuthToken { get; set; }

        /// <summary>
        /// Taken from the x-rate-limit-* headers of the last answer that had them.
        /// </summary>
        public int RateLimitCap { get; private set; }
        public int RateLimitRemaining { get; private set; }
        public long RateLimitReset { get; private set; }

        public oAuthTwitter()
        {
            // These start empty rather than null, so AuthorizationHeader leaves oauth_token out
            // until a token exists.
            Token = TokenSecret = OAuthToken = "";
        }

        #region PIN flow
        /// <summary>
        /// Gets a request token and returns the page where the user authorizes it.
        /// </summary>
        public string AuthorizationLinkGet()
        {
            List<KeyValuePair<string, string>> extra = new List<KeyValuePair<string, string>>();
            // As an oauth_ parameter, oauth_callback is both signed and copied into the
            // Authorization header by AuthorizationHeader.
            extra.Add(new KeyValuePair<string, string>("oauth_callback", "oob"));
            // The empty token keeps oauth_token out of the header. If the form-encoded answer
            // lacks either key, the dictionary lookup throws.
            Dictionary<string, string> answer = ParseQuery(SignedRequest(Method.POST, REQUEST_TOKEN, "", null, "", extra));
            OAuthToken = answer["oauth_token"];
            requestTokenSecret = answer["oauth_token_secret"];
            return AUTHORIZE + "?oauth_token=" + OAuthToken;
        }

        /// <summary>
        /// Trades the request token and the PIN for the access token and secret.
        /// </summary>
        public void AccessTokenGet(string authToken, string pin)
        {
            List<KeyValuePair<string, string>> extra = new List<KeyValuePair<string, string>>();
            extra.Add(new KeyValuePair<string, string>("oauth_verifier", pin));
            // requestTokenSecret is passed explicitly because TokenSecret is still empty at this
            // point, so AuthorizationLinkGet must already have run on this same instance.
            Dictionary<string, string> answer = ParseQuery(SignedRequest(Method.POST, ACCESS_TOKEN, "", null, authToken, extra, requestTokenSecret));
            Token = answer["oauth_token"];
            TokenSecret = answer["oauth_token_secret"];
        }
        #endregion

        #region Requests
        /// <summary>
        /// A null postData sends a GET; any other value, even empty, a form POST. postData and the
        /// url's query are in HttpUtility.UrlEncode form. A WebException keeps its Response.
        /// </summary>
        public string oAuthWebRequest(Method method, string url, string postData)
        {
            return oAuthWebRequest(method, url, postData, null);
        }

        /// <summary>
        /// With media files, the fields of postData and one media[] part per file go out as
        /// multipart/form-data, and only the oauth_ and query parameters are signed.
        /// </summary>
        public string oAuthWebRequest(Method method, string url, string postData, List<string> mediaFiles)
        {
            // Any non-null postData forces POST, so a GET given data goes out as a POST.
            if (postData != null)
                method = Method.POST;
            return SignedRequest(method, url, postData, mediaFiles, Token, null);
        }

        /// <summary>
        /// OAuth Echo: the call to url carries a signed GET of authServiceProviderUrl, which the
        /// service checks with Twitter. postData, when given, is posted as JSON.
        /// </summary>
        public string oAuthEchoWebRequest(Method method, string url, string authServiceProviderUrl, string postData)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method.ToString();
            request.Headers.Add("X-Auth-Service-Provider", authServiceProviderUrl);
            // This header signs a GET of the provider url, with no further parameters, using this
            // account's access token. The JSON body written below is not part of the signature.
            request.Headers.Add("X-Verify-Credentials-Authorization", AuthorizationHeader(Method.GET, authServiceProviderUrl, Token, TokenSecret, new List<KeyValuePair<string, string>>()));
            if (postData != null)
            {
                request.Method = "POST";
                request.ContentType = "application/json";
                WriteBody(request, Encoding.UTF8.GetBytes(postData));
            }
            return ReadResponse(request);
        }
        #endregion

        #region User stream
        /// <summary>
        /// Opens the long-lived GET; a stream still open here is closed first.
        /// </summary>
        public StreamReader oAuthOpenStream(string url, string parameters)
        {
            // Closing first keeps at most one open stream per instance.
            oAuthCloseStream();
            if (!string.IsNullOrEmpty(parameters))
                url += "?" + parameters;
            List<KeyValuePair<string, string>> signed = new List<KeyValuePair<string, string>>();
            // The query is moved into signed and rebuilt by QueryString, so the url sent matches
            // the encoding that is signed. For example, "track=a+b" is sent as "?track=a%20b".
            string baseUrl = SplitUrl(url, signed);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(baseUrl + QueryString(signed));
            request.Method = "GET";
            // Timeout bounds GetResponse, which waits for the answer's headers. Later reads are
            // bounded by ReadWriteTimeout.
            request.Timeout = 60000;
            // The stream sends keep-alive lines, so a read that stays silent this long has stalled.
            request.ReadWriteTimeout = 90000;
            request.Headers.Add("Authorization", AuthorizationHeader(Method.GET, baseUrl, Token, TokenSecret, signed));
            streamRequest = request;
            streamResponse = request.GetResponse();
            streamReader = new StreamReader(streamResponse.GetResponseStream(), Encoding.UTF8);
            return streamReader;
        }

        /// <summary>
        /// Returns one line; an empty string is a keep-alive. Throws IOException at the end of the
        /// stream or when none is open.
        /// </summary>
        public string oAuthReadStream()
        {
            // The field is read once into a local, so the null check and ReadLine act on the same
            // reader even if oAuthCloseStream clears the field in between.
            StreamReader reader = streamReader;
            if (reader == null)
                throw new IOException("The user stream is not open.");
            string line = reader.ReadLine();
            if (line == null)
                throw new IOException("The user stream ended.");
            return line;
        }

        public void oAuthCloseStream()
        {
            try
            {
                // The request is aborted before the reader and response are closed.
                if (streamRequest != null)
                    streamRequest.Abort();
                if (streamReader != null)
                    streamReader.Close();
                if (streamResponse != null)
                    streamResponse.Close();
            }
            catch { }
            // The fields are cleared even when a close step throws, so a second call finds nothing
            // to close.
            streamRequest = null;
            streamResponse = null;
            streamReader = null;
        }

        /// <summary>
        /// Takes over source's open stream; source is left with none.
        /// </summary>
        public void oAuthTransferStream(oAuthTwitter source)
        {
            // Our own stream is closed only when it is not the one being taken over; otherwise the
            // adopted stream would arrive already closed.
            if (source.streamReader != streamReader)
                oAuthCloseStream();
            streamRequest = source.streamRequest;
            streamResponse = source.streamResponse;
            streamReader = source.streamReader;
            // Clearing source means a later oAuthCloseStream on source leaves alone the stream now
            // owned here.
            source.streamRequest = null;
            source.streamResponse = null;
            source.streamReader = null;
        }
        #endregion

        #region Signing
        private string SignedRequest(Method method, string url, string postData, List<string> mediaFiles, string token, List<KeyValuePair<string, string>> extra, string tokenSecret = null)
        {
            List<KeyValuePair<string, string>> signed = new List<KeyValuePair<string, string>>();
            string baseUrl = SplitUrl(url, signed);
            // The query string is built before the body fields join signed, so form fields are
            // signed but never placed in the url.
            string query = QueryString(signed);
            // An empty file list takes the form route, like null.
            bool multipart = mediaFiles != null && mediaFiles.Count > 0;

            List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
            if (postData != null)
                fields = ParsePairs(postData);
            // For multipart, the body fields stay out of the signature, leaving only the query,
            // extra and oauth_ parameters signed.
            if (!multipart)
                signed.AddRange(fields);
            if (extra != null)
                signed.AddRange(extra);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(baseUrl + query);
            request.Method = method.ToString();
            // An explicit tokenSecret is given only by AccessTokenGet. Every other call signs with
            // TokenSecret.
            request.Headers.Add("Authorization", AuthorizationHeader(method, baseUrl, token, tokenSecret ?? TokenSecret, signed));

            if (multipart)
            {
                List<PostDataParam> parts = new List<PostDataParam>();
                foreach (KeyValuePair<string, string> field in fields)
                    parts.Add(new PostDataParam(field.Key, field.Value, PostDataParamType.Field));
                foreach (string file in mediaFiles)
                    parts.Add(new PostDataParam("media[]", file, PostDataParamType.File) { FileName = Path.GetFileName(file) });
                // The boundary is ten dashes followed by the current tick count in hex.
                string boundary = "----------" + DateTime.Now.Ticks.ToString("x");
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                WriteBody(request, MultipartBody(parts, boundary));
            }
            else if (method == Method.POST)
            {
                request.ContentType = "application/x-www-form-urlencoded";
                // With a null postData (the PIN-flow calls), the body is empty and Content-Length
                // is 0. Otherwise the decoded fields are re-encoded, so "status=hi+there" goes out
                // as "status=hi%20there".
                WriteBody(request, Encoding.ASCII.GetBytes(postData == null ? "" : FormString(fields)));
            }
            return ReadResponse(request);
        }

        /// <summary>
        /// The Authorization header value. signed holds the query and body parameters, already
        /// decoded; the oauth_ parameters other than the signature are added to it.
        /// </summary>
        private string AuthorizationHeader(Method method, string baseUrl, string token, string tokenSecret, List<KeyValuePair<string, string>> signed)
        {
            List<KeyValuePair<string, string>> oauth = new List<KeyValuePair<string, string>>();
            oauth.Add(new KeyValuePair<string, string>("oauth_consumer_key", CONSUMER_KEY));
            // The nonce is a new Guid as 32 hex digits, with no dashes.
            oauth.Add(new KeyValuePair<string, string>("oauth_nonce", Guid.NewGuid().ToString("N")));
            oauth.Add(new KeyValuePair<string, string>("oauth_signature_method", "HMAC-SHA1"));
            // Whole seconds since the Unix epoch, in UTC.
            oauth.Add(new KeyValuePair<string, string>("oauth_timestamp", ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString()));
            if (!string.IsNullOrEmpty(token))
                oauth.Add(new KeyValuePair<string, string>("oauth_token", token));
            oauth.Add(new KeyValuePair<string, string>("oauth_version", "1.0"));

            // A generated oauth_ value is added only where signed lacks that key. A value the
            // caller passed in extra, such as oauth_verifier, is kept in its place.
            List<KeyValuePair<string, string>> all = new List<KeyValuePair<string, string>>(signed);
            foreach (KeyValuePair<string, string> p in oauth)
                if (!all.Exists(s => s.Key == p.Key))
                    all.Add(p);
            // Every oauth_ parameter, including those from extra, goes into the header. The other
            // parameters are signed but not listed there.
            oauth = all.FindAll(p => p.Key.StartsWith("oauth_"));
            // The signature covers all parameters, the query and form ones included, but not
            // itself.
            oauth.Add(new KeyValuePair<string, string>("oauth_signature", Sign(method, baseUrl, all, tokenSecret)));

            StringBuilder header = new StringBuilder("OAuth ");
            for (int i = 0; i < oauth.Count; i++)
                header.Append((i > 0 ? ", " : "") + UrlEncode(oauth[i].Key) + "=\"" + UrlEncode(oauth[i].Value) + "\"");
            return header.ToString();
        }

        /// <summary>
        /// HMAC-SHA1 over METHOD&amp;url&amp;sorted parameters, keyed with the consumer secret and
        /// the token secret.
        /// </summary>
        public static string Sign(Method method, string baseUrl, List<KeyValuePair<string, string>> parameters, string tokenSecret)
        {
            List<string> pairs = new List<string>();
            foreach (KeyValuePair<string, string> p in parameters)
                pairs.Add(UrlEncode(p.Key) + "=" + UrlEncode(p.Value));
            // Sorting is done on the encoded "key=value" text by ordinal, so equal keys end up
            // ordered by value.
            pairs.Sort(string.CompareOrdinal);
            // The parameter string is encoded a second time here, so "a=1&b=2" enters the base as
            // "a%3D1%26b%3D2".
            string signatureBase = method.ToString() + "&" + UrlEncode(baseUrl) + "&" + UrlEncode(string.Join("&", pairs));

            // The key is the encoded consumer secret, "&", then the encoded token secret. With no
            // token secret it simply ends in "&".
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(UrlEncode(CONSUMER_SECRET) + "&" + UrlEncode(tokenSecret ?? ""))))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(signatureBase)));
            }
        }

        /// <summary>
        /// Percent-encoding of RFC 3986: only letters, digits and -._~ stay as they are.
        /// </summary>
        public static string UrlEncode(string value)
        {
            StringBuilder result = new StringBuilder();
            // The loop works on UTF-8 bytes, so "é" (C3 A9) becomes "%C3%A9". A space becomes
            // "%20", never "+".
            foreach (byte b in Encoding.UTF8.GetBytes(value))
            {
                // A byte of 0x80 or more maps to a char outside every allowed range, so it is
                // always percent-encoded.
                char c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '.' || c == '_' || c == '~')
                    result.Append(c);
                else
                    result.Append('%').Append(b.ToString("X2"));
            }
            return result.ToString();
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Returns the url without its query (scheme and host lower case, default port dropped)
        /// and adds the decoded query parameters to parameters.
        /// </summary>
        private static string SplitUrl(string url, List<KeyValuePair<string, string>> parameters)
        {
            Uri uri = new Uri(url);
            // uri.Query includes the leading "?", so a bare "?" yields no parameters.
            if (uri.Query.Length > 1)
                parameters.AddRange(ParsePairs(uri.Query.Substring(1)));
            string baseUrl = uri.Scheme.ToLower() + "://" + uri.Host.ToLower();
            if (!uri.IsDefaultPort)
                baseUrl += ":" + uri.Port;
            return baseUrl + uri.AbsolutePath;
        }

        private static List<KeyValuePair<string, string>> ParsePairs(string data)
        {
            List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
            foreach (string pair in data.Split('&'))
            {
                // Empty pieces are skipped, so "a=1&&b" gives two pairs. A piece without "=" gets
                // an empty value.
                if (pair.Length == 0)
                    continue;
                int eq = pair.IndexOf('=');
                if (eq < 0)
                    pairs.Add(new KeyValuePair<string, string>(HttpUtility.UrlDecode(pair), ""));
                else
                    pairs.Add(new KeyValuePair<string, string>(HttpUtility.UrlDecode(pair.Substring(0, eq)), HttpUtility.UrlDecode(pair.Substring(eq + 1))));
            }
            return pairs;
        }

        private static Dictionary<string, string> ParseQuery(string data)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            // Trim drops surrounding whitespace such as a trailing newline. When a key repeats,
            // the last value wins.
            foreach (KeyValuePair<string, string> pair in ParsePairs(data.Trim()))
                result[pair.Key] = pair.Value;
            return result;
        }

        private static string FormString(List<KeyValuePair<string, string>> pairs)
        {
            List<string> encoded = new List<string>();
            foreach (KeyValuePair<string, string> p in pairs)
                encoded.Add(UrlEncode(p.Key) + "=" + UrlEncode(p.Value));
            return string.Join("&", encoded);
        }

        private static string QueryString(List<KeyValuePair<string, string>> pairs)
        {
            // With no pairs this returns "", so no bare "?" is appended.
            return pairs.Count > 0 ? "?" + FormString(pairs) : "";
        }

        private static byte[] MultipartBody(List<PostDataParam> parts, string boundary)
        {
            MemoryStream body = new MemoryStream();
            foreach (PostDataParam part in parts)
            {
                // Each part is the boundary line and a Content-Disposition header, a blank line,
                // the content, and a CRLF.
                string head = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + part.Name + "\"";
                byte[] content;
                if (part.Type == PostDataParamType.File)
                {
                    head += "; filename=\"" + part.FileName + "\"\r\nContent-Type: " + MimeType(part.FileName);
                    // For file parts, Value holds the path, and the whole file is read into
                    // memory.
                    content = File.ReadAllBytes(part.Value);
                }
                else
                    content = Encoding.UTF8.GetBytes(part.Value);
                byte[] headBytes = Encoding.UTF8.GetBytes(head + "\r\n\r\n");
                body.Write(headBytes, 0, headBytes.Length);
                body.Write(content, 0, content.Length);
                body.Write(Encoding.ASCII.GetBytes("\r\n"), 0, 2);
            }
            // The closing delimiter carries the trailing "--".
            byte[] end = Encoding.ASCII.GetBytes("--" + boundary + "--\r\n");
            body.Write(end, 0, end.Length);
            return body.ToArray();
        }

        private static string MimeType(string fileName)
        {
            // The extension is lower-cased, so ".JPG" also maps to image/jpeg. Unknown or missing
            // extensions fall to application/octet-stream.
            switch (Path.GetExtension(fileName).ToLower())
            {
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                default: return "application/octet-stream";
            }
        }

        private static void WriteBody(HttpWebRequest request, byte[] body)
        {
            // The length is set before the request stream is opened, so it goes out with the
            // headers.
            request.ContentLength = body.Length;
            using (Stream requestStream = request.GetRequestStream())
                requestStream.Write(body, 0, body.Length);
        }

        /// <summary>
        /// Reads the whole answer. Rate-limit headers are recorded from error answers too, and the
        /// WebException is passed on unchanged.
        /// </summary>
        private string ReadResponse(HttpWebRequest request)
        {
            try
            {
                using (WebResponse response = request.GetResponse())
                {
                    // Rate limits are recorded before the body is read.
                    RecordRateLimit(response);
                    using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                        return reader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                // A WebException without a Response, such as a timeout or a failed connection, has
                // no headers to record.
                if (ex.Response != null)
                    RecordRateLimit(ex.Response);
                // A bare throw keeps the original stack trace and the Response for callers.
                throw;
            }
        }

        private void RecordRateLimit(WebResponse response)
        {
            string limit = response.Headers["x-rate-limit-limit"];
            string remaining = response.Headers["x-rate-limit-remaining"];
            string reset = response.Headers["x-rate-limit-reset"];
            int cap, left;
            long resetAt;
            // All three headers must parse; otherwise the values from an earlier answer stay as
            // they were.
            if (int.TryParse(limit, out cap) && int.TryParse(remaining, out left) && long.TryParse(reset, out resetAt))
            {
                RateLimitCap = cap;
                RateLimitRemaining = left;
                RateLimitReset = resetAt;
            }
        }
        #endregion
    }
}
