/*
 * Wraps a base account with per-account display options and turns fetched statuses and direct
 * messages into UserStatus objects. It pages through cursored friend and list-member results, and
 * keeps a sorted friend-id list and a sorted collection of lists. GenerateXml writes the settings
 * out as an XML string for saving between sessions. OpenUserStream opens the base stream and
 * starts a BackgroundWorker that drains JsonMessageQueue. The worker sorts each message by a set
 * of regular expressions and raises static events for tweets, DMs, deletes and other events,
 * updating FriendIds, Friends and the latest-id counters as it goes. CloseUserStream cancels that
 * worker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Device.Location;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Trowl
{
    public class TrowlTwitterAccount : TwitterAccount
    {
        /// <summary>
        /// Hands out the internal list itself rather than a copy, so items added through this
        /// property skip the sorted insertion that AddList performs.
        /// </summary>
        public List<TwitterList> Lists
        { get { return ListsList; } }
        /// <summary>
        /// Filter flags. The constructors copy or default them and GenerateXml saves all ten.
        /// ShowRetweets, OnlyRepliesToMe, ShowNonfollowerReplies and ShowAllReplies are read by the
        /// stream watcher below, and ShowRetweets also by the converters.
        /// </summary>
        public bool ShowAllReplies { get; set; }
        public bool ShowNonfollowerReplies { get; set; }
        public bool OnlyRepliesToMe { get; set; }
        public bool ShowAllDms { get; set; }
        public bool ShowMissedTweets { get; set; }
        public bool ShowOnlyMissedMentions { get; set; }
        public bool UseTweetMarker { get; set; }
        public bool CheckForDMCommunication { get; set; }
        public bool ShowRetweets { get; set; }
        public bool ShowMissedTweetsUnsilence { get; set; }
        /// <summary>
        /// Kept in the order given by TwitterList's own comparison, because AddList inserts with
        /// BinarySearch; that search only works while the list stays sorted.
        /// </summary>
        private List<TwitterList> ListsList;
        /// <summary>
        /// Sorted ascending with no duplicates. Every insertion in this class goes through a
        /// BinarySearch complement index to keep it that way. It starts empty and no constructor
        /// copies it, so a copied account begins with no friend ids.
        /// </summary>
        private List<long> FriendIds = new List<long>(); 
        /// <summary>
        /// Created on first OpenUserStream. The copy constructors hand the same worker instance to
        /// the new account, whose DoWork handler stays bound to the account that created it.
        /// </summary>
        private BackgroundWorker bgWatchTwitterStream;

        /// <summary>
        /// These four events are static, so one subscription hears every account. Handlers tell
        /// accounts apart through SourceTwitterAccount, which delete notices do not carry.
        /// </summary>
        public static event NewTweetEventHandler AfterNewTweetReceived;
        public static event NewDmEventHandler AfterNewDmReceived;
        public static event DeleteMessageEventHandler AfterDeleteMessageReceived;
        public static event NewEventEventHandler AfterTwitterEventReceived;
        /// <summary>
        /// Unlike the events above, stream errors are per instance.
        /// </summary>
        public override event StreamErrorEventHandler AfterStreamError;

        /// <summary>
        /// The null check avoids invoking an event with no subscribers. When raised from the stream
        /// watcher, handlers run on the BackgroundWorker's thread, not the UI thread.
        /// </summary>
        protected static void OnAfterNewTweetReceived(TweetEventArgs e)
        {
            if (AfterNewTweetReceived != null)
                AfterNewTweetReceived(e);
        }
        protected static void OnAfterNewDmReceived(TweetEventArgs e)
        {
            if (AfterNewDmReceived != null)
                AfterNewDmReceived(e);
        }
        protected static void OnAfterDeleteMessageReceived(DeleteEventArgs e)
        {
            if (AfterDeleteMessageReceived != null)
                AfterDeleteMessageReceived(e);
        }
        protected static void OnAfterNewEventReceived(TwitterEventEventArgs e)
        {
            if (AfterTwitterEventReceived != null)
                AfterTwitterEventReceived(e);
        }
        /// <summary>
        /// The ta argument is ignored; the event always reports this instance as the sender.
        /// </summary>
        protected override void OnAfterStreamError(TwitterAccount ta, StreamErrorEventArgs e)
        {
            if (AfterStreamError != null)
                AfterStreamError(this, e);
        }

        /// <summary>
        /// The copy keeps every flag and shares the stream watcher. It gets a new list object that
        /// holds the same TwitterList items, so adding or removing lists on one account does not
        /// change the other's.
        /// </summary>
        public TrowlTwitterAccount(TrowlTwitterAccount ta) : base(ta)
        {
            ShowAllReplies = ta.ShowAllReplies;
            ShowNonfollowerReplies = ta.ShowNonfollowerReplies;
            ShowAllDms = ta.ShowAllDms;
            OnlyRepliesToMe = ta.OnlyRepliesToMe;
            ShowMissedTweets = ta.ShowMissedTweets;
            ShowOnlyMissedMentions = ta.ShowOnlyMissedMentions;
            UseTweetMarker = ta.UseTweetMarker;
            ShowMissedTweetsUnsilence = ta.ShowMissedTweetsUnsilence;
            CheckForDMCommunication = ta.CheckForDMCommunication;
            ShowRetweets = ta.ShowRetweets;
            bgWatchTwitterStream = ta.bgWatchTwitterStream;
            ListsList = new List<TwitterList>(ta.ListsList);
        }

        /// <summary>
        /// Same copy as above, except the base class receives a different connection.
        /// </summary>
        public TrowlTwitterAccount(TrowlTwitterAccount ta, TwitterConnection newConnection) : base(ta, newConnection)
        {
            ShowAllReplies = ta.ShowAllReplies;
            ShowNonfollowerReplies = ta.ShowNonfollowerReplies;
            ShowAllDms = ta.ShowAllDms;
            OnlyRepliesToMe = ta.OnlyRepliesToMe;
            ShowMissedTweets = ta.ShowMissedTweets;
            UseTweetMarker = ta.UseTweetMarker;
            ShowOnlyMissedMentions = ta.ShowOnlyMissedMentions;
            ShowMissedTweetsUnsilence = ta.ShowMissedTweetsUnsilence;
            CheckForDMCommunication = ta.CheckForDMCommunication;
            ShowRetweets = ta.ShowRetweets;
            bgWatchTwitterStream = ta.bgWatchTwitterStream;
            ListsList = new List<TwitterList>(ta.ListsList);
        }

        /// <summary>
        /// Defaults for a newly added account: replies, DMs and retweets are shown, and every other
        /// option starts off.
        /// </summary>
        public TrowlTwitterAccount(TwitterConnection c, string user, long userid, string avatar) : base(c, user, userid, avatar)
        {
            ShowAllReplies = ShowAllDms = ShowRetweets = true;
            OnlyRepliesToMe = ShowMissedTweets = ShowOnlyMissedMentions = UseTweetMarker = ShowMissedTweetsUnsilence = CheckForDMCommunication = ShowNonfollowerReplies = false;
            ListsList = new List<TwitterList>();
        }

        /// <summary>
        /// Restores an account from saved values. The three ids go to the base constructor, and the
        /// ten flags are set here in a different order than the parameter list.
        /// </summary>
        public TrowlTwitterAccount(TwitterConnection c, string user, long userid, string avatar, long tweetid, long mentionid, long dmid, bool showallreplies, bool onlyrepliestome, bool showalldms, bool showmissedtweets, bool showonlymissedmentions, bool usetweetmarker, bool showmissedunsilence, bool showretweets, bool checkfordmcommunication, bool shownonfollowerreplies)
            : base(c, user, userid, avatar, tweetid, mentionid, dmid)
        {
            ShowAllReplies = showallreplies;
            ShowNonfollowerReplies = shownonfollowerreplies;
            OnlyRepliesToMe = onlyrepliestome;
            ShowAllDms = showalldms;
            ShowMissedTweets = showmissedtweets;
            ShowOnlyMissedMentions = showonlymissedmentions;
            UseTweetMarker = usetweetmarker;
            ShowMissedTweetsUnsilence = showmissedunsilence;
            CheckForDMCommunication = checkfordmcommunication;
            ShowRetweets = showretweets;
            ListsList = new List<TwitterList>();

            // With UseTweetMarker on, the timeline and mention positions are read from the marker
            // and assigned here, taking the place of the tweetid and mentionid values. LatestDmId
            // is not taken from the marker.
            if (UseTweetMarker == true)
            {
                LatestTweetId = GetIdFromTweetMarker("timeline");
                LatestMentionId = GetIdFromTweetMarker("mentions");
            }
        }

        /// <summary>
        /// Returns null rather than an empty list when the base call yields nothing or no items, so
        /// callers must check for null before iterating.
        /// </summary>
        public List<UserStatus> GetFriendsTimeline(long lastTweetId)
        {
            List<status> tweets = GetFriendsTimelineJson(lastTweetId);
            if (tweets != null && tweets.Count > 0)
                return ConvertStatusListToUserStatus(tweets);
            return null;
        }

        public List<UserStatus> GetAllMentions(long lastMentionId)
        {
            List<status> statusList = GetAllMentionsJson(lastMentionId);
            if (statusList != null && statusList.Count > 0)
                return ConvertStatusListToUserStatus(statusList);
            return null;
        }

        /// <summary>
        /// Unlike the two methods above, an empty DM list comes back as an empty list; only a null
        /// result gives null.
        /// </summary>
        public List<UserStatus> GetDms(long lastDmId)
        {
            List<direct_message> dmList = GetDmsJson(lastDmId);
            if (dmList != null)
                return ConvertDMListToStatusList(dmList);
            return null;
        }

        /// <summary>
        /// The explicit base call reaches the base version that returns raw status objects; a plain
        /// call with the same argument would resolve to this method again.
        /// </summary>
        public List<UserStatus> GetListStatuses(TwitterList list)
        {
            List<status> listTweets = base.GetListStatuses(list);
            if (listTweets != null)
                return ConvertStatusListToUserStatus(listTweets);
            return null;
        }

        /// <summary>
        /// Drops entries with no user, and drops retweets unless ShowRetweets is set. For example,
        /// three statuses with one retweet and ShowRetweets false give two UserStatus items.
        /// </summary>
        private List<UserStatus> ConvertStatusListToUserStatus(List<status> statusList)
        {
            return statusList.Where(stat => stat.user != null && 
                ((ShowRetweets == true || stat.retweeted_status == null)))
                .Select(status => new UserStatus(status, this.Username)).ToList();
        }

        /// <summary>
        /// Maps an XML timeline in two passes. Elements with a user child and no retweeted_status
        /// child become plain tweets; when ShowRetweets is on, those with retweeted_status are
        /// added as retweets. The queries are lazy and run only at ToList, so a required element
        /// that is missing surfaces there as a NullReferenceException.
        /// </summary>
        private List<UserStatus> ConvertStatusXDocumentToList(XDocument document)
        {
            IEnumerable<UserStatus> userStatii =
                from e in document.Root.Descendants()
                where e.Element("user") != null && e.Element("retweeted_status") == null
                let hashtags = e.Element("entities").Element("hashtags").Descendants("hashtag")
                let mentions = e.Element("entities").Element("user_mentions").Descendants("user_mention")
                let urls = e.Element("entities").Element("urls").Descendants("url")
                let media = e.Element("entities").Element("media") == null ? null : e.Element("entities").Element("media").Descendants("creative")
                select new UserStatus()
                {
                    SourceAccount = this.Username,
                    Type = "tweet",
                    UserName = e.Element("user").Element("screen_name").Value,
                    ProfileImage = e.Element("user").Element("profile_image_url").Value,
                    Friends = Convert.ToInt32(e.Element("user").Element("friends_count").Value),
                    Followers = Convert.ToInt32(e.Element("user").Element("followers_count").Value),
                    Status = HttpUtility.HtmlDecode(e.Element("text").Value),
                    StatusDate = e.Element("created_at").Value.ParseDateTime().ToLocalTime(),
                    TweetID = Convert.ToInt64(e.Element("id").Value),
                    OriginalTweetID = Convert.ToInt64(e.Element("id").Value),
                    Source = e.Element("source").Value,
                    InReplyTo = e.Element("in_reply_to_screen_name").Value,
                    InReplyToTweetID = e.Element("in_reply_to_status_id").Value == string.Empty ? 0 : Convert.ToInt64(e.Element("in_reply_to_status_id").Value),
                    PlaceName = e.Element("place").Element("full_name") == null ? null : e.Element("place").Element("full_name").Value,
                    Hashtags = hashtags.Select(x => x.Element("text").Value).ToList(),
                    Mentions = mentions.Select(x => x.Element("screen_name").Value).ToList(),
                    Urls = urls.Select(x => new UserStatus.EmbeddedUrl
                        {
                            Url = x.Element("url") == null ? null : x.Element("url").Value,
                            ExpandedUrl = x.Element("expanded_url") == null ? null : x.Element("expanded_url").Value,
                            DisplayUrl = x.Element("display_url") == null ? null : x.Element("display_url").Value
                        }).ToList(),
                    Media = media == null ? null : media.Select(x => new UserStatus.EmbeddedMedia
                        {
                            Type = x.Element("type").Value,
                            Url = x.Element("url").Value,
                            ExpandedUrl = x.Element("expanded_url").Value,
                            DisplayUrl = x.Element("display_url").Value,
                            MediaUrl = x.Element("media_url").Value
                        }).ToList()
                };

            // In a retweet the wrapper supplies the retweeter's name, counts, text, date and
            // TweetID, while OriginalTweetID and Source come from the inner status. For example,
            // if A retweets B's tweet 42 as status 99, then TweetID is 99, OriginalTweetID is 42,
            // UserName is A and RetweetedUserName is B.
            if (ShowRetweets == true)
            {
                var retweetedStatii = from e in document.Root.Descendants()
                                                 where e.Element("user") != null && e.Element("retweeted_status") != null
                                                 let hashtags = e.Element("retweeted_status").Element("entities").Element("hashtags").Descendants("hashtag")
                                                 let mentions = e.Element("retweeted_status").Element("entities").Element("user_mentions").Descendants("user_mention")
                                                 let urls = e.Element("retweeted_status").Element("entities").Element("urls").Descendants("url")
                                                 let media = e.Element("entities").Element("media") == null ? null : e.Element("entities").Element("media").Descendants("creative")
                                                 select new UserStatus()
                                                 {
                                                     SourceAccount = this.Username,
                                                     Type = "tweet",
                                                     UserName = e.Element("user").Element("screen_name").Value,
                                                     ProfileImage = e.Element("user").Element("profile_image_url").Value,
                                                     Friends = Convert.ToInt32(e.Element("user").Element("friends_count").Value),
                                                     Followers = Convert.ToInt32(e.Element("user").Element("followers_count").Value),
                                                     Status = HttpUtility.HtmlDecode(e.Element("text").Value),
                                                     StatusDate = e.Element("created_at").Value.ParseDateTime().ToLocalTime(),
                                                     TweetID = Convert.ToInt64(e.Element("id").Value),
                                                     InReplyTo = e.Element("in_reply_to_screen_name").Value,
                                                     InReplyToTweetID = e.Element("in_reply_to_status_id").Value == string.Empty ? 0 : Convert.ToInt64(e.Element("in_reply_to_status_id").Value),
                                                     PlaceName = e.Element("place").Element("full_name") == null ? null : e.Element("place").Element("full_name").Value,
                                                     OriginalTweetID = Convert.ToInt64(e.Element("retweeted_status").Element("id").Value),
                                                     Source = e.Element("retweeted_status").Element("source").Value,
                                                     RetweetedStatus = HttpUtility.HtmlDecode(e.Element("retweeted_status").Element("text").Value),
                                                     RetweetedUserName = e.Element("retweeted_status").Element("user").Element("screen_name").Value,
                                                     RetweetedProfileImage = e.Element("retweeted_status").Element("user").Element("profile_image_url").Value,
                                                     RetweetedUserStatus = new UserStatus()
                                                     {
                                                         SourceAccount = this.Username,
                                                         Type = "tweet",
                                                         TweetID = Convert.ToInt64(e.Element("retweeted_status").Element("id").Value),
                                                         OriginalTweetID = Convert.ToInt64(e.Element("retweeted_status").Element("id").Value),
                                                         Status = HttpUtility.HtmlDecode(e.Element("retweeted_status").Element("text").Value),
                                                         UserName = e.Element("retweeted_status").Element("user").Element("screen_name").Value,
                                                         ProfileImage = e.Element("retweeted_status").Element("user").Element("profile_image_url").Value,
                                                         Source = e.Element("retweeted_status").Element("source").Value,
                                                     },
                                                     Hashtags = hashtags.Select(x => x.Element("text").Value).ToList(),
                                                     Mentions = mentions.Select(x => x.Element("screen_name").Value).ToList(),
                                                     Urls = urls.Select(x => new UserStatus.EmbeddedUrl
                                                     {
                                                         Url = x.Element("url") == null ? null : x.Element("url").Value,
                                                         ExpandedUrl = x.Element("expanded_url") == null ? null : x.Element("expanded_url").Value,
                                                         DisplayUrl = x.Element("display_url") == null ? null : x.Element("display_url").Value
                                                     }).ToList(),
                                                     Media = media == null ? null : media.Select(x => new UserStatus.EmbeddedMedia
                                                     {
                                                         Type = x.Element("type").Value,
                                                         Url = x.Element("url").Value,
                                                         ExpandedUrl = x.Element("expanded_url").Value,
                                                         DisplayUrl = x.Element("display_url").Value,
                                                         MediaUrl = x.Element("media_url").Value
                                                     }).ToList()
                                                 };

                // Union also removes duplicates according to UserStatus equality, and it places
                // the retweets after all the plain tweets.
                userStatii = userStatii.Union(retweetedStatii);
            }
            return userStatii.ToList();
        }

        /// <summary>
        /// Messages without a sender are skipped. Each remaining message is mapped by the
        /// UserStatus constructor for direct messages, with this account's name.
        /// </summary>
        private List<UserStatus> ConvertDMListToStatusList(List<direct_message> dms)
        {
            return dms.Where(dm => dm.sender != null)
                    .Select(dm => new UserStatus(dm, Username)).ToList();
        }

        /// <summary>
        /// XML form of direct messages. Each one is tagged "dm", and InReplyTo is always this
        /// account, since the account is the recipient. Source, place and entities are left unset.
        /// </summary>
        private List<UserStatus> ConvertDMXDocumentToList(XDocument document)
        {
            IEnumerable<UserStatus> directMessages =
                from e in document.Root.Descendants()
                where e.Element("sender") != null
                select new UserStatus()
                {
                    SourceAccount = Username,
                    Type = "dm",
                    UserName = e.Element("sender").Element("screen_name").Value,
                    ProfileImage = e.Element("sender").Element("profile_image_url").Value,
                    Followers = Convert.ToInt32(e.Element("sender").Element("followers_count").Value),
                    Friends = Convert.ToInt32(e.Element("sender").Element("friends_count").Value),
                    Status = HttpUtility.HtmlDecode(e.Element("text").Value),
                    StatusDate = e.Element("created_at").Value.ParseDateTime().ToLocalTime(),
                    TweetID = Convert.ToInt64(e.Element("id").Value),
                    OriginalTweetID = Convert.ToInt64(e.Element("id").Value),
                    InReplyTo = Username
                };
            return directMessages.ToList();
        }

        public List<TwitterUser> RetrieveFriends()
        {
            // Cursor paging starts at "-1" and ends when the service returns next cursor "0". It
            // also stops early on a null response or an empty page. For example, pages returning
            // cursors "123" and then "0" take two calls.
            string cursor = "-1";
            friendlist_cursor fc = null;
            List<TwitterUser> friends = new List<TwitterUser>();
            while (cursor != "0")
            {
                fc = RetrieveFriends(cursor);
                if (fc == null)
                    break;

                if (fc.users.Count() <= 0)
                    break;

                friends.AddRange(fc.users.Select(f => new TwitterUser(f)));
                cursor = fc.next_cursor_str;
            }
            return friends;
        }

        public List<TwitterUser> RetrieveAllFriends()
        {
            // Fetches every friend id first, then looks up account details in batches of up to one
            // hundred.
            List<long> ids = RetrieveFriendIds();
            List<TwitterUser> friends = new List<TwitterUser>();

            int count = ids.Count();
            int index = 0;
            while (count > 0)
            {
                // Let's grab up to a hundred at a time
                int numToRetrieve = count > 100 ? 100 : count;
                // Example: with 250 ids the batches are GetRange(0,100), GetRange(100,100) and
                // GetRange(200,50), and then count reaches 0. With no ids, no lookup is made.
                List<long> accountIds = ids.GetRange(index, numToRetrieve);

                friends.AddRange(GetMultipleAccountDetails(accountIds).Select(u => new TwitterUser(u)));

                index += numToRetrieve;
                count -= numToRetrieve;
            }

            return friends;
        }

        public List<long> RetrieveFriendIds()
        {
            // Same cursor scheme as RetrieveFriends, gathering raw ids in the order the pages
            // return them; they are not sorted here.
            string cursor = "-1";
            friendids_cursor fc = null;
            List<long> ids = new List<long>();

            while (cursor != "0")
            {
                fc = RetrieveFriendIds(cursor);
                if (fc == null)
                    break;

                if (fc.ids.Count() <= 0)
                    break;

                ids.AddRange(fc.ids);
                cursor = fc.next_cursor_str;
            }
            return ids;
        }

        public List<TwitterSearchQuery> GetSavedSearches()
        {
            List<saved_search> searches = base.GetSavedSearches();
            // Each saved query becomes a TwitterSearchQuery with 0 as its second argument.
            return searches.Select(s => new TwitterSearchQuery(s.query, 0)).ToList();
        }

        public void AddFriendId(long id)
        {
            // BinarySearch returns the bitwise complement of the insertion point when the id is
            // absent. For example, in [3,7] a search for 5 returns -2, and ~(-2) is 1, giving
            // [3,5,7]. An id already present is left alone, so there are no duplicates.
            int friendIdWasFound = FriendIds.BinarySearch(id);
            if (friendIdWasFound < 0)
                FriendIds.Insert(~friendIdWasFound, id);
        }

        public void AddFriendIds(List<long> ids)
        {
            // Each id is inserted on its own, so the input may be unsorted and may repeat ids.
            foreach (long i in ids)
                AddFriendId(i);
        }

        public void AddList(TwitterList list)
        {
            // Same sorted insert as AddFriendId, using TwitterList's default comparison. A list
            // that compares equal to one already stored is not added.
            int listWasFound = ListsList.BinarySearch(list);
            if (listWasFound < 0)
                ListsList.Insert(~listWasFound, list);
        }

        public void AddLists(List<TwitterList> lists)
        {
            foreach (TwitterList l in lists)
                AddList(l);
        }

        public List<TwitterUser> RetrieveListMembers(TwitterList list)
        {
            // Same cursor paging as RetrieveFriends, but over the members of one list.
            string cursor = "-1";
            friendlist_cursor fc = null;
            List<TwitterUser> listMembers = new List<TwitterUser>();
            while (cursor != "0")
            {
                fc = RetrieveListMembers(list, cursor);
                if (fc == null)
                    break;

                if (fc.users.Count() <= 0)
                    break;

                listMembers.AddRange(fc.users.Select(f => new TwitterUser(f)));
                cursor = fc.next_cursor_str;
            }
            return listMembers;
        }

        public void RemoveList(TwitterList list)
        {
            // Removal uses TwitterList equality, and removing a list that is not present does
            // nothing.
            ListsList.Remove(list);
        }
        public void ClearLists()
        {
            ListsList.Clear();
        }

        #region XML
        /// <summary>
        /// This subroutine takes the account information and generates XML for
        /// writing to an external file which is used to save state between sessions.
        /// </summary>
        /// <returns>an XML string representing the account data</returns>
        public string GenerateXml()
        {
            // Built by plain string concatenation. Only list Name and Description go through
            // HtmlEncode, and every other value is inserted as it is. Any loader has to read this
            // same layout and the same element names.
            string output = "<account username='" + Username + "'>";
            output += "<Token>" + Token + "</Token>";
            // The token secret is written encrypted with EncDec and a fixed key, so reading it
            // back needs EncDec with that same key. The token itself is written as it is.
            output += "<TokenSecret>" + EncDec.Encrypt(TokenSecret, "SECRET_KEY_HERE_") + "</TokenSecret>";
            output += "<Id>" + AccountId + "</Id>";
            output += "<Avatar>" + AvatarUrl + "</Avatar>";
            output += "<LatestTweetId>" + LatestTweetId + "</LatestTweetId>";
            output += "<LatestMentionId>" + LatestMentionId + "</LatestMentionId>";
            output += "<LatestDmId>" + LatestDmId + "</LatestDmId>";
            // bool.ToString writes the flags as "True" or "False".
            output += "<ShowAllReplies>" + ShowAllReplies.ToString() + "</ShowAllReplies>";
            output += "<ShowNonfollowerReplies>" + ShowNonfollowerReplies.ToString() + "</ShowNonfollowerReplies>";
            output += "<OnlyRepliesToMe>" + OnlyRepliesToMe.ToString() + "</OnlyRepliesToMe>";
            output += "<ShowAllDms>" + ShowAllDms.ToString() + "</ShowAllDms>";
            output += "<ShowMissedTweets>" + ShowMissedTweets.ToString() + "</ShowMissedTweets>";
            output += "<ShowOnlyMissedMentions>" + ShowOnlyMissedMentions.ToString() + "</ShowOnlyMissedMentions>";
            output += "<UseTweetMarker>" + UseTweetMarker.ToString() + "</UseTweetMarker>";
            output += "<ShowMissedTweetsUnsilence>" + ShowMissedTweetsUnsilence.ToString() + "</ShowMissedTweetsUnsilence>";
            output += "<CheckForDMCommunication>" + CheckForDMCommunication.ToString() + "</CheckForDMCommunication>";
            output += "<ShowRetweets>" + ShowRetweets.ToString() + "</ShowRetweets>";
            // Each collection section is written only when it has entries, so a reader must treat
            // a missing section as empty.
            if (Friends.Count > 0)
            {
                output += "<FriendList>";
                foreach (string f in Friends)
                {
                    output += "<friend>" + f + "</friend>";
                }
                output += "</FriendList>";
            }
            if (OtherUsers.Count > 0)
            {
                output += "<OtherUserList>";
                foreach (string u in OtherUsers)
                {
                    // Names already in Friends are left out of OtherUserList. BinarySearch gives a
                    // correct answer only when Friends is kept sorted.
                    if (Friends.BinarySearch(u) < 0)
                        output += "<user>" + u + "</user>";
                }
                output += "</OtherUserList>";
            }
            if (Lists.Count > 0)
            {
                output += "<ListsList>";
                foreach (TwitterList l in Lists)
                {
                    output += "<List>";
                    output += "<Id>" + l.Id + "</Id>";
                    output += "<Name>" + HttpUtility.HtmlEncode(l.Name) + "</Name>";
                    output += "<FullName>" + l.FullName + "</FullName>";
                    output += "<Description>" + HttpUtility.HtmlEncode(l.Description) + "</Description>";
                    output += "<Account>" + l.Account + "</Account>";
                    output += "<LastTweetId>" + l.LastTweetId + "</LastTweetId>";
                    output += "</List>";
                }
                output += "</ListsList>";
            }
            if (FriendIds.Count > 0)
            {
                output += "<FriendIds>";
                // Ids come out in ascending order, because FriendIds is kept sorted.
                foreach (long id in FriendIds)
                {
                    output += "<FriendId>" + id + "</FriendId>";
                }
                output += "</FriendIds>";
            }
            output += "</account>";
            return output;
        }

        #endregion
        private void HandleJsonMessage(string message)
        {
            MessageBox.Show(message);
        }

        public void OpenUserStream()
        {
            // The base stream is opened first, so the watcher started below has messages to take
            // from JsonMessageQueue.
            OpenUserStream(true);

            if (bgWatchTwitterStream == null)
            {
                // Created only once per instance. Later opens reuse the worker, so DoWork is never
                // subscribed twice.
                bgWatchTwitterStream = new BackgroundWorker();
                bgWatchTwitterStream.WorkerSupportsCancellation = true;
                bgWatchTwitterStream.WorkerReportsProgress = true;
                bgWatchTwitterStream.DoWork += new DoWorkEventHandler(bg_WatchMessageQueue);
            }
            // As for the stream itself: a watcher still ending after CloseUserStream is waited for.
            while (bgWatchTwitterStream.IsBusy && bgWatchTwitterStream.CancellationPending)
                Application.DoEvents();
            // RunWorkerAsync on a busy worker throws InvalidOperationException. A watcher that is
            // still running and not cancelled is simply left to go on.
            if (!bgWatchTwitterStream.IsBusy)
            {
                bgWatchTwitterStream.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Because this hides the base method with new rather than overriding it, a call made
        /// through a TwitterAccount reference runs only the base version and leaves the watcher
        /// running.
        /// </summary>
        public new void CloseUserStream()
        {
            base.CloseUserStream();
            // No watcher yet when the stream was never opened.
            if (bgWatchTwitterStream != null)
                bgWatchTwitterStream.CancelAsync();
        }

        /// <summary>
        /// Runs on the BackgroundWorker's thread until cancellation is requested. Each message is
        /// tested in turn against the friends, tweet, DM, delete and general-event patterns. The
        /// tests are not exclusive, so one message can be handled by more than one branch.
        /// </summary>
        private void bg_WatchMessageQueue(object sender, DoWorkEventArgs e)
        {
            while (bgWatchTwitterStream.CancellationPending == false)
            {
                // A null result is skipped, so the loop goes back to check CancellationPending
                // instead of parsing.
                string message = JsonMessageQueue.DequeueBlocking(5000);

                if (message == null)
                    continue;

                // Handle friendlist changes
                Regex r = new Regex(@"\{""friends"":.*\}");
                // The match is not anchored: it succeeds wherever {"friends": appears in the
                // message with a closing brace after it.
                var m = r.Match(message);
                if (m.Success == true)
                {
                    json_friendlist friendlist = new json_friendlist();
                    DataContractJsonSerializer js = new DataContractJsonSerializer(friendlist.GetType());

                    try
                    {
                        var jsonbytes = System.Text.Encoding.UTF8.GetBytes(message);
                        var entryStream = new MemoryStream(jsonbytes);
                        friendlist = js.ReadObject(entryStream) as json_friendlist;

                        if (friendlist != null)
                        {
                            // The first friends message only fills FriendIds. Later ones insert
                            // ids that are new and also call AddFriend for each of them. Ids
                            // absent from a later message are not removed.
                            if (FriendIds.Count == 0)
                            {
                                AddFriendIds(friendlist.friends);
                            }
                            else
                            {
                                foreach (long f in friendlist.friends)
                                {
                                    int friendIdWasFound = FriendIds.BinarySearch(f);
                                    if (friendIdWasFound < 0)
                                    {
                                        FriendIds.Insert(~friendIdWasFound, f);
                                        AddFriend(f);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A parse failure is logged, and the message still goes on to the later
                        // pattern checks.
                        TrowlLoad.WriteToLog("Stream Error: Could not parse! " + ex.Message);
                    }
                }

                // Handle Tweets
                r = new Regex(@"\{.*""text"":.*""id"":.*\}");
                m = r.Match(message);
                if (m.Success == true)
                {
                    status Tweet = new status();
                    DataContractJsonSerializer js = new DataContractJsonSerializer(Tweet.GetType());
                    try
                    {
                        var jsonbytes = System.Text.Encoding.UTF8.GetBytes(message);
                        var entryStream = new MemoryStream(jsonbytes);
                        // If ReadObject throws, Tweet keeps the new status created above, and the
                        // id checks below decide whether it is used.
                        Tweet = js.ReadObject(entryStream) as status;
                    }
                    catch(Exception ex)
                    {
                        TrowlLoad.WriteToLog("Stream Error: Could not parse! " + ex.Message);
                    }

                    // The id is a string, so both a missing id and "0" mark a message that is not
                    // a real tweet.
                    if (Tweet != null && Tweet.id != null && Tweet.id != "0")
                    {
                        // Check if this is a retweet of my status, if so, raise it as a retweet event.
                        if (Tweet.retweeted_status != null && Tweet.retweeted_status.user.screen_name == Username)
                        {
                            json_event retweetEvent = new json_event();
                            retweetEvent.eventName = "retweet";
                            retweetEvent.source = Tweet.user;
                            retweetEvent.target = Tweet.retweeted_status.user;
                            retweetEvent.target_object = Tweet.retweeted_status;
                            retweetEvent.created_at = Tweet.created_at;
                            OnAfterNewEventReceived(new TwitterEventEventArgs
                            {
                                TwitterEvent = retweetEvent,
                                SourceTwitterAccount = this
                            });
                        }
                        else if (Tweet.retweeted_status == null && Tweet.user.screen_name == Username)
                        {
                            json_event postedEvent = new json_event();
                            postedEvent.eventName = "posted";
                            postedEvent.source = postedEvent.target = Tweet.user;
                            postedEvent.target_object = Tweet;
                            postedEvent.created_at = Tweet.created_at;
                            OnAfterNewEventReceived(new TwitterEventEventArgs
                            {
                                TwitterEvent = postedEvent,
                                SourceTwitterAccount = this
                            });
                        }
                        else if (Tweet.retweeted_status == null || ShowRetweets == true)
                        {
                            // Shown if the author is in Friends and all three of these hold:
                            // OnlyRepliesToMe is off or the tweet is not a reply or replies to
                            // this account; it is not a retweet, or ShowRetweets is on and the
                            // original author is not a friend; and ShowNonfollowerReplies is on or
                            // the replied-to user id is in FriendIds. Independently,
                            // ShowAllReplies shows anything replying to or naming @Username. For
                            // example, a friend's reply to a user whose id is not in FriendIds is
                            // hidden unless it addresses this account.
                            if ((Friends.Contains(Tweet.user.screen_name) && (
                                    ((OnlyRepliesToMe == false || Tweet.in_reply_to_screen_name == null || Tweet.in_reply_to_screen_name == "" || Tweet.in_reply_to_screen_name == Username) &&
                                    ((Tweet.retweeted_status == null || (ShowRetweets == true && Friends.Contains(Tweet.retweeted_status.user.screen_name) == false)) &&
                                    (ShowNonfollowerReplies == true || Tweet.in_reply_to_user_id == null || FriendIds.Contains(Convert.ToInt64(Tweet.in_reply_to_user_id))))))) ||
                                    (ShowAllReplies == true && (Tweet.in_reply_to_screen_name == Username || Tweet.text.ContainsString("@" + Username))))
                            {
                                try
                                {
                                    UserStatus us = new UserStatus(Tweet, Username);
                                    // Both counters advance to this tweet's id, whether or not it
                                    // mentions this account.
                                    LatestTweetId = LatestMentionId = us.TweetID;
                                    OnAfterNewTweetReceived(new TweetEventArgs
                                    {
                                        NewTweetStatus = us,
                                        SourceTwitterAccount = this
                                    });
                                }
                                catch (Exception ex)
                                {
                                    // The event is raised inside the try, so exceptions thrown by
                                    // subscribers are logged here along with conversion errors.
                                    TrowlLoad.WriteToLog("Stream Error: Could not handle tweet " + Tweet.id + "! " + ex.Message);
                                }
                            }
                        }
                    }
                }

                // Handle direct messages
                r = new Regex(@"\{""direct_message"":.*\}");
                m = r.Match(message);
                if (m.Success == true)
                {
                    json_message js_message = new json_message();
                    DataContractJsonSerializer js = new DataContractJsonSerializer(js_message.GetType());
                    try
                    {
                        var jsonbytes = System.Text.Encoding.UTF8.GetBytes(message);
                        var entryStream = new MemoryStream(jsonbytes);
                        js_message = js.ReadObject(entryStream) as json_message;
                    }
                    catch (Exception ex)
                    {
                        TrowlLoad.WriteToLog("Stream Error: Could not parse! " + ex.Message);
                    }
                    if (js_message.direct_message != null && js_message.direct_message.id != null && js_message.direct_message.id != "0")
                    {
                        // A DM sent by this account is dropped unless it was sent to itself, so
                        // only incoming messages are reported.
                        if (js_message.direct_message.sender.screen_name != Username || js_message.direct_message.sender.screen_name == js_message.direct_message.recipient.screen_name)
                        {
                            try
                            {
                                UserStatus us = new UserStatus(js_message.direct_message, Username);
                                // Only a DM that is reported advances LatestDmId. Any exception
                                // from the conversion or from handlers is discarded without
                                // logging.
                                LatestDmId = us.TweetID;
                                OnAfterNewDmReceived(new TweetEventArgs
                                {
                                    NewTweetStatus = us,
                                    SourceTwitterAccount = this
                                });
                            }
                            catch { }
                        }
                    }
                }

                // Handle delete notices
                r = new Regex(@"\{""delete"":.*\}");
                m = r.Match(message);
                if (m.Success == true)
                {
                    json_message js_message = new json_message();
                    DataContractJsonSerializer js = new DataContractJsonSerializer(js_message.GetType());
                    try
                    {
                        var jsonbytes = System.Text.Encoding.UTF8.GetBytes(message);
                        var entryStream = new MemoryStream(jsonbytes);
                        js_message = js.ReadObject(entryStream) as json_message;
                    }
                    catch (Exception ex)
                    {
                        TrowlLoad.WriteToLog("Stream Error: Could not parse! " + ex.Message);
                    }
                    // The delete id arrives as a string. A value that Convert.ToInt64 rejects is
                    // silently discarded by the empty catch, as are handler exceptions.
                    if (js_message.delete != null && js_message.delete.status.id != string.Empty)
                    {
                        try
                        {
                            OnAfterDeleteMessageReceived(new DeleteEventArgs()
                            {
                                deleted_id = Convert.ToInt64(js_message.delete.status.id)
                            });
                        }
                        catch { }
                    }
                }


                // Handle general events
                r = new Regex(@"\{.*""event"":"".*\}");
                m = r.Match(message);
                if (m.Success == true)
                {
                    json_event js_event = new json_event();
                    DataContractJsonSerializer js = new DataContractJsonSerializer(js_event.GetType());
                    try
                    {
                        var jsonbytes = System.Text.Encoding.UTF8.GetBytes(message);
                        var entryStream = new MemoryStream(jsonbytes);
                        js_event = js.ReadObject(entryStream) as json_event;
                    }
                    catch (Exception ex)
                    {
                        TrowlLoad.WriteToLog("Stream Error: Could not parse! " + ex.Message);
                    }
                    // When this account follows someone, the screen name goes into Friends and the
                    // id into the sorted FriendIds before the event is raised. Handlers therefore
                    // already see the new friend.
                    if (js_event.source.screen_name == Username && js_event.eventName == "follow")
                    {
                        AddFriend(js_event.target.screen_name);
                        long targetId = Convert.ToInt64(js_event.target.id);
                        int targetIdWasFound = FriendIds.BinarySearch(targetId);
                        if (targetIdWasFound < 0)
                            FriendIds.Insert(~targetIdWasFound, targetId);
                    }
                    // Every event with a non-empty name is forwarded, including the follow handled
                    // just above.
                    if (js_event != null && js_event.eventName != null && js_event.eventName != string.Empty)
                        OnAfterNewEventReceived(new TwitterEventEventArgs()
                        {
                            TwitterEvent = js_event,
                            SourceTwitterAccount = this
                        });
                }
            }
        }
    }
}
