/*
 * Represents one signed-in Twitter account on top of a TwitterConnection, which makes the actual
 * requests. Most public methods pass through to that connection and turn the returned JSON into
 * status, user or cursor objects. The account keeps two sorted name lists, where AddFriend also
 * puts every friend into the other-user list, plus the newest tweet, mention and direct message
 * ids. OpenUserStream starts a BackgroundWorker that reads the streaming connection and queues
 * each non-empty message in JsonMessageQueue; on errors it closes the connection, waits with
 * growing delays, raises AfterStreamError and may pause until ResumeStream is called, while
 * CloseUserStream only asks it to stop. The small DataContract classes describe JSON replies for
 * trends, service configuration and rate limits, and the static image helpers fetch an avatar,
 * crop it square and shrink it to 200 pixels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Net;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Threading;

namespace Trowl
{
    /// <summary>
    /// DataMember fields bind to JSON keys of the same name, so renaming a field changes which key
    /// is read.
    /// </summary>
    [DataContract]
    public class trends_list
    {
        [DataMember]
        public string as_of;

        [DataMember]
        public List<trend> trends;
    }

    /// <summary>
    /// One entry of trends_list; each of its strings stays null when its key is absent from the
    /// reply.
    /// </summary>
    [DataContract]
    public class trend
    {
        [DataMember]
        public string name;

        [DataMember]
        public string query;

        [DataMember]
        public string url;
    }

    /// <summary>
    /// The service limits from help/configuration; TwitterConnection applies them only when all
    /// are positive.
    /// </summary>
    [DataContract]
    public class configuration
    {
        [DataMember]
        public int short_url_length;

        [DataMember]
        public int short_url_length_https;

        [DataMember]
        public int characters_reserved_per_media;

        [DataMember]
        public int max_media_per_upload;

        /// <summary>
        /// Held as a long, unlike the other limits, so a byte count above int.MaxValue still fits.
        /// </summary>
        [DataMember]
        public long photo_size_limit;
    }

    /// <summary>
    /// The answer of application/rate_limit_status; only the home timeline bucket is read.
    /// </summary>
    [DataContract]
    public class rate_limit_details
    {
        [DataMember]
        public rate_limit_resources resources;
    }

    [DataContract]
    public class rate_limit_resources
    {
        [DataMember]
        public rate_limit_statuses statuses;
    }

    [DataContract]
    public class rate_limit_statuses
    {
        /// <summary>
        /// The explicit Name maps the JSON key "/statuses/home_timeline", which contains slashes
        /// and cannot be a C# field name.
        /// </summary>
        [DataMember(Name = "/statuses/home_timeline")]
        public rate_limit home_timeline;
    }

    [DataContract]
    public class rate_limit
    {
        [DataMember]
        public int limit;

        [DataMember]
        public int remaining;
    }

    /// <summary>
    /// Carries the error text of a failed stream pass to AfterStreamError handlers; the worker
    /// fills only Message and passes the account itself as the handler's first argument.
    /// </summary>
    public class StreamErrorEventArgs : EventArgs
    {
        public string Message;
        public TwitterAccount source;
    }

    public class TwitterAccount : IEquatable<TwitterAccount>
    {
        private static Mutex JsonMessageControl = new Mutex();
        /// <summary>
        /// Receives every non-empty message read by the stream worker, in arrival order.
        /// </summary>
        protected Queue<string> JsonMessageQueue = new Queue<string>();

        private TwitterConnection twitter;
        private List<string> FriendList;
        private List<string> OtherUserList;
        private string username;
        private long id;
        private string profilePic;
        /// <summary>
        /// Set by the worker after a failed stream pass when AfterStreamError has a handler; while
        /// it is true the worker waits instead of reconnecting.
        /// </summary>
        private bool errorStreamPaused = false;
        /// <summary>
        /// Created by the first OpenUserStream and reused afterwards; both copy constructors share
        /// this same instance with the source account.
        /// </summary>
        protected BackgroundWorker bgTwitterStream;

        public virtual event StreamErrorEventHandler AfterStreamError;
        /// <summary>
        /// When called from bg_ReadTwitterStream this runs on the worker's background thread, so
        /// handlers run off the UI thread.
        /// </summary>
        protected virtual void OnAfterStreamError(TwitterAccount ta, StreamErrorEventArgs e)
        {
            if (AfterStreamError != null)
            {
                AfterStreamError(ta, e);
            }
        }

        /// <summary>
        /// Rebuilds the two strings and both lists, but shares the connection and the worker with
        /// ta; username and profilePic must not be null, since ToCharArray is called on them. The
        /// shared worker's DoWork handler is still bound to ta, so it reads through ta's connection
        /// and fills ta's queue.
        /// </summary>
        public TwitterAccount(TwitterAccount ta)
        {
            this.twitter = ta.twitter;
            this.username = new string(ta.username.ToCharArray());
            this.id = ta.id;
            this.profilePic = new string(ta.profilePic.ToCharArray());
            this.LatestTweetId = ta.LatestTweetId;
            this.LatestMentionId = ta.LatestMentionId;
            this.LatestDmId = ta.LatestDmId;
            this.FriendList = new List<string>(ta.FriendList);
            this.OtherUserList = new List<string>(ta.OtherUserList);
            this.bgTwitterStream = ta.bgTwitterStream;
        }
        /// <summary>
        /// Like the copy above but with another connection, and the strings are shared rather than
        /// rebuilt. The worker is still ta's, so its handler keeps using ta's connection, not
        /// newConnection.
        /// </summary>
        public TwitterAccount(TwitterAccount ta, TwitterConnection newConnection)
        {
            this.twitter = newConnection;
            this.username = ta.username;
            this.id = ta.id;
            this.profilePic = ta.profilePic;
            this.LatestTweetId = ta.LatestTweetId;
            this.LatestMentionId = ta.LatestMentionId;
            this.LatestDmId = ta.LatestDmId;
            this.FriendList = new List<string>(ta.FriendList);
            this.OtherUserList = new List<string>(ta.OtherUserList);
            this.bgTwitterStream = ta.bgTwitterStream;
        }
        /// <summary>
        /// Constructor sets initial variables
        /// </summary>
        /// <param name="c">TwitterConnection object containing OAuth tokens and other authentication information.</param>
        /// <param name="user">Username associated with the OAuth tokens and other authentication information.</param>
        /// <param name="userid">AccountId associated with the authenticated Twitter user.</param>
        /// <param name="avatar">Url to the avatar image of the authenticating user.</param>
        public TwitterAccount(TwitterConnection c, string user, long userid, string avatar)
        {
            this.twitter = c;
            this.username = user;
            this.id = userid;
            this.profilePic = avatar;
            this.LatestTweetId = this.LatestMentionId = this.LatestDmId = 0;
            this.FriendList = new List<string>();
            this.OtherUserList = new List<string>();
        }
        public TwitterAccount(TwitterConnection c, string user, long userid, string avatar, long tweetid, long mentionid, long dmid)
        {
            this.twitter = c;
            this.username = user;
            this.id = userid;
            this.profilePic = avatar;
            this.LatestTweetId = tweetid;
            this.LatestMentionId = mentionid;
            this.LatestDmId = dmid;
            this.FriendList = new List<string>();
            this.OtherUserList = new List<string>();
        }

        public void TransferTwitterStream(TwitterAccount source)
        {
            // The connection takes over the stream first; the source worker is then only asked to
            // cancel, and its cleanup closes the source connection's stream.
            this.twitter.TransferUserStream(source.twitter);
            source.CloseUserStream();
        }

        /// <summary>
        /// Gets the username associated with the authenticating user.
        /// </summary>
        public string Username
        {
            get { return this.username; }
            set { this.username = value; }
        }
        /// <summary>
        /// Gets the AccountId associated with the authenticating user.
        /// </summary>
        public long AccountId
        {
            get { return this.id; }
            // The id can be set only while it is 0: after new TwitterAccount(c, "a", 0, url),
            // assigning 42 sticks and a later 43 is ignored.
            set { if (this.id == 0)  this.id = value; }
        }

        /// <summary>
        /// Pass-throughs to the connection's OAuth token pair, read on every access.
        /// </summary>
        protected string Token { get { return this.twitter.Token; } }
        protected string TokenSecret { get { return this.twitter.TokenSecret; } }

        /// <summary>
        /// Returns true if the background worker process is running.
        /// </summary>
        public bool IsStreamActive
        {
            get
            {
                // No worker exists until the first OpenUserStream call.
                if(bgTwitterStream == null) return false;
                return bgTwitterStream.IsBusy;
            }
        }

        public bool IsStreamPaused
        {
            // True between a failed stream pass and the next ResumeStream or ResumeTwitterStream
            // call.
            get { return errorStreamPaused; }
        }

        /// <summary>
        /// Gets the url to the authenticating user's profile image.
        /// </summary>
        public string AvatarUrl
        {
            get { return this.profilePic; }
            set { this.profilePic = value; }
        }
        public List<string> Friends
        {
            get { return this.FriendList; }
        }
        public List<string> OtherUsers
        {
            get { return this.OtherUserList; }
        }

        public int RateLimitCap
        {
            // The rate limit figures are read live from the connection on every access, not cached
            // in the account.
            get { return this.twitter.RateLimitCap; }
        }
        public int RateLimitRemaining
        {
            get { return this.twitter.RateLimitRemaining; }
        }
        public DateTime RateLimitReset
        {
            get { return this.twitter.RateLimitReset; }
        }
        /// <summary>
        /// No method in this class updates these ids; the fetch methods take the last id as an
        /// argument, so callers store the newest ids themselves.
        /// </summary>
        public long LatestTweetId { get; set; }
        public long LatestMentionId { get; set; }
        public long LatestDmId { get; set; }

        public void AddFriend(long userid)
        {
            // Looks the id up and adds the user by screen name; First throws if the reply list is
            // empty, so the null check only covers a null element.
            string json = this.twitter.GetAccountDetails(userid);
            var list = TwitterConnection.TranslateJson<List<user>>(json);
            var usr = list.First();
            if (usr != null) AddFriend(usr.screen_name);
        }
        public void AddFriend(string username)
        {
            // BinarySearch needs FriendList sorted, which holds while names go in only through
            // this method. A miss returns the complement of the insertion point: with [ann, carl],
            // looking up bob gives -2, ~-2 is 1, and bob lands between them. A name already
            // present is not inserted twice.
            var index = FriendList.BinarySearch(username);
            if (index < 0)
            {
                FriendList.Insert(~index, username);
            }
            // Every friend is also put into OtherUserList, even when it was already a friend.
            AddOtherUser(username);
        }
        public void AddFriends(List<string> usernames)
        {
            foreach (string name in usernames)
            {
                AddFriend(name);
            }
        }
        public void AddOtherUser(string username)
        {
            // Same sorted, duplicate-free insert as in AddFriend.
            var index = OtherUserList.BinarySearch(username);
            if (index < 0)
            {
                OtherUserList.Insert(~index, username);
            }
        }
        public void AddOtherUsers(List<string> usernames)
        {
            foreach (string name in usernames)
            {
                AddOtherUser(name);
            }
        }
        public void RemoveFriend(string username)
        {
            // A removed friend remains in, or is added to, OtherUserList.
            FriendList.Remove(username);
            AddOtherUser(username);
        }
        public void ClearFriends()
        {
            // Only friends are cleared; OtherUserList keeps every name.
            FriendList.Clear();
        }
        public List<user> GetMultipleAccountDetails(List<long> userIds)
        {
            // One request for all ids; the reply is turned into user objects.
            string accounts = twitter.GetAccountDetails(userIds);
            return TwitterConnection.TranslateJson<List<user>>(accounts);
        }
        /// <summary>
        /// The worker is created once and reused. A call while it is running is ignored, including
        /// its allReplies value; one while it is still ending after a close waits for it.
        /// </summary>
        public void OpenUserStream(bool allReplies)
        {
            if (bgTwitterStream == null)
            {
                bgTwitterStream = new BackgroundWorker();
                bgTwitterStream.WorkerReportsProgress = true;
                bgTwitterStream.WorkerSupportsCancellation = true;
                // The handler is attached only when the worker is created, so reusing the worker
                // never attaches bg_ReadTwitterStream twice.
                bgTwitterStream.DoWork += new DoWorkEventHandler(bg_ReadTwitterStream);
            }
            // A worker still ending after CloseUserStream (a log-off just before) would take no
            // new start, so it is waited for, with messages pumped for its completion.
            while (bgTwitterStream.IsBusy && bgTwitterStream.CancellationPending)
                System.Windows.Forms.Application.DoEvents();
            if (!bgTwitterStream.IsBusy)
            {
                // allReplies reaches the worker as e.Argument.
                bgTwitterStream.RunWorkerAsync(allReplies);
            }
        }
        /// <summary>
        /// This only requests cancellation. The worker checks for it between reads and during each
        /// retry wait.
        /// </summary>
        public void CloseUserStream()
        {
            // Nothing happens when no worker exists or it has already stopped.
            if (bgTwitterStream != null && bgTwitterStream.IsBusy)
            {
                bgTwitterStream.CancelAsync();
            }
        }
        public void ResumeStream()
        {
            // Clearing the flag ends the worker's wait loop within about 250 ms; it then
            // reconnects unless the backoff had already given up.
            errorStreamPaused = false;
        }

        private void bg_ReadTwitterStream(object sender, DoWorkEventArgs e)
        {
            string message = "";
            string strErr = "";
            // Current retry wait in milliseconds, also the starting point of the backoff steps
            // below.
            int sleep = 250;
            bool tryAgain = true;
            bool allReplies = (bool)e.Argument;

            try
            {
                // Outer loop: each pass opens a new connection; it ends on cancel or when the
                // backoff sets tryAgain false.
                while (tryAgain && !bgTwitterStream.CancellationPending)
                {
                    try
                    {
                        twitter.OpenUserStream(allReplies);

                        // Inner loop reads until cancelled; a read that throws drops to the catch
                        // blocks and ends this pass.
                        while (!bgTwitterStream.CancellationPending)
                        {
                            message = twitter.ReadUserStream();

                            sleep = 250; //reset the wait time between sequential connections
                            
                            // Empty reads are skipped; each queued message is followed by a
                            // metadata check on the connection.
                            if (message.Length > 0)
                            {
                                JsonMessageQueue.EnqueueNotify(message);

                                twitter.CheckTwitterMetadata();
                            }
                        }
                    }
                    catch (WebException wex)
                    {
                        strErr = wex.Message;
                        // HTTP error replies back off hard: from 250 the waits go 10000, 20000,
                        // 40000, 80000, 160000 and 320000 ms. The error after that sets tryAgain
                        // false, though the finally block still waits that last 320000 before the
                        // loop ends. A successful read in between starts over from 250.
                        if (wex.Status == WebExceptionStatus.ProtocolError)
                        {
                            if (sleep < 10000)
                                sleep = 10000;
                            else if (sleep < (240)*1000) //wait as long as four minutes
                                sleep *= 2;
                            else
                                tryAgain = false; //Giving up
                        }
                        else
                        {
                            // Other network failures add 250 ms per error, from 250 up to 16000
                            // after 63 errors in a row; the next one gives up.
                            if (sleep < (16)*1000) //wait as long as sixteen seconds
                                sleep += 250;
                            else
                                tryAgain = false; //Giving up
                        }
                    }
                    catch (IOException)
                    {
                        // Stream read problems retry every 3 s with no limit, replacing any
                        // backoff built up before.
                        strErr = "There was a problem with the stream connection.";
                        sleep = 3 * 1000;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure retries with the current wait unchanged.
                        strErr = ex.Message;
                    }
                    finally
                    {
                        // This block also runs when the inner loop exits through cancellation, so
                        // cancelling still logs and closes the connection. The waits end early
                        // once cancellation is requested.
                        TrowlLoad.WriteToLog("USER STREAM ERROR: " + strErr);
                        // Without a subscribed handler the worker never pauses and simply
                        // reconnects after the wait.
                        if (AfterStreamError != null && !bgTwitterStream.CancellationPending)
                        {
                            errorStreamPaused = true;
                        }
                        // The connection is closed on every pass, whether it ended by error or by
                        // cancellation.
                        twitter.CloseUserStream();
                        TrowlLoad.WriteToLog("User Stream Waiting: " + sleep);
                        SleepUnlessCancelled(sleep);
                        if (!bgTwitterStream.CancellationPending)
                        {
                            // The event fires after the wait and only when not cancelling; its
                            // handler runs on this worker thread.
                            StreamErrorEventArgs e2 = new StreamErrorEventArgs();
                            e2.Message = strErr;
                            OnAfterStreamError(this, e2);
                        }
                        // While paused, only ResumeStream or ResumeTwitterStream lets the worker
                        // continue; a cancel request ends the wait.
                        while (errorStreamPaused && !bgTwitterStream.CancellationPending)
                        {
                            Thread.Sleep(250); //loop until the user decides to resume the stream
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches whatever escapes the retry loop itself, such as an exception thrown
                // inside the finally block; after logging and waiting, the worker ends.
                TrowlLoad.WriteToLog("USER STREAM ERROR: " + ex.Message + "; Waiting: " + sleep);
                SleepUnlessCancelled(sleep);
            }
        }

        /// <summary>
        /// Sleeps in 250 ms steps, ending early once the stream worker is asked to cancel.
        /// </summary>
        private void SleepUnlessCancelled(int milliseconds)
        {
            // The loop rounds up to whole 250 ms steps: 1000 gives four sleeps, 300 gives two (500
            // ms), and 0 gives none.
            for (int slept = 0; slept < milliseconds && !bgTwitterStream.CancellationPending; slept += 250)
                Thread.Sleep(250);
        }

        public void ResumeTwitterStream()
        {
            // Does the same as ResumeStream.
            errorStreamPaused = false;
        }

        private void HandleJsonMessage(string message)
        {
        }

        private void EnqueueJsonMessage(string message)
        {
            JsonMessageControl.WaitOne();
            JsonMessageQueue.Enqueue(message);
            JsonMessageControl.ReleaseMutex();
        }
        private string DequeueJsonMessage()
        {
            JsonMessageControl.WaitOne();
            string message = JsonMessageQueue.Dequeue();
            JsonMessageControl.ReleaseMutex();
            return message;
        }
        public XDocument GetFriendsTimeline(long lastTweetId)
        {
            return twitter.GetFriendsTimeline(lastTweetId);
        }
        public List<status> GetFriendsTimelineJson(long lastTweetId)
        {
            // A null reply from the connection becomes an empty list.
            return ConvertJsonToStatusList(twitter.GetFriendsTimelineJson(lastTweetId));
        }

        public XDocument GetAllMentions(long lastMentionId)
        {
            return twitter.GetAllMentions(lastMentionId);
        }
        public List<status> GetAllMentionsJson(long lastMentionId)
        {
            return ConvertJsonToStatusList(twitter.GetAllMentionsJson(lastMentionId));
        }

        public XDocument GetDms(long lastDmId)
        {
            return twitter.GetDms(lastDmId);
        }
        public List<direct_message> GetDmsJson(long lastDmId)
        {
            // Same as the timeline call: a null reply becomes an empty list.
            return ConvertJsonToDmList(twitter.GetDmsJson(lastDmId));
        }

        public List<status> GetListStatuses(TwitterList list)
        {
            string json = twitter.GetListStatuses(list);
            return TwitterConnection.TranslateJson<List<status>>(json);
        }

        public friendlist_cursor RetrieveFriends(string cursor)
        {
            string json = twitter.RetrieveFriends(cursor);
            // The cursor is passed through unchanged; paging through results is left to the
            // caller.
            return TwitterConnection.TranslateJson<friendlist_cursor>(json);
        }
        public friendids_cursor RetrieveFriendIds(string cursor)
        {
            string json = twitter.RetrieveFriendIds(cursor);
            return TwitterConnection.TranslateJson<friendids_cursor>(json);
        }
        public lists_cursor RetrieveLists(string cursor)
        {
            string json = twitter.RetrieveLists(cursor);
            return TwitterConnection.TranslateJson<lists_cursor>(json);
        }
        public lists_cursor RetrieveSubscribedLists(string cursor)
        {
            string json = twitter.RetrieveSubscribedLists(cursor);
            return TwitterConnection.TranslateJson<lists_cursor>(json);
        }
        public friendlist_cursor RetrieveListMembers(TwitterList list, string cursor)
        {
            string json = twitter.RetrieveListMembers(list, cursor);
            return TwitterConnection.TranslateJson<friendlist_cursor>(json);
        }

        public List<saved_search> GetSavedSearches()
        {
            string json = twitter.GetSavedSearches();
            return TwitterConnection.TranslateJson<List<saved_search>>(json);
        }
        public TwitterTrends GetTwitterTrends()
        {
            return twitter.GetTwitterTrends();
        }

        public List<UserStatus> GetTwitterSearchResults(TwitterSearchQuery query)
        {
            //call the twitter api
            //deserialize the json response
            //parse the response into a list of UserStatus objects
            var tsr = new List<UserStatus>();
            // A null reply leaves the query untouched and returns an empty list.
            string json = twitter.GetTwitterSearchResults(query);
            if (json != null)
            {
                //get the largest id from the results set so we can update the search again later:
                long new_max = query.LastId;
                
                //deserialize the response
                search_result resultSet = TwitterConnection.TranslateJson<search_result>(json);
                UserStatus us;
                // Only tweets newer than query.LastId are kept, and the largest id seen becomes
                // the new LastId: with LastId 100 and results 105, 99, 102, the method returns 105
                // and 102 and sets LastId to 105.
                foreach (var r in resultSet.statuses)
                {
                    us = new UserStatus(r, this.Username);
                    us.Type = "search";
                    if (us.TweetID > query.LastId)
                    {
                        if (us.TweetID > new_max)
                            new_max = us.TweetID;
                        tsr.Add(us);
                    }
                }
                //update the query so we don't get this old data anymore
                query.LastId = new_max;
                // New results reset the query's delay; an empty batch increases it.
                if (tsr.Count > 0)
                {
                    query.ResetDelay();
                }
                else
                {
                    query.IncreaseDelay();
                }
            }
            return tsr;
        }

        public void SendTweet(string tweet, long replyStatusId)
        {
            // Overloads without a location pass positive infinity for both coordinates, and those
            // without media pass null, so the connection always gets the same five-argument call.
            twitter.SendTweet(tweet, replyStatusId, Double.PositiveInfinity, Double.PositiveInfinity, null);
        }
        public void SendTweet(string tweet, long replyStatusId, double latitude, double longitude)
        {
            twitter.SendTweet(tweet, replyStatusId, latitude, longitude, null);
        }
        public void SendTweet(string tweet, long replyStatusId, List<string> mediaFiles)
        {
            twitter.SendTweet(tweet, replyStatusId, Double.PositiveInfinity, Double.PositiveInfinity, mediaFiles);
        }
        public void SendTweet(string tweet, long replyStatusId, List<string> mediaFiles, double latitude, double longitude)
        {
            twitter.SendTweet(tweet, replyStatusId, latitude, longitude, mediaFiles);
        }

        public void SendReTweet(long tweetStatusId)
        {
            twitter.SendReTweet(tweetStatusId);
        }

        public user GetUserDetailsJson()
        {
            // A null reply returns this empty user object rather than null.
            user details = new user();
            string response = twitter.GetUserDetailsJson();
            if (response != null)
            {
                try
                {
                    Type objtype = details.GetType();
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(objtype);

                    byte[] bytes = Encoding.UTF8.GetBytes(response);
                    MemoryStream memStream = new MemoryStream(bytes);
                    details = ser.ReadObject(memStream) as user;
                }
                catch (Exception ex)
                {
                    // Any deserialization failure is rethrown with the same message and the
                    // original as inner exception.
                    throw new Exception(ex.Message, ex);
                }
            }
            return details;
        }

        public bool DeleteDirectMessage(long tweetId)
        {
            return twitter.DeleteDirectMessage(tweetId);
        }

        public void ReportUserForSpam(string user)
        {
            this.twitter.ReportUserForSpam(user);
        }
        public void BlockUser(string user)
        {
            this.twitter.BlockUser(user);
        }


        /// <summary>
        /// Using DataContractSerializer, convert a JSON result set into a List of Status objects.
        /// </summary>
        /// <param name="jsonFeed">The JSON-formatted response from a Twitter GET request.</param>
        /// <returns></returns>
        private List<status> ConvertJsonToStatusList(string jsonFeed)
        {
            List<status> statuses = new List<status>();

            // Null input yields an empty list; bad JSON throws, wrapped the same way as in
            // GetUserDetailsJson.
            if (jsonFeed != null)
            {
                try
                {
                    Type objtype = statuses.GetType();
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(objtype);

                    byte[] bytes = Encoding.UTF8.GetBytes(jsonFeed);
                    MemoryStream memStream = new MemoryStream(bytes);
                    statuses = ser.ReadObject(memStream) as List<status>;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message, ex);
                }
            }
            return statuses;
        }

        /// <summary>
        /// Using DataContractSerializer, convert a JSON result set into a List of Direct_message objects.
        /// </summary>
        /// <param name="jsonFeed">The JSON-formatted response from a Twitter GET request.</param>
        /// <returns></returns>
        private List<direct_message> ConvertJsonToDmList(string jsonFeed)
        {
            List<direct_message> dms = new List<direct_message>();

            // Same flow as ConvertJsonToStatusList, for direct messages.
            if (jsonFeed != null)
            {
                try
                {
                    Type objtype = dms.GetType();
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(objtype);

                    byte[] bytes = Encoding.UTF8.GetBytes(jsonFeed);
                    MemoryStream memStream = new MemoryStream(bytes);
                    dms = ser.ReadObject(memStream) as List<direct_message>;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message, ex);
                }
            }
            return dms;
        }

        /// <summary>
        /// Use the Tweet Marker api to get the last tweet / mention id the user viewed (at Twitter's website / mobile apps).
        /// </summary>
        /// <param name="collectionName">timeline, mentions</param>
        /// <returns></returns>
        public long GetIdFromTweetMarker(string collectionName)
        {
            // Only the exact, case-sensitive names timeline and mentions select a section; any
            // other name, a missing section or a null marker gives 0.
            var marker = this.twitter.GetIdFromTweetMarker(this.username, collectionName);
            if (marker != null)
            {
                long id = 0;
                if (marker.timeline != null && collectionName == "timeline")
                {
                    id = marker.timeline.id;
                }
                else if (marker.mentions != null && collectionName == "mentions")
                {
                    id = marker.mentions.id;
                }
                return id;
            }
            return 0;
            /* Sample Response
             * {
  "mentions":{
    "updated_at":"2012-03-05T04:17:52Z",
    "id":10999339292,
    "version":7913
  },
  "timeline":{
    "updated_at":"2012-03-05T04:17:52Z",
    "id":10999339292,
    "version":7913
  }
}
             */
        }

        public void SetTweetMarker(string collectionName, long id)
        {
            // The marker is stored under this account's username.
            this.twitter.SetTweetMarker(this.username, collectionName, id);
        }
        public void ResetTweetMarkerUpdates()
        {
            this.twitter.ResetTweetMarkerUpdates();
        }

        public bool Equals(TwitterAccount taOther)
        {
            // Ids decide when both are positive. If either is 0, the usernames are compared with
            // ordinal, case-sensitive equality: an account with id 0 named bob equals one with id
            // 7 named bob, but not one named Bob.
            if (this.id > 0 && taOther.id > 0)
            {
                return (this.id == taOther.id);
            }
            return (this.username == taOther.username);
        }


        /// <summary>
        /// Gets the remote image found at the url specified.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static System.Drawing.Bitmap RetrieveRemoteImage(string url)
        {
            System.Drawing.Bitmap maxImage = null;
            System.Drawing.Bitmap resized = null;
            WebResponse oResp = null;
            try
            {
                HttpWebRequest oReq = (HttpWebRequest)WebRequest.Create(url);
                // Requests are limited to 5 s; a timeout lands in the catch and null is returned.
                oReq.Timeout = 5000;
                oReq.UserAgent = "Trowl/" + System.Windows.Forms.Application.ProductVersion;
                oResp = oReq.GetResponse();
                Stream s = oResp.GetResponseStream();
                maxImage = new System.Drawing.Bitmap(s);

                // Cropping first makes the image square, so the 200 x 200 resize below keeps its
                // proportions.
                maxImage = CropImageForTwitter(maxImage);

                // Images wider than 200 pixels are scaled to 200 x 200 and the intermediate is
                // disposed; narrower ones are returned as they are.
                if (maxImage.Width > 200)
                {
                    resized = new System.Drawing.Bitmap(maxImage, new System.Drawing.Size(200, 200));
                    maxImage.Dispose();
                }
                else
                {
                    resized = maxImage;
                }

                s.Close();
                s.Dispose();
                oResp.Close();
            }
            catch (Exception e)
            {
                // Any failure is logged, and the method returns null unless resized was already
                // assigned.
                TrowlLoad.WriteToLog("Unable to retrieve remote image: " + e.Message);
            }
            finally
            {
                // Also when the image could not be read, so the connection is given back.
                if (oResp != null)
                    oResp.Close();
            }
            return resized;
        }

        public static System.Drawing.Bitmap CropImageForTwitter(System.Drawing.Bitmap source)
        {
            decimal excess = 0;
            System.Drawing.Rectangle recCrop = new System.Drawing.Rectangle();

            if (source.Width < source.Height)
            {
                // Taller images lose equal strips from top and bottom: 300 x 500 gives excess 100
                // and keeps rows 100 to 399. Math.Round on decimal rounds halves to even, so a
                // difference of 201 gives 100 and 203 gives 102.
                excess = Math.Round((Convert.ToDecimal(source.Height - source.Width) / Convert.ToDecimal(2)), 0);
                recCrop = new System.Drawing.Rectangle(0, Convert.ToInt32(excess), source.Width, source.Width);
            }
            else if (source.Width > source.Height)
            {
                excess = Math.Round((Convert.ToDecimal(source.Width - source.Height) / Convert.ToDecimal(2)), 0);
                recCrop = new System.Drawing.Rectangle(Convert.ToInt32(excess), 0, source.Height, source.Height);
            }
            // Excess 0 covers square images and a difference of 1, where 0.5 rounds to 0; the
            // source is then returned uncropped.
            if (excess > 0)
            {
                //clip the top & bottom or left & right
                System.Drawing.Bitmap tmp;
                try
                {
                    // On success the source is disposed, so callers must use only the returned
                    // bitmap; if Clone throws, the original comes back undisposed.
                    tmp = source.Clone(recCrop, source.PixelFormat);
                    source.Dispose();
                    return tmp;
                }
                catch
                {
                    return source;
                }
            }
            else
            {
                return source;
            }
        }
    }
}
