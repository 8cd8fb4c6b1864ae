/*
 * Defines the data contracts that the JSON serializer fills from Twitter answers: statuses with
 * their author, place, geo point and entities, search results, users, and the cursor pages used to
 * walk a friend list. Only members marked DataMember are read, matched by member name, and a
 * nested object or list missing from the JSON stays null. Ids are mostly kept as strings, while
 * counts and the id lists are numbers.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System;
using System.Globalization;

namespace Trowl
{
    #region Twitter Status Objects
    [DataContract]
    public class status
    {
        /// <summary>
        /// Holds the parsed creation time; it has no DataMember, so the serializer reaches it only
        /// through the created_at property.
        /// </summary>
        public DateTimeOffset created_at_dt;
        /// <summary>
        /// The serializer goes through this property, so the text is parsed on arrival and rebuilt
        /// on output.
        /// </summary>
        [DataMember]
        public string created_at
        {
            get
            {
                // Rebuilds the text with the same pattern; zzz writes the offset with a colon, as
                // in +00:00.
                return created_at_dt.ToString("ddd MMM dd HH:mm:ss zzz yyyy", CultureInfo.InvariantCulture);
            }
            set
            {
                // ParseExact throws FormatException for any other layout, such as the comma form,
                // and that fails deserializing the whole status.
                created_at_dt = DateTimeOffset.ParseExact(value, "ddd MMM dd HH:mm:ss zzz yyyy", CultureInfo.InvariantCulture);
            }
        }
        [DataMember]
        public string id;
        [DataMember]
        public string text;
        [DataMember]
        public string source;
        [DataMember]
        public string truncated;
        [DataMember]
        public string in_reply_to_status_id;
        [DataMember]
        public string in_reply_to_user_id;
        [DataMember]
        public string favorited;
        [DataMember]
        public string in_reply_to_screen_name;
        [DataMember]
        public user user;
        [DataMember]
        public geo geo;
        [DataMember]
        public places place;
        /// <summary>
        /// Numeric user ids, unlike the string ids used elsewhere in status.
        /// </summary>
        [DataMember]
        public List<long> contributors;
        /// <summary>
        /// Holds a nested status with its own user and entities, so a status can contain another
        /// one.
        /// </summary>
        [DataMember]
        public status retweeted_status;
        [DataMember]
        public entities entities;
        /// <summary>
        /// A plain int, so a missing member leaves it 0 rather than null.
        /// </summary>
        [DataMember]
        public int retweet_count;
    }

    [DataContract]
    public class geo
    {
        [DataMember]
        public string type;
        /// <summary>
        /// The coordinates are kept as text, so any numeric use needs a conversion.
        /// </summary>
        [DataMember]
        public string[] coordinates;
    }
    [DataContract]
    public class places
    {
        [DataMember]
        public string id;
        [DataMember]
        public string name;
        [DataMember]
        public string full_name;
        [DataMember]
        public string place_type;
        [DataMember]
        public string country;
    }
    [DataContract]
    public class entities
    {
       [DataMember]
       public List<creative> media;
       [DataMember]
       public List<url_obj> urls;
       [DataMember]
       public List<mention_obj> user_mentions;
       [DataMember]
       public List<hashtag_obj> hashtags;
    }
    [DataContract]
    public class creative
    {
        [DataMember]
        public string type;
        [DataMember]
        public string url;
        [DataMember]
        public string media_url;
        [DataMember]
        public string expanded_url;
        [DataMember]
        public string display_url;
    }
    [DataContract]
    public class url_obj
    {
        [DataMember]
        public string expanded_url;
        [DataMember]
        public string url;
        [DataMember]
        public string display_url;
    }
    [DataContract]
    public class mention_obj
    {
        [DataMember]
        public string name;
        [DataMember]
        public string id;
        [DataMember]
        public string screen_name;
    }
    [DataContract]
    public class hashtag_obj
    {
        [DataMember]
        public string text;
    }
    /// <summary>
    /// Answer of the search API; only the statuses are read.
    /// </summary>
    [DataContract]
    public class search_result
    {
        [DataMember]
        public List<status> statuses;
    }
    #endregion

    #region TwitterUser Objects
    /// <summary>
    /// The id is kept as a string like the status ids; callers convert it with Convert.ToInt64.
    /// </summary>
    [DataContract]
    public class user
    {
        [DataMember]
        public string id;
        [DataMember]
        public string screen_name;
        [DataMember]
        public string name;
        [DataMember]
        public string profile_image_url;
        [DataMember]
        public int followers_count;
        [DataMember]
        public int friends_count;
    }
    [DataContract]
    public class friendlist_cursor
    {
        /// <summary>
        /// The _str forms of the cursors are read as text, keeping the full value without a numeric
        /// conversion.
        /// </summary>
        [DataMember]
        public string previous_cursor_str;
        [DataMember]
        public string next_cursor_str;
        [DataMember]
        public List<user> users;
    }
    [DataContract]
    public class friendids_cursor
    {
        [DataMember]
        public string previous_cursor_str;
        [DataMember]
        public string next_cursor_str;
        /// <summary>
        /// Bare numeric ids, where friendlist_cursor carries whole user objects.
        /// </summary>
        [DataMember]
        public List<long> ids;
    }
    #endregion
}
