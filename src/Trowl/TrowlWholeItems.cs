/*
 * Holds one tweet or direct message as a flat record built from parsed API objects, with helpers
 * around it. The status constructor copies the user, text, ids and counts. For a retweet it keeps
 * the outer id in TweetID, puts the retweeted id in OriginalTweetID, builds a nested UserStatus
 * for the retweeted tweet, and takes place and entities from the retweeted tweet. Entities become
 * lists of EmbeddedUrl, EmbeddedMedia, mention names and hashtags. GetAvatarImage downloads an
 * avatar, trying larger variants of the profile image URL first and remembering the one that
 * worked; the ProfileImage getters then return that URL. The Xml translators turn the lists into
 * small XML fragments, and UserStatusComparer treats statuses with the same TweetID as equal.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Trowl
{
    /// <summary>
    /// IComparable ordering uses TweetID only, so a retweet sorts by its own id, not by the
    /// retweeted tweet's id.
    /// </summary>
    public class UserStatus: IComparable
    {
        /// <summary>
        /// Plain copy of a url_obj's three URL strings; GetUrlXml emits only entries whose Url is
        /// non-empty.
        /// </summary>
        public class EmbeddedUrl
        {
            #region Constructors
                public EmbeddedUrl()
                {
                }
                public EmbeddedUrl(url_obj u)
                {
                    Url = u.url;
                    ExpandedUrl = u.expanded_url;
                    DisplayUrl = u.display_url;
                }
            #endregion
            public string Url
            {
                get;
                set;
            }
            public string ExpandedUrl
            {
                get;
                set;
            }
            public string DisplayUrl
            {
                get;
                set;
            }
        }
        /// <summary>
        /// Plain copy of one media entity's type and URL strings; GetMediaXml emits only entries
        /// with a non-empty Url.
        /// </summary>
        public class EmbeddedMedia
        {
            #region Constructors
                public EmbeddedMedia()
                {
                }
                public EmbeddedMedia(creative c)
                {
                    Type = c.type;
                    Url = c.url;
                    MediaUrl = c.media_url;
                    ExpandedUrl = c.expanded_url;
                    DisplayUrl = c.display_url;
                }
            #endregion
            public string Type 
            { 
                get; 
                set; 
            }
            public string Url 
            { 
                get; 
                set; 
            }
            public string MediaUrl 
            { 
                get; 
                set; 
            }
            public string ExpandedUrl
            {
                get;
                set;
            }
            public string DisplayUrl
            {
                get;
                set;
            }
        }

        #region Constructors
            /// <summary>
            /// The listed strings, including the private avatar fields, start as string.Empty, and
            /// both ids start at 0. Followers and Friends start at -1. Source, InReplyToTweetID,
            /// RetweetCount, StatusDate, RetweetedUserStatus and the four lists keep their type
            /// defaults: null, 0 and DateTime.MinValue.
            /// </summary>
            public UserStatus()
            {
                TweetID = OriginalTweetID = 0;
                Followers = Friends = -1;

                SourceAccount = Type = UserName = _ProfileImage = _ProfileImageLarge = 
                          Status = PlaceName = InReplyTo = RetweetedUserName = _RTProfileImage =
                          _RTProfileImageLarge = RetweetedStatus = string.Empty;
            }
            /// <summary>
            /// Builds a "tweet" record for the given account. s.entities is read below without a
            /// null check, so the parsed status must carry an entities object.
            /// </summary>
            public UserStatus(status s, string account)
            {
                SourceAccount = account;
                Type = "tweet";

                //first populate details
                UserName = s.user.screen_name;
                ProfileImage = s.user.profile_image_url;
                Followers = Convert.ToInt32(s.user.followers_count);
                Friends = Convert.ToInt32(s.user.friends_count);

                // HtmlDecode turns escaped entities such as &amp; back into characters, so Status
                // holds plain text.
                Status = System.Web.HttpUtility.HtmlDecode(s.text);
                // StatusDate is kept in the machine's local time, and CompareByDate and
                // CompareByDateDesc order by it.
                StatusDate = s.created_at_dt.LocalDateTime;

                // Both ids start equal; only the retweet branch below changes OriginalTweetID, so
                // the two differ only for retweets.
                TweetID = OriginalTweetID = Convert.ToInt64(s.id);
                InReplyTo = s.in_reply_to_screen_name;
                InReplyToTweetID = Convert.ToInt64(s.in_reply_to_status_id);
                Source = s.source;
                RetweetCount = s.retweet_count;

                // For a retweet, RetweetCount is replaced by the retweeted tweet's count. The
                // nested record is built from the retweeted status, with the same account, before
                // place and entities are reassigned.
                if (s.retweeted_status != null)
                {
                    OriginalTweetID = Convert.ToInt64(s.retweeted_status.id);
                    RetweetedProfileImage = s.retweeted_status.user.profile_image_url;
                    RetweetedStatus = System.Web.HttpUtility.HtmlDecode(s.retweeted_status.text);
                    RetweetedUserName = s.retweeted_status.user.screen_name;
                    RetweetCount = s.retweeted_status.retweet_count;

                    RetweetedUserStatus = new UserStatus(s.retweeted_status, account);

                    // Reassigning place and entities on s means the location and entity blocks
                    // below read the retweeted tweet's values instead of the outer tweet's.
                    s.place = s.retweeted_status.place;
                    s.entities = s.retweeted_status.entities;
                }
                
                //Get location, if any
                if (s.place != null)
                {
                    PlaceName = s.place.full_name;
                }
                // Each list is created only when its source collection has at least one item. A
                // tweet without media, urls, mentions or hashtags leaves that property null, and
                // the Xml translators check for null.
                if ((s.entities.media != null) && (s.entities.media.Count > 0))
                {
                    Media = new List<EmbeddedMedia>();

                    foreach (creative c in s.entities.media)
                    {
                        Media.Add(new EmbeddedMedia(c));
                    }
                }
                if ((s.entities.urls != null) && (s.entities.urls.Count > 0))
                {
                    Urls = new List<EmbeddedUrl>();

                    foreach (url_obj u in s.entities.urls)
                    {
                        Urls.Add(new EmbeddedUrl(u));
                    }
                }
                if ((s.entities.user_mentions != null) && (s.entities.user_mentions.Count > 0))
                {
                    Mentions = new List<string>();

                    foreach (mention_obj m in s.entities.user_mentions)
                    {
                        Mentions.Add(m.screen_name);
                    }
                }
                if ((s.entities.hashtags != null) && (s.entities.hashtags.Count > 0))
                {
                    Hashtags = new List<string>();

                    foreach (hashtag_obj h in s.entities.hashtags)
                    {
                        Hashtags.Add(h.text);
                    }
                }
            }
            /// <summary>
            /// Builds a "dm" record. InReplyTo is set to the receiving account, and TweetID and
            /// OriginalTweetID both take the message id. No place, source, retweet or entity data
            /// is read, so the four lists stay null.
            /// </summary>
            public UserStatus(direct_message dm, string account)
            {
                SourceAccount = account;
                Type = "dm";

                //first populate details
                UserName = dm.sender.screen_name;
                ProfileImage = dm.sender.profile_image_url;
                Followers = Convert.ToInt32(dm.sender.followers_count);
                Friends = Convert.ToInt32(dm.sender.friends_count);

                Status = System.Web.HttpUtility.HtmlDecode(dm.text);
                StatusDate = dm.created_at_dt.LocalDateTime;

                TweetID = OriginalTweetID = Convert.ToInt64(dm.id);
                InReplyTo = account;
            }
        #endregion

        #region Set/Get Methods
            /// <summary>
            /// The retweeted tweet as its own record; only the status constructor sets it, and only
            /// when retweeted_status is present.
            /// </summary>
            public UserStatus RetweetedUserStatus
            {
                set;
                get;
            }
            #region Properties
                public string SourceAccount
                {
                    get;
                    set;
                }
                /// <summary>
                /// tweet or dm
                /// </summary>
                public string Type
                {
                    get;
                    set;
                }
                public string UserName
                {
                    get;
                    set;
                }
                /// <summary>
                /// Returns the larger avatar URL once GetAvatarImage has found one, otherwise the
                /// URL given to the setter. The setter only changes the base URL, so a remembered
                /// large URL still wins over a value set later.
                /// </summary>
                public string ProfileImage
                {
                    get
                    {
                        return (_ProfileImageLarge != null && _ProfileImageLarge != string.Empty) ? _ProfileImageLarge :
                               _ProfileImage;
                    }
                    set
                    {
                        _ProfileImage = value;
                    }
                }
                public int Followers
                {
                    get;
                    set;
                }
                public int Friends
                {
                    get;
                    set;
                }
                public string Status
                {
                    get;
                    set;
                }
                public DateTime StatusDate
                {
                    get;
                    set;
                }
                public long TweetID
                {
                    get;
                    set;
                }
                public string InReplyTo
                {
                    get;
                    set;
                }
                public long InReplyToTweetID
                {
                    get;
                    set;
                }
                /// <summary>
                /// Equals TweetID, except for retweets, where it holds the id of the retweeted
                /// tweet.
                /// </summary>
                public long OriginalTweetID
                {
                    get;
                    set;
                }
                public string PlaceName
                {
                    get;
                    set;
                }
                public string Source
                {
                    get;
                    set;
                }
                public int RetweetCount
                {
                    get;
                    set;
                }
                /// <summary>
                /// Base and discovered large avatar URLs behind ProfileImage; only the default
                /// constructor and GetAvatarImage write _ProfileImageLarge.
                /// </summary>
                string _ProfileImage, _ProfileImageLarge;

                public string RetweetedUserName
                {
                    get;
                    set;
                }
                /// <summary>
                /// Same large-over-base rule as ProfileImage, applied to the retweeted author's
                /// avatar fields.
                /// </summary>
                public string RetweetedProfileImage
                {
                    get
                    {
                        return (_RTProfileImageLarge != null && _RTProfileImageLarge != string.Empty) ? _RTProfileImageLarge :
                               _RTProfileImage;
                    }
                    set
                    {
                        _RTProfileImage = value;
                    }
                }
                public string RetweetedStatus
                {
                    get;
                    set;
                }
            
                string _RTProfileImage, _RTProfileImageLarge;

                public List<string> Hashtags
                {
                    get;
                    set;
                }
                public List<EmbeddedUrl> Urls
                {
                    get;
                    set;
                }
                public List<string> Mentions
                {
                    get;
                    set;
                }
                public List<EmbeddedMedia> Media
                {
                    get;
                    set;
                }
            #endregion
            #region Avatar Loaders
                public Bitmap GetProfileImage()
                {
                    return GetAvatarImage(false);
                }
                public Bitmap GetRetweetedProfileImage()
                {
                    return GetAvatarImage(true);
                }
                /// <summary>
                /// Tries URLs in order until a bitmap comes back: the remembered large URL, then
                /// the base URL with "_normal" removed, then "_normal" replaced by "_bigger", then
                /// the base URL itself. The large URL that worked is stored for the next call and
                /// for the getters; string.Empty is stored when only the base URL was left.
                /// </summary>
                private Bitmap GetAvatarImage(bool useRetweet)
                {
                    Bitmap b = null;
                    string profileBase;
                    string profileBaseLarge;

                    if (useRetweet)
                    {
                        profileBase = _RTProfileImage;
                        profileBaseLarge = _RTProfileImageLarge;
                    }
                    else
                    {
                        profileBase = _ProfileImage;
                        profileBaseLarge = _ProfileImageLarge;
                    }

                    if (profileBaseLarge != null && profileBaseLarge != string.Empty)
                    {
                        b = TwitterAccount.RetrieveRemoteImage(profileBaseLarge);
                    }
                    if (b == null)
                    {
                        profileBaseLarge = string.Empty;

                        // Example: base "abc_normal.png" gives normalPos 3. Skipping the 7
                        // characters of "_normal" yields "abc.png", and the later attempt inserts
                        // "_bigger" to give "abc_bigger.png". No match, or a match at index 0,
                        // skips both variants.
                        int normalPos = profileBase.IndexOf("_normal.");
                        if (normalPos > 0)
                        {
                            profileBaseLarge = profileBase.Substring(0, normalPos) +
                                               profileBase.Substring(normalPos + 7, profileBase.Length - normalPos - 7);
                            // An exception from this download is logged, and the "_bigger" attempt
                            // still runs.
                            try
                            {
                                b = TwitterAccount.RetrieveRemoteImage(profileBaseLarge);
                            }
                            catch(Exception ex)
                            {
                                TrowlLoad.WriteToLog(ex.Message);
                            }
                            if (b == null)
                            {
                                //Try the new _bigger designation
                                profileBaseLarge = profileBase.Substring(0, normalPos) +
                                                   "_bigger" +
                                                   profileBase.Substring(normalPos + 7, profileBase.Length - normalPos - 7);

                                b = TwitterAccount.RetrieveRemoteImage(profileBaseLarge);
                            }
                        }

                        // Falling back to the base URL clears profileBaseLarge, so no large URL is
                        // remembered.
                        if (b == null)
                        {
                            profileBaseLarge = string.Empty;
                            b = TwitterAccount.RetrieveRemoteImage(profileBase);
                        }
                    }
                    if (useRetweet)
                    {
                        _RTProfileImageLarge = profileBaseLarge;
                    }
                    else
                    {
                        _ProfileImageLarge = profileBaseLarge;
                    }
                    return b;
                }
            #endregion
            #region Xml Translators
                /// <summary>
                /// Produces a &lt;urls&gt; fragment, which is empty when Urls is null or has no
                /// entry with a Url. Attribute values and element text go through
                /// HttpUtility.UrlEncode, so readers must URL-decode them. Example: Url "a/b" with
                /// DisplayUrl "c d" becomes &lt;url display='c+d' &gt;a%2fb&lt;/url&gt;.
                /// </summary>
                public string GetUrlXml()
                {
                    string urltemp = "<urls>";

                    if (Urls != null)
                    {
                        foreach (EmbeddedUrl s in Urls)
                        {
                            if (s.Url != null && s.Url != string.Empty)
                            {
                                urltemp += "<url ";

                                if (s.DisplayUrl != null && s.DisplayUrl != string.Empty)
                                {
                                    urltemp += "display='" + System.Web.HttpUtility.UrlEncode(s.DisplayUrl) + "' ";
                                }
                                if (s.ExpandedUrl != null && s.ExpandedUrl != string.Empty)
                                {
                                    urltemp += "expanded='" + System.Web.HttpUtility.UrlEncode(s.ExpandedUrl) + "' ";
                                }

                                urltemp += ">" + System.Web.HttpUtility.UrlEncode(s.Url) + "</url>";
                            }
                        }
                    }
                    
                    urltemp += "</urls>";

                    return urltemp;
                }
                /// <summary>
                /// Empty hashtags are skipped, and the rest are written as-is, without the URL
                /// encoding that the url and media fragments use; GetMentionXml follows the same
                /// pattern.
                /// </summary>
                public string GetHashtagXml()
                {
                    string hashtemp = "<hashtags>";

                    if (Hashtags != null)
                    {
                        foreach (string s in Hashtags)
                        {
                            if (s != string.Empty)
                            {
                                hashtemp += "<hashtag>" + s + "</hashtag>";
                            }
                        }
                    }
                    
                    hashtemp += "</hashtags>";

                    return hashtemp;
                }
                public string GetMentionXml()
                {
                    string mentionstemp = "<mentions>";

                    if (Mentions != null)
                    {
                        foreach (string s in Mentions)
                        {
                            if (s != string.Empty)
                            {
                                mentionstemp += "<mention>" + s + "</mention>";
                            }
                        }
                    }
                    
                    mentionstemp += "</mentions>";

                    return mentionstemp;
                }
                /// <summary>
                /// Same shape as GetUrlXml, but with &lt;creative&gt; elements. The type, display,
                /// expanded and media attributes are each added only when non-empty, in that order.
                /// </summary>
                public string GetMediaXml()
                {
                    string mediatemp = "<media>";
                    
                    if (Media != null)
                    {
                        foreach (EmbeddedMedia s in Media)
                        {
                            if (s.Url != null && s.Url != string.Empty)
                            {
                                mediatemp += "<creative ";

                                if (s.Type != null && s.Type != string.Empty)
                                {
                                    mediatemp += "type='" + System.Web.HttpUtility.UrlEncode(s.Type) + "' ";
                                }
                                if (s.DisplayUrl != null && s.DisplayUrl != string.Empty)
                                {
                                    mediatemp += "display='" + System.Web.HttpUtility.UrlEncode(s.DisplayUrl) + "' ";
                                }
                                if (s.ExpandedUrl != null && s.ExpandedUrl != string.Empty)
                                {
                                    mediatemp += "expanded='" + System.Web.HttpUtility.UrlEncode(s.ExpandedUrl) + "' ";
                                }
                                if (s.MediaUrl != null && s.MediaUrl != string.Empty)
                                {
                                    mediatemp += "media='" + System.Web.HttpUtility.UrlEncode(s.MediaUrl) + "' ";
                                }

                                mediatemp += ">" + System.Web.HttpUtility.UrlEncode(s.Url) + "</creative>";
                            }
                        }
                    }
                    
                    mediatemp += "</media>";

                    return mediatemp;
                }
            #endregion
        #endregion

        #region IComparable
            public override string ToString()
            {
                // Formats as id, colon, then text; for example, TweetID 42 and Status "hi" give
                // "42:hi".
                return TweetID.ToString()+":"+Status;
            }
            /// <summary>
            /// Orders by TweetID. A null argument, or any argument that is not a UserStatus, throws
            /// ArgumentException.
            /// </summary>
            public int CompareTo(object obj)
            {
                if (obj is UserStatus)
                {
                    UserStatus temp = (UserStatus)obj;
                    return this.TweetID.CompareTo(temp.TweetID);
                }
                else
                {
                    throw new ArgumentException("Object is not a UserStatus!");
                }
            }
            /// <summary>
            /// Ascending by StatusDate with nulls first, fit for use as a Comparison in List.Sort;
            /// equal dates return 0, so their relative order is left to the sort.
            /// </summary>
            public static int CompareByDate(UserStatus x, UserStatus y)
            {
                if (x == null)
                {
                    if (y == null)
                    {
                        return 0;
                    }
                    else
                    {
                        return -1;
                    }
                }
                else
                {
                    if (y == null)
                    {
                        return 1;
                    }
                    else
                    {
                        if (x.StatusDate < y.StatusDate)
                            return -1;
                        else if (x.StatusDate > y.StatusDate)
                            return 1;
                        else
                            return 0;
                    }
                }
            }
            /// <summary>
            /// Mirror of CompareByDate: newest first and nulls last.
            /// </summary>
            public static int CompareByDateDesc(UserStatus x, UserStatus y)
            {
                if (x == null)
                {
                    if (y == null)
                    {
                        return 0;
                    }
                    else
                    {
                        return 1;
                    }
                }
                else
                {
                    if (y == null)
                    {
                        return -1;
                    }
                    else
                    {
                        if (x.StatusDate < y.StatusDate)
                            return 1;
                        else if (x.StatusDate > y.StatusDate)
                            return -1;
                        else
                            return 0;
                    }
                }
            }
        #endregion
    }

    /// <summary>
    /// Treats statuses with the same TweetID as equal, for hash-based dedup; a retweet and its
    /// original differ because their TweetIDs differ.
    /// </summary>
    class UserStatusComparer : IEqualityComparer<UserStatus>
    {
        #region IEqualityComparer<UserStatus> Members
            /// <summary>
            /// Returns false when either argument is null, even when both are.
            /// </summary>
            public bool Equals(UserStatus x, UserStatus y)
            {
                //Check whether either object is null. 
                if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
                    return false;

                //Check whether the tweets' ids are equal. 
                return x.TweetID == y.TweetID;
            }
            /// <summary>
            /// Null hashes to 0, and equal TweetIDs give equal hashes, which matches Equals.
            /// </summary>
            public int GetHashCode(UserStatus tweet)
            {
                //Check whether the object is null 
                if (Object.ReferenceEquals(tweet, null)) return 0;

                //Calculate the hash code for the tweet. 
                return tweet.TweetID.GetHashCode();
            }
        #endregion
    }
}
