/*
 * Wraps the Twitter REST, streaming and TweetMarker endpoints behind one connection object that
 * sends every call through an oAuth helper and returns raw JSON, parsed XML or nothing. Most feed
 * reads go through GetJsonFeed or GetXmlFeed. These first call CheckTwitterMetadata to refresh
 * rate-limit, configuration and trend data, then return null without calling out when the cached
 * limit shows zero calls left. Configuration and trends live in static fields shared by every
 * instance, while rate-limit state, tokens and TweetMarker bookkeeping belong to one instance.
 * TweetMarker positions are queued by SetTweetMarker and pushed every 15 seconds by a
 * BackgroundWorker, with a lock on a type guarding the shared dictionaries between caller and
 * worker. A static switch picks http or https for most URLs and returns to https after a set
 * number of plain requests.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using System.Text;
using System.IO;
using System.Web;
using System.Threading;
using System.ComponentModel;
using System.Globalization;

namespace Trowl
{
    public class TwitterConnection
    {
        /// <summary>
        /// The oAuth helper holding the tokens and performing every request and stream operation
        /// here; TransferUserStream reaches into another instance's helper.
        /// </summary>
        private oAuth.oAuthTwitter oauthTwitter;
        public enum ProfileImageSize { MINI, NORMAL, BIGGER };
        /// <summary>
        /// Shared by all instances; GetTwitterTrends replaces it at most once every five minutes
        /// and TrendsRecent reads its timestamp.
        /// </summary>
        private static TwitterTrends CachedTrends;
        /// <summary>
        /// A mutable struct held in a field, so calls such as RateLimit.UpdateValues change this
        /// field in place; it belongs to one instance, unlike the static configuration.
        /// </summary>
        private RateLimitDetails RateLimit;
        /// <summary>
        /// Starts with zero limits and a minimum timestamp so the first UpdateConfigurationData
        /// call always fetches; the static properties below return zeros until a fetch succeeds
        /// with all five values positive.
        /// </summary>
        private static ConfigurationDetails TwitterConfig = new ConfigurationDetails(0, 0, 0, 0, 0, DateTime.MinValue);
        /// <summary>
        /// Holds queued ids, ids last sent and cached server values; every call that changes it
        /// runs under a lock on the TweetMarkerDetails type.
        /// </summary>
        private TweetMarkerDetails TweetMarkerStatus = new TweetMarkerDetails();
        /// <summary>
        /// Created lazily by SetTweetMarker and cancelled by CloseUserStream; null until the first
        /// marker is set.
        /// </summary>
        private BackgroundWorker bgTweetMarkerUpdate;

        /// <summary>
        /// Reads the static TwitterConfig, so every instance sees the same value; 0 until
        /// configuration has been fetched.
        /// </summary>
        public static int ShortUrlLength
        {
            get { return TwitterConfig.ShortUrlLength; }
        }

        public static int ShortUrlLengthHttps
        {
            get { return TwitterConfig.ShortUrlLengthHttps; }
        }

        public static int MaxMediaAllowed
        {
            get { return TwitterConfig.MaxMediaAllowed; }
        }

        public static long MaxPhotoSize
        {
            get { return TwitterConfig.MaxPhotoSize; }
        }

        /// <summary>
        /// Backed by the characters_reserved_per_media value from the configuration response.
        /// </summary>
        public static int MediaUrlLength
        {
            get { return TwitterConfig.MediaUrlLength; }
        }

        /// <summary>
        /// Time of the last accepted configuration fetch, DateTime.MinValue before one succeeds.
        /// </summary>
        public static DateTime LastConfigurationCheck
        {
            get { return TwitterConfig.LastUpdated; }
        }

        /// <summary>
        /// Reports 0 when the rate-limit snapshot is older than five minutes or was never taken;
        /// RateLimitRemaining follows the same rule and RateLimitReset returns DateTime.MinValue in
        /// that case.
        /// </summary>
        public int RateLimitCap
        {
            get
            {
                if (RateLimit.IsCurrent)
                    return RateLimit.Limit;
                else
                    return 0;
            }
        }

        public int RateLimitRemaining
        {
            get
            {
                if (RateLimit.IsCurrent)
                    return RateLimit.Remaining;
                else
                    return 0;
            }
        }

        public DateTime RateLimitReset
        {
            get
            {
                if (RateLimit.IsCurrent)
                    return RateLimit.ResetAt;
                else
                    return DateTime.MinValue;
            }
        }

        #region Event Handlers

        /// <summary>
        /// Static, so subscribers hear about trends fetched by any instance; raised synchronously
        /// on the thread running GetTwitterTrends.
        /// </summary>
        public static event AfterTrendsUpdateEventHandler AfterTrendsUpdate;

        protected static void OnAfterTrendsUpdate(TrendEventArgs e)
        {
            if (AfterTrendsUpdate != null)
                AfterTrendsUpdate(e);
        }

        #endregion

        #region SSL High Availability

        /// <summary>
        /// use_ssl and SslRetryCount are static, so the protocol choice and its countdown are
        /// shared by all connections.
        /// </summary>
        private static bool use_ssl;
        private static int SslRetryCount;

        /// <summary>
        /// Turning SSL off arms a countdown of ten plain-http URLs; turning it on leaves the
        /// counter alone.
        /// </summary>
        public static bool UseSSL
        {
            get { return use_ssl; }
            set { use_ssl = value; if (! use_ssl) SslRetryCount = 10; }
        }

        private static String HttpProtocol
        {
            get
            {
                if (! UseSSL && SslRetryCount <= 0)
                    UseSSL = true;

                if (UseSSL)
                    return "https://";

                SslRetryCount--;
                return "http://";
            }
        }

        #endregion

        /// <summary>
        /// Authorized only means both token and secret differ from the empty string; nothing is
        /// checked against the server.
        /// </summary>
        public bool IsAuthorized
        {
            get
            {
                if (oauthTwitter.Token != String.Empty && oauthTwitter.TokenSecret != String.Empty)
                    return true;
                else
                    return false;
            }
        }

        public String Token
        {
            get { return oauthTwitter.Token; }
            set { oauthTwitter.Token = value; }
        }

        public String TokenSecret
        {
            get { return oauthTwitter.TokenSecret; }
            set { oauthTwitter.TokenSecret = value; }
        }

        /// <summary>
        /// True when cached trends exist and their as-of time, converted to local time, is at most
        /// five minutes old; GetTwitterTrends uses the same window to decide whether to refetch.
        /// </summary>
        public static bool TrendsRecent
        {
            get
            {
                if (CachedTrends != null
                    && DateTime.Now.Subtract(CachedTrends.CurrentAsOf.ToLocalTime()).TotalMinutes <= 5
                )
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// The query is appended as given, with no encoding here.
        /// </summary>
        public static string GetTwitterSearchUrl(string query)
        {
            return "https://twitter.com/search?q=" + query;
        }

        /// <summary>
        /// RateLimit starts with a zero cap and a minimum timestamp, so it is not current and the
        /// first gated request refreshes it.
        /// </summary>
        public TwitterConnection()
        {
            this.oauthTwitter = new oAuth.oAuthTwitter();
            this.RateLimit = new RateLimitDetails(0, 0);
        }

        /// <summary>
        /// A null feed yields a fresh T with default members instead of null; malformed JSON
        /// surfaces as an Exception carrying the serializer's message, with the original as inner
        /// exception.
        /// </summary>
        public static T TranslateJson<T>(String jsonFeed) where T : class, new()
        {
            T feedData = new T();
            if (jsonFeed != null)
            {
                try
                {
                    System.Runtime.Serialization.Json.DataContractJsonSerializer jsonSerializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(feedData.GetType());
                    byte[] jsonData = System.Text.Encoding.UTF8.GetBytes(jsonFeed);
                    MemoryStream jsonStream = new MemoryStream(jsonData);
                    feedData = jsonSerializer.ReadObject(jsonStream) as T;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message, ex);
                }
            }
            return feedData;
        }

        /// <summary>
        /// LastUpdated only moves when all five values are positive, so a failed or partial
        /// response leaves it unchanged and the next call tries again; after a good fetch the check
        /// waits a full day.
        /// </summary>
        private void UpdateConfigurationData()
        {
            // Starting from DateTime.MinValue, the first call always qualifies.
            if (DateTime.Now > TwitterConfig.LastUpdated.AddDays(1))
            {
                string url = HttpProtocol + "api.twitter.com/1.1/help/configuration.json";
                // Uses SendOauthRequest directly, so this fetch is not held back by the rate-limit
                // gate in GetJsonFeed.
                string jsonFeed = SendOauthRequest(url);
                if (jsonFeed != null)
                {
                    configuration data = TranslateJson<configuration>(jsonFeed);
                    int shortUrl = 0;
                    int shortUrlHttps = 0;
                    int mediaCharactersReserved = 0;
                    int maxMediaAllowed = 0;
                    long photoSizeLimit = 0;
                    if (data != null)
                    {
                        shortUrl = data.short_url_length;
                        shortUrlHttps = data.short_url_length_https;
                        mediaCharactersReserved = data.characters_reserved_per_media;
                        maxMediaAllowed = data.max_media_per_upload;
                        photoSizeLimit = data.photo_size_limit;
                    }
                    // Any zero or missing field discards the whole response rather than storing a
                    // partial configuration.
                    if (shortUrl > 0 && shortUrlHttps > 0 && mediaCharactersReserved > 0 && maxMediaAllowed > 0 && photoSizeLimit > 0)
                    {
                        TwitterConfig.UpdateConfigurationDetails(shortUrl, shortUrlHttps, mediaCharactersReserved, maxMediaAllowed, photoSizeLimit, DateTime.Now);
                    }
                }
            }
        }

        /// <summary>
        /// Prefers the cap, remaining count and reset time the oAuth helper exposes; only when that
        /// cap is 0 and the cached snapshot is over five minutes old does it query the
        /// rate_limit_status endpoint.
        /// </summary>
        public void UpdateRateLimit()
        {
            // Building the URL reads HttpProtocol even when no request follows, so each call
            // counts down the http retry counter while SSL is off.
            string url = HttpProtocol + "api.twitter.com/1.1/application/rate_limit_status.json";
                if (oauthTwitter.RateLimitCap > 0)
                {
                    int unix = 0;
                    try
                    {
                        // A reset value that will not convert leaves unix at 0, and UpdateValues
                        // then keeps the previous reset time.
                        unix = Convert.ToInt32(oauthTwitter.RateLimitReset);
                    }
                    catch { }
                    RateLimit.UpdateValues(oauthTwitter.RateLimitCap, oauthTwitter.RateLimitRemaining, unix);
                }
                else
                {
                    if (!RateLimit.IsCurrent)
                    {
                        string jsonFeed = SendOauthRequest(url);
                        if (jsonFeed != null)
                        {
                            rate_limit_details limit = TranslateJson<rate_limit_details>(jsonFeed);
                            // Takes the home_timeline bucket as the figure for the whole
                            // connection; the two-argument overload leaves the reset time
                            // unchanged.
                            RateLimit.UpdateValues(limit.resources.statuses.home_timeline.limit, limit.resources.statuses.home_timeline.remaining);
                        }
                    }
                }
        }

        public String GetUserDetailsJson()
        {
            String url = HttpProtocol + "api.twitter.com/1.1/account/verify_credentials.json";
            return GetJsonFeed(url);
        }

        /// <summary>
        /// Always uses https for the streaming host, whatever UseSSL says; with allReplies the
        /// request carries replies=all.
        /// </summary>
        public StreamReader OpenUserStream(bool allReplies)
        {
            string parameters=String.Empty;
            if (allReplies)
                parameters = "replies=all";
            return oauthTwitter.oAuthOpenStream("https://userstream.twitter.com/1.1/user.json", parameters);
        }

        /// <summary>
        /// Closing the stream also asks the TweetMarker worker to stop; the worker notices only
        /// after its current 15-second sleep.
        /// </summary>
        public void CloseUserStream()
        {
            oauthTwitter.oAuthCloseStream();
            if (bgTweetMarkerUpdate != null && bgTweetMarkerUpdate.IsBusy)
                bgTweetMarkerUpdate.CancelAsync();
        }

        public String ReadUserStream()
        {
            return oauthTwitter.oAuthReadStream();
        }

        public void TransferUserStream(TwitterConnection source)
        {
            oauthTwitter.oAuthTransferStream(source.oauthTwitter);
        }

        /// <summary>
        /// The three updates share one try block in this order, so an exception in the rate-limit
        /// or configuration step skips the later ones, and no failure reaches the caller.
        /// </summary>
        public void CheckTwitterMetadata()
        {
            try
            {
                UpdateRateLimit();
                UpdateConfigurationData();
                GetTwitterTrends();
            }
            catch (Exception ex)
            {
                // Squelch any issues updating since this is opportunistic, not critical.
            }

        }

        /// <summary>
        /// A non-null postData, even an empty one, makes the request a POST; otherwise GET.
        /// WebExceptions are rethrown with the same status and response so GetError can still
        /// inspect the HTTP result.
        /// </summary>
        private String SendOauthRequest(String url, String postData = null)
        {
            string response = null;

            try
            {
                response = oauthTwitter.oAuthWebRequest((postData != null ? oAuth.oAuthTwitter.Method.POST : oAuth.oAuthTwitter.Method.GET), url, postData);
            }
            catch (WebException ex)
            {
                throw new WebException(ex.Message, ex, ex.Status, ex.Response);
            }

            return response;
        }

        /// <summary>
        /// Serves the XML timeline methods; like GetJsonFeed it refreshes metadata first and
        /// returns null without calling out when the cached limit shows zero calls left.
        /// </summary>
        private XDocument GetXmlFeed(String url)
        {
            string response = null;
            XDocument results = null;

            CheckTwitterMetadata();
            if (RateLimit.IsOverLimit)
                return null;

            try
            {
                response = oauthTwitter.oAuthWebRequest(oAuth.oAuthTwitter.Method.GET, url, null);
            }
            catch (WebException ex)
            {
                throw new WebException(ex.Message, ex, ex.Status, ex.Response);
            }

            if (response != null)
            {
                try
                {
                    // A null response leaves results null; malformed XML raises an XmlException
                    // wrapping the parser's.
                    results = XDocument.Parse(response);
                }
                catch (XmlException ex)
                {
                    throw new XmlException(ex.Message, ex);
                }
            }

            return results;
        }

        /// <summary>
        /// Each call may issue up to three extra requests through CheckTwitterMetadata before its
        /// own; IsOverLimit then reads the snapshot just refreshed.
        /// </summary>
        private String GetJsonFeed(String url, String postData = null)
        {
            CheckTwitterMetadata();
            if (RateLimit.IsOverLimit)
                return null;
            else
                return SendOauthRequest(url, postData);
        }

        /// <summary>
        /// A maxTweetId of 0 means a first load and fetches 10 statuses; any other value fetches up
        /// to 200 newer than that id via since_id. The mentions and direct-message methods below
        /// follow the same rule.
        /// </summary>
        public XDocument GetFriendsTimeline(long maxTweetId)
        {
            String url;
            if (maxTweetId == 0)
                url = HttpProtocol + "api.twitter.com/1/statuses/home_timeline.xml?include_entities=1&count=10";
            else
                url = HttpProtocol + "api.twitter.com/1/statuses/home_timeline.xml?include_entities=1&count=200&since_id=" + maxTweetId;

            return GetXmlFeed(url);
        }

        public string GetFriendsTimelineJson(long maxTweetId)
        {
            String url;
            if (maxTweetId == 0)
                url = HttpProtocol + "api.twitter.com/1.1/statuses/home_timeline.json?include_entities=1&count=10";
            else
                url = HttpProtocol + "api.twitter.com/1.1/statuses/home_timeline.json?include_entities=1&count=200&since_id=" + maxTweetId;

            return GetJsonFeed(url);
        }

        public XDocument GetAllMentions(long maxTweetId)
        {
            String url;
            if (maxTweetId == 0)
                url = HttpProtocol + "api.twitter.com/1/statuses/mentions.xml?include_entities=1&count=10";
            else
                url = HttpProtocol + "api.twitter.com/1/statuses/mentions.xml?include_entities=1&count=200&since_id=" + maxTweetId;

            return GetXmlFeed(url);
        }

        public string GetAllMentionsJson(long maxTweetId)
        {
            String url;
            if (maxTweetId == 0)
                url = HttpProtocol + "api.twitter.com/1.1/statuses/mentions_timeline.json?include_entities=1&count=10";
            else
                url = HttpProtocol + "api.twitter.com/1.1/statuses/mentions_timeline.json?include_entities=1&count=200&since_id=" + maxTweetId;

            return GetJsonFeed(url);
        }

        public XDocument GetDms(long maxDmId)
        {
            String url;
            if (maxDmId == 0)
                url = HttpProtocol + "api.twitter.com/1/direct_messages.xml?count=10";
            else
                url = HttpProtocol + "api.twitter.com/1/direct_messages.xml?count=200&since_id=" + maxDmId;

            return GetXmlFeed(url);
        }

        public string GetDmsJson(long maxDmId)
        {
            String url;
            if (maxDmId == 0)
                url = HttpProtocol + "api.twitter.com/1.1/direct_messages.json?count=10";
            else
                url = HttpProtocol + "api.twitter.com/1.1/direct_messages.json?count=200&since_id=" + maxDmId;

            return GetJsonFeed(url);
        }

        /// <summary>
        /// The list's own LastTweetId drives the same choice between 10 and 200.
        /// </summary>
        public string GetListStatuses(TwitterList list)
        {
            String url;
            if (list.LastTweetId == 0)
                url = HttpProtocol + "api.twitter.com/1.1/lists/statuses.json?count=10&list_id=" + list.Id;
            else
                url = HttpProtocol + "api.twitter.com/1.1/lists/statuses.json?count=200&since_id=" + list.LastTweetId + "&list_id=" + list.Id;

            return GetJsonFeed(url);
        }

        public string GetAccountDetails(long userid)
        {
            string url = HttpProtocol + "api.twitter.com/1.1/users/lookup.json?user_id=" + userid;
            return GetJsonFeed(url);
        }

        /// <summary>
        /// Ids are joined with commas and sent in the body, so [12, 34] gives "user_id=12,34" and
        /// an empty list sends "user_id="; the non-null body makes SendOauthRequest use POST.
        /// </summary>
        public string GetAccountDetails(List<long> userid)
        {
            string aggregated = string.Join(",",userid);
            string url = HttpProtocol + "api.twitter.com/1.1/users/lookup.json";
            return GetJsonFeed(url, "user_id=" + aggregated);
        }

        /// <summary>
        /// This and the two methods after it call the oAuth helper directly, bypassing the
        /// rate-limit gate, and return nothing on success; failures surface as WebException.
        /// </summary>
        public void ReportUserForSpam(String screenName)
        {
            String url = HttpProtocol + "api.twitter.com/1.1/users/report_spam.json";
            String postData = "screen_name=" + screenName;
            try
            {
                oauthTwitter.oAuthWebRequest(oAuth.oAuthTwitter.Method.POST, url, postData);
            }
            catch (WebException ex)
            {
                throw new WebException(ex.Message, ex, ex.Status, ex.Response);
            }
        }

        public void BlockUser(String screenName)
        {
            String url = HttpProtocol + "api.twitter.com/1.1/blocks/create.json";
            String postData = "screen_name=" + screenName;
            try
            {
                oauthTwitter.oAuthWebRequest(oAuth.oAuthTwitter.Method.POST, url, postData);
            }
            catch (WebException ex)
            {
                throw new WebException(ex.Message, ex, ex.Status, ex.Response);
            }
        }

        public void FollowUser(String screenName)
        {
            String url = HttpProtocol + "api.twitter.com/1.1/friendships/create.json";
            String postData = "screen_name=" + screenName;
            try
            {
                oauthTwitter.oAuthWebRequest(oAuth.oAuthTwitter.Method.POST, url, postData);
            }
            catch (WebException ex)
            {
                throw new WebException(ex.Message, ex, ex.Status, ex.Response);
            }
        }

        public string GetSavedSearches()
        {
            String url = HttpProtocol + "api.twitter.com/1.1/saved_searches/list.json";
            return GetJsonFeed(url);
        }

        /// <summary>
        /// Returns null without a request when query.CanQuery() is false. The first search, with
        /// LastId 0, asks for 5 results and later ones for 100; since_id is always sent, as 0 on
        /// the first search.
        /// </summary>
        public string GetTwitterSearchResults(TwitterSearchQuery query)
        {
            string jsonResults = null;
            if (query.CanQuery())
            {
                String searchUrl = HttpProtocol + "api.twitter.com/1.1/search/tweets.json";
                if (query.LastId == 0)
                    searchUrl = searchUrl + "?count=5";
                else
                    searchUrl = searchUrl + "?count=100";
                // UrlEncode makes the search text a valid query-string value, for example turning
                // a space into '+'.
                searchUrl = searchUrl + "&q=" + HttpUtility.UrlEncode(query.QueryString) + "&since_id=" + query.LastId;
                try
                {
                    jsonResults = SendOauthRequest(searchUrl);
                }
                catch (WebException ex)
                {
                    // Lets the query read headers from the failed response before the exception
                    // propagates.
                    if (ex.Response != null)
                        query.ProcessErrorHeaders(ex.Response.Headers);
                    throw ex;
                }
            }
            return jsonResults;
        }

        /// <summary>
        /// Refreshes the shared cache when it is missing or more than five minutes old, then
        /// returns it. The place id and https are fixed here, and the call bypasses the rate-limit
        /// gate.
        /// </summary>
        public TwitterTrends GetTwitterTrends()
        {
            if (CachedTrends == null || DateTime.Now.Subtract(CachedTrends.CurrentAsOf.ToLocalTime()).TotalMinutes > 5)
            {
                string searchUrl = "https://api.twitter.com/1.1/trends/place.json?id=1";
                string jsonResults = SendOauthRequest(searchUrl);
                // A null response becomes an empty list, and First then throws
                // InvalidOperationException, which CheckTwitterMetadata swallows but direct
                // callers receive.
                List<trends_list> results = TranslateJson<List<trends_list>>(jsonResults);
                trends_list result=results.First();
                if (result != null)
                {
                    TwitterTrends newTrends = new TwitterTrends(result.as_of);
                    foreach (trend trndInfo in result.trends)
                        newTrends.AddTrend(trndInfo.name, trndInfo.query);
                    if (newTrends != null)
                        CachedTrends = newTrends;
                    // Handlers run on this thread, after the cache is replaced and before
                    // GetTwitterTrends returns.
                    OnAfterTrendsUpdate(new TrendEventArgs{ newTrends=newTrends });
                }
            }
            return CachedTrends;
        }

        /// <summary>
        /// Optional fields are prepended so the status text stays last and can be appended
        /// URL-encoded. Example: reply id 5, latitude 10.5 and longitude -3 give
        /// "lat=10.5&amp;long=-3&amp;in_reply_to_status_id=5&amp;wrap_links=true&amp;status="
        /// followed by the encoded tweet.
        /// </summary>
        public void SendTweet(String tweet, long replyStatusId, double latitude, double longitude, List<String> mediaFiles)
        {
            String tweetSendData = "wrap_links=true&status=";
            if (replyStatusId > 0)
                tweetSendData = "in_reply_to_status_id=" + replyStatusId.ToString() + "&" + tweetSendData;
            // Out-of-range coordinates skip the geotag; the invariant culture keeps the decimal
            // separator as '.' in every locale.
            if (latitude >= -90 && latitude <= 90 && longitude >= -180 && longitude <= 180)
                tweetSendData = "lat=" + latitude.ToString(CultureInfo.InvariantCulture) + "&long=" + longitude.ToString(CultureInfo.InvariantCulture) + "&" + tweetSendData;
            try
            {
                String url = HttpProtocol;
                // Any media file switches to the update_with_media endpoint, and the file list
                // goes to the oAuth helper along with the form data.
                if (mediaFiles != null && mediaFiles.Count>0)
                    url += "api.twitter.com/1.1/statuses/update_with_media.json";
                else
                    url += "api.twitter.com/1.1/statuses/update.json";
                oauthTwitter.oAuthWebRequest(oAuth.oAuthTwitter.Method.POST, url, tweetSendData + HttpUtility.UrlEncode(tweet), mediaFiles);
            }
            catch (WebException ex)
            {
                throw new WebException(ex.Message, ex, ex.Status, ex.Response);
            }
        }

        /// <summary>
        /// Sends an empty body, which still makes a POST; the status id travels in the path.
        /// </summary>
        public void SendReTweet(long tweetStatusId)
        {
            String url = HttpProtocol + "api.twitter.com/1.1/statuses/retweet/" + tweetStatusId.ToString() + ".json";
            try
            {
                oauthTwitter.oAuthWebRequest(oAuth.oAuthTwitter.Method.POST, url, String.Empty);
            }
            catch (WebException ex)
            {
                throw new WebException(ex.Message, ex, ex.Status, ex.Response);
            }
        }

        /// <summary>
        /// The cursor is passed through unchanged; the same holds for the other Retrieve methods,
        /// all routed through the rate-limit gate.
        /// </summary>
        public String RetrieveFriends(String cursor)
        {
            String url = HttpProtocol + "api.twitter.com/1.1/friends/list.json?cursor=" + cursor;
            return GetJsonFeed(url);
        }

        public String RetrieveFriendIds(String cursor)
        {
            String url = HttpProtocol + "api.twitter.com/1.1/friends/ids.json?cursor=" + cursor;
            return GetJsonFeed(url);
        }

        public String RetrieveLists(String cursor)
        {
            String url = HttpProtocol + "api.twitter.com/1.1/lists/ownerships.json?cursor=" + cursor;
            return GetJsonFeed(url);
        }

        public String RetrieveSubscribedLists(String cursor)
        {
            String url = HttpProtocol + "api.twitter.com/1.1/lists/subscriptions.json?cursor=" + cursor;
            return GetJsonFeed(url);
        }

        public String RetrieveListMembers(TwitterList list, String cursor)
        {
            String url = HttpProtocol + "api.twitter.com/1.1/lists/members.json?list_id=" + list.Id + "&cursor=" + cursor;
            return GetJsonFeed(url);
        }

        /// <summary>
        /// Maps a WebException to a user-facing message. With no exception or no response, only a
        /// TLS trust failure gets its own text. Otherwise the HTTP status picks the message, and
        /// for 403 the body is also read as XML and the text of the last error element found is
        /// used, keeping the default text if the body will not parse.
        /// </summary>
        public static String GetError(WebException we)
        {
            String errorDesc;
            if (we == null || we.Response == null)
            {
                if (we != null && we.Status == WebExceptionStatus.TrustFailure)
                {
                    errorDesc = "Could not establish secure connection.";
                }
                else
                    errorDesc = "Unable to communicate with Twitter.";
            }
            else
            {
                // The cast throws if the response is not an HttpWebResponse.
                HttpStatusCode httpStatus = ((HttpWebResponse)we.Response).StatusCode;
                if (httpStatus == HttpStatusCode.Unauthorized)
                    errorDesc = "Account not authorized!";
                else if (httpStatus == HttpStatusCode.BadRequest)
                    errorDesc = "Rate limit exceeded.";
                else if (httpStatus == HttpStatusCode.Forbidden)
                {
                    errorDesc = "Update limit exceeded.";
                    if (we.Response != null)
                    {
                        // The stream is closed in the finally block whether parsing succeeds or
                        // not.
                        StreamReader errorStream = new StreamReader(we.Response.GetResponseStream());
                        if (errorStream != null)
                            try
                            {
                                String xmlData = errorStream.ReadToEnd();
                                XDocument xDoc = XDocument.Parse(xmlData);
                                foreach (XElement errorElement in xDoc.Root.Descendants("error"))
                                {
                                    errorDesc = (string)errorElement;
                                }
                            }
                            catch { }
                            finally
                            {
                                errorStream.Close();
                                errorStream.Dispose();
                            }
                    }
                }
                else if (httpStatus == HttpStatusCode.BadGateway || httpStatus == HttpStatusCode.ServiceUnavailable)
                    errorDesc = "Twitter is down or overloaded.";
                else if (httpStatus == HttpStatusCode.NotFound)
                    errorDesc = "Resource not found.";
                else
                    errorDesc = "Twitter error occurred! Please try again later.";
            }
            return errorDesc;
        }

        /// <summary>
        /// Returns true on success; a failure throws rather than returning false.
        /// </summary>
        public bool DeleteDirectMessage(long dmId)
        {
            String url = HttpProtocol + "api.twitter.com/1.1/direct_messages/destroy.json";
            try
            {
                oauthTwitter.oAuthWebRequest(oAuth.oAuthTwitter.Method.POST, url, "id=" + dmId);
                return true;
            }
            catch (WebException ex)
            {
                throw new WebException(ex.Message, ex, ex.Status, ex.Response);
            }
        }

        /// <summary>
        /// Returns the link the user opens to approve access; AuthorizeTwitterAccount then takes
        /// the PIN shown there.
        /// </summary>
        public String GetTwitterAuthorizeLink()
        {
            return oauthTwitter.AuthorizationLinkGet();
        }

        public void AuthorizeTwitterAccount(String pin)
        {
            // Passes the helper's current OAuthToken along with the PIN.
            oauthTwitter.AccessTokenGet(oauthTwitter.OAuthToken, pin);
        }

        #region TweetMarker Support

        /// <summary>
        /// Returns the last-read marker for a collection, from a five-minute cache when possible.
        /// The cache holds only timeline and mentions, since SetLastServerRetrieve writes only
        /// those keys, so any other name always goes to the server. A cache hit builds a
        /// tweetmarker holding just the requested collection. A server read returns the parsed
        /// response whole, a failed request returns null, and a reply that will not parse returns
        /// an empty tweetmarker.
        /// </summary>
        public tweetmarker GetIdFromTweetMarker(string username, string collectionName)
        {
            tweetmarker tweetMarkerLastRead = null;

            long cachedId = 0;
            // One shared retrieval time covers both collections, so fetching either refreshes the
            // window for both.
            if (TweetMarkerStatus.GetCachedServerValue(collectionName) > 0 && DateTime.Now < TweetMarkerStatus.GetLastServerRetrieve().AddMinutes(5))
                cachedId = TweetMarkerStatus.GetCachedServerValue(collectionName);
            else
            {
                string response = string.Empty;
                // Either name is rewritten so one request fetches both collections; the rewritten
                // name never matches below, but cachedId stays 0 on this path, so that block is
                // skipped anyway.
                if (collectionName == "timeline" || collectionName == "mentions")
                    collectionName = "timeline&collection=mentions";
                try
                {
                    response = oauthTwitter.oAuthEchoWebRequest(oAuth.oAuthTwitter.Method.GET, "https://api.tweetmarker.net/v2/lastread?api_key=" + HttpUtility.UrlEncode("YOUR_TWEETMARKER_API_KEY") + "&username=" + username + "&collection=" + collectionName, "https://api.twitter.com/1.1/account/verify_credentials.json", null);
                }
                catch
                {
                    // A failed request is logged and leaves response empty, so nothing is parsed.
                    TrowlLoad.WriteToLog("ERROR retrieving Tweet Marker from server!");
                }

                if (response != string.Empty)
                {
                    tweetMarkerLastRead = new tweetmarker();
                    System.Runtime.Serialization.Json.DataContractJsonSerializer jsonSerializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(tweetMarkerLastRead.GetType());
                    try
                    {
                        byte[] Data = System.Text.Encoding.UTF8.GetBytes(response);
                        MemoryStream Stream = new MemoryStream(Data);
                        tweetMarkerLastRead = jsonSerializer.ReadObject(Stream) as tweetmarker;
                        // Records the fetched ids as both cached and current values, so the worker
                        // does not echo them back, and restarts the five-minute window.
                        lock (typeof(TweetMarkerDetails))
                        {
                            TweetMarkerStatus.SetLastServerRetrieve(tweetMarkerLastRead);
                        }
                    }
                    catch (Exception ex)
                    {
                        TrowlLoad.WriteToLog("Stream Error: Could not parse! " + ex.Message);
                    }
                }
            }

            // Only reached with the caller's original name, since cachedId is set only on the
            // cache path; updated_at carries the local retrieval time as text.
            if (cachedId > 0)
                if (collectionName == "timeline")
                {
                    tweetMarkerLastRead = new tweetmarker();
                    tweetMarkerLastRead.timeline = new collection();
                    tweetMarkerLastRead.timeline.id = cachedId;
                    tweetMarkerLastRead.timeline.updated_at = TweetMarkerStatus.GetLastServerRetrieve().ToString();
                }
                else if (collectionName == "mentions")
                {
                    tweetMarkerLastRead = new tweetmarker();
                    tweetMarkerLastRead.mentions = new collection();
                    tweetMarkerLastRead.mentions.id = cachedId;
                    tweetMarkerLastRead.mentions.updated_at = TweetMarkerStatus.GetLastServerRetrieve().ToString();
                }
            return tweetMarkerLastRead;
        }

        /// <summary>
        /// Queues the id under the lock and makes sure the worker runs. The worker keeps the
        /// username it was started with for its whole run, so a later call with another username
        /// does not change what it sends until it stops and is restarted.
        /// </summary>
        public void SetTweetMarker(string username, string collectionName, long id)
        {
            if (bgTweetMarkerUpdate == null)
            {
                bgTweetMarkerUpdate = new BackgroundWorker();
                bgTweetMarkerUpdate.WorkerSupportsCancellation = true;
                bgTweetMarkerUpdate.DoWork += new DoWorkEventHandler(bgTweetMarkerUpdate_DoWork);
            }
            lock (typeof(TweetMarkerDetails))
            {
                TweetMarkerStatus.UpdateId(collectionName, id);
            }
            // RunWorkerAsync throws if the worker is already running, hence the IsBusy check.
            if (!bgTweetMarkerUpdate.IsBusy)
                bgTweetMarkerUpdate.RunWorkerAsync(username);
        }

        /// <summary>
        /// Clears queued and sent ids and the retrieval time; cached server values stay, but with
        /// the time reset the next GetIdFromTweetMarker goes back to the server.
        /// </summary>
        public void ResetTweetMarkerUpdates()
        {
            lock (typeof(TweetMarkerDetails))
            {
                TweetMarkerStatus.Reset();
            }
        }

        /// <summary>
        /// Loops until cancelled, each pass taking the JSON for changed collections under the lock
        /// and posting it outside the lock. A failed post is only logged: MarkUpdated has already
        /// moved those ids into currentIds, so the same values are not sent again.
        /// </summary>
        private void bgTweetMarkerUpdate_DoWork(object sender, DoWorkEventArgs e)
        {
            string username = (string)e.Argument;
            while (!bgTweetMarkerUpdate.CancellationPending)
            {
                string jsonSend = string.Empty;
                lock (typeof(TweetMarkerDetails))
                {
                    jsonSend = TweetMarkerStatus.GetUpdateJson();
                }
                if (jsonSend != string.Empty)
                {
                    try
                    {
                        // The JSON body is the collection map built by GetUpdateJson, and the echo
                        // request names a credentials URL alongside the TweetMarker address.
                        oauthTwitter.oAuthEchoWebRequest(oAuth.oAuthTwitter.Method.POST, "https://api.tweetmarker.net/v2/lastread?api_key=" + HttpUtility.UrlEncode("YOUR_TWEETMARKER_API_KEY") + "&username=" + username, "https://api.twitter.com/1/account/verify_credentials.json", jsonSend);
                    }
                    catch
                    {
                        TrowlLoad.WriteToLog("ERROR updating Tweet Marker on server!");
                    }
                }
                // Sets the push cadence to at most one post every 15 seconds; cancellation is
                // noticed only after the sleep.
                Thread.Sleep(15000);
            }
        }

        /// <summary>
        /// Bookkeeping for TweetMarker ids: updateIds holds the latest id per collection set
        /// locally, currentIds the id last sent or read from the server, and cachedServerValues the
        /// last server values for timeline and mentions. A collection is sent only when its update
        /// id differs from its current id.
        /// </summary>
        class TweetMarkerDetails
        {
            private Dictionary<string, long> currentIds = new Dictionary<string, long>();
            private Dictionary<string, long> updateIds = new Dictionary<string, long>();
            private DateTime lastServerRetrieve = DateTime.MinValue;
            private Dictionary<string, long> cachedServerValues = new Dictionary<string, long>();

            /// <summary>
            /// Leaves cachedServerValues untouched.
            /// </summary>
            public void Reset()
            {
                currentIds.Clear();
                updateIds.Clear();
                lastServerRetrieve = DateTime.MinValue;
            }

            public DateTime GetLastServerRetrieve()
            {
                return lastServerRetrieve;
            }

            public long GetCachedServerValue(string collectionName)
            {
                if (cachedServerValues.ContainsKey(collectionName))
                    return cachedServerValues[collectionName];
                else
                    return 0;
            }

            /// <summary>
            /// Missing collections and ids of 0 are ignored, but the retrieval time is refreshed
            /// regardless.
            /// </summary>
            public void SetLastServerRetrieve(tweetmarker tm)
            {
                if (tm.timeline != null)
                    if (tm.timeline.id > 0)
                        currentIds["timeline"] = cachedServerValues["timeline"] = tm.timeline.id;
                if (tm.mentions != null)
                    if (tm.mentions.id > 0)
                        currentIds["mentions"] = cachedServerValues["mentions"] = tm.mentions.id;
                lastServerRetrieve = DateTime.Now;
            }

            public void UpdateId(string collectionName, long id)
            {
                updateIds[collectionName] = id;
            }

            /// <summary>
            /// Like GetUpdateJson but yields one JSON string per changed collection. Example: with
            /// updateIds {timeline: 100} and currentIds {timeline: 90} it returns one string
            /// encoding {"timeline":{"id":100}} and sets the current timeline id to 100.
            /// </summary>
            public List<string> GetUpdatedIds()
            {
                List<string> updatedCollections = new List<string>();
                foreach (string collectionName in updateIds.Keys)
                    if (!currentIds.ContainsKey(collectionName))
                        currentIds[collectionName] = updateIds[collectionName];
                    else if (currentIds[collectionName] != updateIds[collectionName])
                        updatedCollections.Add(MarkUpdated(collectionName));
                return updatedCollections;
            }

            /// <summary>
            /// A collection seen for the first time is adopted into currentIds without being sent;
            /// only later changes produce output. Example: updateIds {timeline: 100, mentions: 7}
            /// with currentIds {timeline: 90} adds mentions 7 silently and returns
            /// {"timeline":{"id":100}}; a second call with nothing new returns the empty string,
            /// which the worker treats as nothing to send.
            /// </summary>
            public string GetUpdateJson()
            {
                List<string> updatedCollections = new List<string>();
                foreach (string collectionName in updateIds.Keys)
                    if (!currentIds.ContainsKey(collectionName))
                        currentIds[collectionName] = updateIds[collectionName];
                    else if (currentIds[collectionName] != updateIds[collectionName])
                        updatedCollections.Add(collectionName);
                return MarkUpdated(updatedCollections);
            }

            /// <summary>
            /// Encodes {name:{id:n}} through the JSON library and marks n as current, so the same
            /// value is not produced twice.
            /// </summary>
            private string MarkUpdated(string collectionName)
            {
                long updateId = updateIds[collectionName];
                Hashtable ht = new Hashtable();
                Hashtable htSub = new Hashtable();
                htSub.Add("id", updateId);
                ht.Add(collectionName, htSub);
                string jsonstring = Procurios.Public.JSON.JsonEncode(ht);
                currentIds[collectionName] = updateId;
                return jsonstring;
            }

            /// <summary>
            /// Builds one object with an entry per collection; an empty list gives the empty
            /// string. Hashtable does not fix key order, so entries may appear in any order.
            /// </summary>
            private string MarkUpdated(List<string> collectionNames)
            {
                if (collectionNames.Count > 0)
                {
                    Hashtable htBig = new Hashtable();
                    foreach (string collectionName in collectionNames)
                    {
                        long updateId = updateIds[collectionName];
                        Hashtable htSub = new Hashtable();
                        htSub.Add("id", updateId);
                        htBig.Add(collectionName, htSub);
                        currentIds[collectionName] = updateId;
                    }
                    return Procurios.Public.JSON.JsonEncode(htBig);
                }
                return string.Empty;
            }

            /// <summary>
            /// Returns 0 for a collection never seen.
            /// </summary>
            public long GetCurrentId(string collectionName)
            {
                if (currentIds.ContainsKey(collectionName))
                    return currentIds[collectionName];
                else
                    return 0;
            }
        }
        #endregion

        #region struct

        /// <summary>
        /// Snapshot of one rate-limit reading, current for five minutes after UpdateValues. Both
        /// constructors leave LastUpdated at DateTime.MinValue, so a freshly built snapshot is
        /// never current.
        /// </summary>
        struct RateLimitDetails
        {
            private int total;
            private int current;
            private DateTime LastUpdated;
            private DateTime reset;

            public int Limit
            {
                get { return total; }
            }
            public int Remaining
            {
                get { return current; }
            }

            public RateLimitDetails(int newTotal, int newRemaining, int unixTimestamp)
            {
                total = newTotal;
                current = newRemaining;
                // The reset time here stays in UTC clock time with an unspecified kind, whereas
                // the three-argument UpdateValues converts it to local time.
                reset = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(unixTimestamp);
                this.LastUpdated = DateTime.MinValue;
            }

            public RateLimitDetails(int newTotal, int newRemaining)
            {
                total = newTotal;
                current = newRemaining;
                reset = DateTime.MinValue;
                this.LastUpdated = DateTime.MinValue;
            }

            public void UpdateValues(int newTotal, int newRemaining)
            {
                total = newTotal;
                current = newRemaining;
                this.LastUpdated = DateTime.Now;
            }

            public void UpdateValues(int newTotal, int newRemaining, int newResetTimestamp)
            {
                total = newTotal;
                current = newRemaining;
                // A non-positive timestamp keeps the previous reset time.
                if (newResetTimestamp > 0)
                {
                    reset = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds((double)newResetTimestamp);
                    reset = reset.ToLocalTime();
                }
                this.LastUpdated = DateTime.Now;
            }

            public Boolean IsCurrent
            {
                get
                {
                    if (DateTime.Now.Subtract(this.LastUpdated).TotalMinutes <= 5)
                        return true;
                    else
                        return false;
                }
            }

            /// <summary>
            /// Over the limit only when a cap is known and exactly zero calls remain; a zero cap,
            /// as before any update, never blocks.
            /// </summary>
            public Boolean IsOverLimit
            {
                get
                {
                    if (total > 0 && current == 0)
                        return true;
                    else
                        return false;
                }
            }

            public DateTime ResetAt
            {
                get { return reset; }
            }
        }

        /// <summary>
        /// Changed only through UpdateConfigurationDetails, which replaces all six fields together;
        /// because TwitterConfig is a static field, calling it there updates the shared copy in
        /// place.
        /// </summary>
        struct ConfigurationDetails
        {
            int _shortUrlLength;
            int _shortUrlLengthHttps;
            int _mediaCharactersReserved;
            int _maxMediaAllowed;
            long _maxPhotoSize;
            DateTime _lastConfigurationCheck;

            public ConfigurationDetails(int newShortUrlLength, int newShortUrlLengthHttps, int newMediaCharacters, int newMediaLimit, long newPhotoSizeLimit, DateTime newLastChecked)
            {
                this._shortUrlLength = newShortUrlLength;
                this._shortUrlLengthHttps = newShortUrlLengthHttps;
                this._mediaCharactersReserved = newMediaCharacters;
                this._maxMediaAllowed = newMediaLimit;
                this._maxPhotoSize = newPhotoSizeLimit;
                this._lastConfigurationCheck = newLastChecked;
            }

            public int ShortUrlLength
            {
                get { return this._shortUrlLength; }
            }

            public int ShortUrlLengthHttps
            {
                get { return this._shortUrlLengthHttps; }
            }

            public int MaxMediaAllowed
            {
                get { return this._maxMediaAllowed; }
            }

            public long MaxPhotoSize
            {
                get { return this._maxPhotoSize; }
            }

            public int MediaUrlLength
            {
                get { return this._mediaCharactersReserved; }
            }

            public DateTime LastUpdated
            {
                get { return this._lastConfigurationCheck; }
            }

            public void UpdateConfigurationDetails(int newShortUrlLength, int newShortUrlLengthHttps, int newMediaCharacters, int newMediaLimit, long newPhotoSizeLimit, DateTime newLastChecked)
            {
                this._shortUrlLength = newShortUrlLength;
                this._shortUrlLengthHttps = newShortUrlLengthHttps;
                this._mediaCharactersReserved = newMediaCharacters;
                this._maxMediaAllowed = newMediaLimit;
                this._maxPhotoSize = newPhotoSizeLimit;
                this._lastConfigurationCheck = newLastChecked;
            }
        }
        #endregion
    }
}
