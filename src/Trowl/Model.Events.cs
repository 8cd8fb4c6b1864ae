/*
 * Declares the handler signatures and argument types for model events; most handlers take only an
 * argument object, the URL-shortening pair takes a sender with plain EventArgs, and stream errors
 * pass the TwitterAccount first.
 */
using System;

namespace Trowl
{
    public delegate void AfterTrendsUpdateEventHandler(TrendEventArgs e);
    public delegate void AfterUrlShortenEventHandler(object sender, EventArgs e);
    public delegate void BeforeUrlShortenEventHandler(object sender, EventArgs e);
    public delegate void DeleteMessageEventHandler(DeleteEventArgs e);
    public delegate void NewDmEventHandler(TweetEventArgs e);
    public delegate void NewEventEventHandler(TwitterEventEventArgs e);
    public delegate void NewTweetEventHandler(TweetEventArgs e);
    public delegate void StreamErrorEventHandler(TwitterAccount source, StreamErrorEventArgs e);

    public class TrendEventArgs : EventArgs
    {
        public TwitterTrends newTrends;
    }

    public class TweetEventArgs : EventArgs
    {
        /// <summary>
        /// Tweet and direct-message events carry both the status and the account that received it.
        /// </summary>
        public UserStatus NewTweetStatus;
        public TrowlTwitterAccount SourceTwitterAccount;
    }

    public class DeleteEventArgs : EventArgs
    {
        public long deleted_id;
    }

    public class TwitterEventEventArgs : EventArgs
    {
        public json_event TwitterEvent;
        public TrowlTwitterAccount SourceTwitterAccount;
    }
}
