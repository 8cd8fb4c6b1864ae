/*
 * Exercises TwitterConnection and TrowlTwitterAccount directly, with no windows, against the local
 * Twitter service that the shared "Twitter" collection fixture starts and routes requests to. The
 * tests cover PIN authorization, posting text and photos and reading them back from a friend's
 * timeline, the user stream, TweetMarker updates and the error text for a wrong secret.
 * Connections come from TwitterStandIn.As, which takes a user's token and secret from the seed
 * file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Trowl.Tests
{
    /// <summary>
    /// Shares the collection fixture, which sets the default proxy that every request here goes
    /// through.
    /// </summary>
    [Collection("Twitter")]
    public class TwitterTests
    {
        [Fact]
        public void PinFlow_GivesAnAuthorizedConnection()
        {
            TwitterConnection connection = new TwitterConnection();
            string link = connection.GetTwitterAuthorizeLink();
            // 12 is the length of "oauth_token=", so token is everything after it up to the end of
            // the link.
            string token = link.Substring(link.IndexOf("oauth_token=") + 12);

            // The user's part: the authorize page, a screen name, and the PIN it shows.
            WebClient browser = new WebClient();
            browser.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            // Posts the authorize form as a browser would, using dave as the screen name. The
            // returned page shows the PIN, which the regex picks out.
            string page = browser.UploadString(link.Substring(0, link.IndexOf('?')), "oauth_token=" + token + "&screen_name=dave");
            string pin = Regex.Match(page, "id=\"pin\">(\\d+)<").Groups[1].Value;

            Assert.False(connection.IsAuthorized);
            // Exchanging the PIN makes the connection authorized.
            connection.AuthorizeTwitterAccount(pin);
            Assert.True(connection.IsAuthorized);
            // The user details confirm that the new token belongs to dave.
            Assert.Equal("dave", TwitterConnection.TranslateJson<user>(connection.GetUserDetailsJson()).screen_name);
        }

        [Fact]
        public void Status_IsPostedAndReadBackUnchanged()
        {
            // The ampersand, plus sign, accents and check mark show that encoding leaves the text
            // unchanged in both directions. The random suffix keeps the text unique across runs.
            string text = "Tea & cake + café at 5, ünïcödé ✓ " + Guid.NewGuid().ToString("N").Substring(0, 6);
            TwitterStandIn.Account("bob", 102).SendTweet(text, 0);

            // alice follows bob, so her friends timeline read from id 0 must include the post.
            List<UserStatus> timeline = TwitterStandIn.Account("alice", 101).GetFriendsTimeline(0);
            Assert.Contains(timeline, s => s.Status == text && s.UserName == "bob");
        }

        [Fact]
        public void Photo_IsPostedWithTheStatus()
        {
            string file = Path.Combine(Path.GetTempPath(), "trowl-photo.png");
            // A blank 20×10 bitmap saved as PNG is enough for an upload.
            using (Bitmap photo = new Bitmap(20, 10))
                photo.Save(file);
            string text = "photo " + Guid.NewGuid().ToString("N").Substring(0, 6);
            TwitterStandIn.Account("carol", 103).SendTweet(text, 0, new List<string> { file });

            UserStatus posted = TwitterStandIn.Account("alice", 101).GetFriendsTimeline(0).Single(s => s.Status == text);
            // The status must carry exactly one media entry, and its type must be photo.
            Assert.Equal("photo", posted.Media.Single().Type);
        }

        [Fact]
        public void UserStream_StartsWithTheFriendsLine()
        {
            TwitterConnection connection = TwitterStandIn.As("alice");
            connection.OpenUserStream(true);
            try
            {
                // The first stream line lists the ids of alice's friends, bob (102) and carol
                // (103).
                Assert.Equal("{\"friends\":[102,103]}", connection.ReadUserStream());
            }
            finally
            {
                connection.CloseUserStream();
            }
            // Reading after the stream is closed must throw IOException.
            Assert.Throws<IOException>(() => connection.ReadUserStream());
        }

        [Fact]
        public void RefusedUserStream_StopsSoonAfterItIsClosed()
        {
            TwitterConnection connection = TwitterStandIn.As("alice");
            // A wrong secret makes the service refuse the stream.
            connection.TokenSecret = "wrong";
            TrowlTwitterAccount account = new TrowlTwitterAccount(connection, "alice", 101, "");
            // A stream that was never opened can be closed.
            account.CloseUserStream();
            account.OpenUserStream();
            // The stream is refused at once, and the worker then waits 10 s before it tries again.
            Thread.Sleep(2000);
            // Closing during the retry wait must end the worker within the next 2 seconds, well
            // before the wait would run out.
            account.CloseUserStream();
            Thread.Sleep(2000);
            Assert.False(account.IsStreamActive);
        }

        [Fact]
        public void TweetMarker_UpdateReachesTheServiceAndIsReadBack()
        {
            TwitterConnection writer = TwitterStandIn.As("carol");
            // The first position is only recorded as current; the change after it is sent.
            writer.SetTweetMarker("carol", "timeline", 5);
            Thread.Sleep(2000);
            writer.SetTweetMarker("carol", "timeline", 7);

            long read = 0;
            // The update reaches the service asynchronously, so the test polls once a second for
            // up to 40 seconds until it reads 7.
            for (int i = 0; i < 40 && read != 7; i++)
            {
                Thread.Sleep(1000);
                tweetmarker marker = TwitterStandIn.As("carol").GetIdFromTweetMarker("carol", "timeline");
                // A missing marker, or a marker without a timeline, counts as 0.
                read = marker != null && marker.timeline != null ? marker.timeline.id : 0;
            }
            writer.CloseUserStream();
            Assert.Equal(7, read);
        }

        [Fact]
        public void WrongTokenSecret_IsNotAuthorized()
        {
            TwitterConnection connection = TwitterStandIn.As("alice");
            connection.TokenSecret = "wrong";
            WebException error = Assert.Throws<WebException>(() => connection.GetUserDetailsJson());
            // GetError turns the refused request into the message meant for the user.
            Assert.Equal("Account not authorized!", TwitterConnection.GetError(error));
        }
    }
}
