/*
 * Sorts notifications newest first, carries data-contract classes for saved searches and list
 * pages, and holds a timestamped trend list. The comparer prefers each notification's ACTUALTIME
 * attribute and falls back to numeric IDs.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Growl.Connector;
using Trowl;

namespace Trowl
{
     public class NotificationDateComparer : IComparer
    {
        int IComparer.Compare(Object x, Object y)  
        {
            try
            {
                Notification notificationX = (Notification)x;
                Notification notificationY = (Notification)y;

                // Nulls sort last: a null X against a non-null Y returns 1.
                if (notificationX == null)
                {
                    if (notificationY == null) { return 0; }
                    return 1;
                }
                if (notificationY == null) { return -1; } //dont have anything to compare, just retaining the status is returned.

                DateTime dtX;
                DateTime dtY;

                // Both notifications need a parseable ACTUALTIME; otherwise this pair is compared
                // by ID.
                if (notificationX.CustomTextAttributes != null && notificationX.CustomTextAttributes["ACTUALTIME"] != null 
                    && notificationY.CustomTextAttributes != null && notificationY.CustomTextAttributes["ACTUALTIME"] != null
                    && DateTime.TryParse(notificationX.CustomTextAttributes["ACTUALTIME"], out dtX) && DateTime.TryParse(notificationY.CustomTextAttributes["ACTUALTIME"], out dtY)
                 )
                {
                    // Reversed results put the newest first: X at 10:00 and Y at 11:00 gives 1, so
                    // X sorts after Y.
                    if (dtX < dtY) { return 1; }
                    if (dtX > dtY) { return -1; }
                    return 0;
                }

                //either there is a null or the frigging atomizer is not even set for us to get the intellegent sort worked.
                if (Convert.ToInt64(notificationX.ID) < Convert.ToInt64(notificationY.ID)) {return 1;}
                // IDs compare as numbers: "9" against "10" returns 1 above, so ID 10 sorts first.
                if (Convert.ToInt64(notificationX.ID) > Convert.ToInt64(notificationY.ID)) { return -1; }
                return 0;
            }
            catch
            {
                // Any failure inside surfaces as ArgumentException, including an argument that is
                // not a Notification or an ID that does not convert to Int64.
                throw new ArgumentException("Parameter is not a UserStatus!");
            }
        }
    }

    /// <summary>
    /// Each DataMember field name is the serialized member name, so renaming a field changes the
    /// format.
    /// </summary>
    [DataContract]
    public class saved_search
    {
        [DataMember]
        public long id;
        
        [DataMember]
        public string name;
     
        [DataMember]
        public string query;
    }

    public class TwitterTrends
    {
        DateTime dtTrendsUpdated;
        List<Trend> lTrends;
        public DateTime CurrentAsOf { get { return dtTrendsUpdated; } }

        public List<Trend> Trends { get { return lTrends; } }


        public TwitterTrends(string datetime)
        {
            // Convert.ToDateTime throws on unparseable text. SpecifyKind only labels the value as
            // local, without shifting it.
            dtTrendsUpdated = DateTime.SpecifyKind( Convert.ToDateTime(datetime), DateTimeKind.Local);
            lTrends = new List<Trend>();
        }

        public void AddTrend(string name,string query)
        {
            Trend t = new Trend(name, query);
            lTrends.Add(t);
        }

        public override string ToString()
        {
            // Trends a and b give "{a} {b} ", and an empty list gives "".
            string sAllTrends="";
            foreach (Trend t in Trends)
            {
                sAllTrends = sAllTrends + "{" + t.Name + "} ";
            }
            return sAllTrends;
        }

        public struct Trend
        {
            string sName;
            string sQuery;
            public string Name { get { return sName; } }
            public string QueryForSearch { get { return sQuery; } }

            public Trend(string name,string query)
            {
                sName = name;
                sQuery = query;
            }

            public override string ToString()
            {
                return Name;
            }
        }

    }


    /// <summary>
    /// One page of lists plus the previous and next cursor strings.
    /// </summary>
    [DataContract]
    public class lists_cursor
    {
        [DataMember]
        public string previous_cursor_str;
        [DataMember]
        public string next_cursor_str;
        [DataMember]
        public List<list> lists;
    }

    [DataContract]
    public class list
    {
        [DataMember]
        public long id;
        [DataMember]
        public string name;
        [DataMember]
        public string uri;
        [DataMember]
        public string description;
        [DataMember]
        public string slug;
        [DataMember]
        public string full_name;
        [DataMember]
        public user user;
    }
}
