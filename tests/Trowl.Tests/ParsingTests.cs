/*
 * Window-free tests of parsing and small helpers: Twitter date forms, the search query's backoff
 * and Retry-After handling, the newest-first notification queue, and the blocking queue extension.
 * They also cover JSON translation of stream events and rate limits, date round trips under a
 * decimal-comma culture, and an HMAC-SHA1 OAuth signature against a fixed expected value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using Xunit;

namespace Trowl.Tests
{
    public class ParsingTests
    {
        [Theory]
        [InlineData("Sun Jun 29 00:16:26 +0000 2008")]
        [InlineData("Sun Jun 29 00:16:26 UTC 2008")]
        [InlineData("Sun, 29 Jun 2008 00:16:26 +0000")]
        [InlineData("Sun Jun 29 00:16:26 2008 GMT")]
        public void ParseDateTime_ReadsTwittersDateForms(string date)
        {
            // All four forms name the same instant in UTC. Converting to universal time keeps the
            // check independent of the machine's time zone.
            DateTime parsed = date.ParseDateTime().ToUniversalTime();
            Assert.Equal(new DateTime(2008, 6, 29, 0, 16, 26), new DateTime(parsed.Ticks));
        }

        [Fact]
        public void ParseDateTime_RejectsOtherText()
        {
            // A non-numeric hour must throw FormatException rather than yield a default date.
            Assert.Throws<FormatException>(() => "Sun Jun 29 xx:16:26 +0000 2008".ParseDateTime());
        }

        [Fact]
        public void SearchQuery_BacksOffUpToAnHourAndResets()
        {
            TwitterSearchQuery query = new TwitterSearchQuery("#tag", 0);
            Assert.True(query.CanQuery());
            // After eight increases the next query lies 59 to 60 minutes away, so the delay tops
            // out at an hour. ResetDelay makes the query allowed at once.
            for (int i = 0; i < 8; i++)
                query.IncreaseDelay();
            Assert.False(query.CanQuery());
            Assert.InRange((query.NextQueryAt - DateTime.Now).TotalMinutes, 59, 60);
            query.ResetDelay();
            Assert.True(query.CanQuery());
        }

        [Fact]
        public void SearchQuery_RetryAfterSecondsMoveTheNextCheck_AndADateBacksOff()
        {
            TwitterSearchQuery query = new TwitterSearchQuery("#tag", 0);
            WebHeaderCollection headers = new WebHeaderCollection();
            // 120 seconds moves the next check 110 to 120 seconds ahead, the range allowing for
            // elapsed time. An HTTP date in place of seconds instead moves it 9 to 10 minutes
            // ahead.
            headers.Add("Retry-After", "120");
            query.ProcessErrorHeaders(headers);
            Assert.InRange((query.NextQueryAt - DateTime.Now).TotalSeconds, 110, 120);

            headers.Set("Retry-After", "Wed, 21 Oct 2015 07:28:00 GMT");
            query.ProcessErrorHeaders(headers);
            Assert.InRange((query.NextQueryAt - DateTime.Now).TotalMinutes, 9, 10);
        }

        [Fact]
        public void NotificationBacklog_IsDispatchedNewestFirst()
        {
            LSCollections.PriorityQueue queue = new LSCollections.PriorityQueue(new NotificationDateComparer());
            // The times are enqueued out of order. Each ID is characters 8 and 9 of its time, the
            // day, so dequeuing by ACTUALTIME newest first gives 03, 02, 01.
            foreach (string time in new[] { "2026-12-01 10:00", "2026-12-03 09:00", "2026-12-02 11:00" })
            {
                Growl.Connector.Notification n = new Growl.Connector.Notification("Trowl", "NEWTWEET", time.Substring(8, 2), "bob", time);
                n.CustomTextAttributes.Add("ACTUALTIME", time);
                queue.Enqueue(n);
            }
            Assert.Equal(new[] { "03", "02", "01" }, Enumerable.Range(0, 3).Select(i => ((Growl.Connector.Notification)queue.Dequeue()).ID));
        }

        [Fact]
        public void DequeueBlocking_WaitsForAnItemFromAnotherThread()
        {
            Queue<string> queue = new Queue<string>();
            // The reader blocks until the item arrives 300 ms later from another thread, so
            // EnqueueNotify must wake it.
            new Thread(() => { Thread.Sleep(300); queue.EnqueueNotify("line"); }).Start();
            Assert.Equal("line", queue.DequeueBlocking());
        }

        [Fact]
        public void DequeueBlocking_WithTwoReaders_NeverGivesNullWithoutATimeout()
        {
            // Two readers race over 20000 items. A reader woken after the other took the item must
            // keep waiting, since only a timeout may give null. Each reader stops at an end
            // marker, so two are queued, and the 10 s Join keeps a hang from stalling the run.
            Queue<string> queue = new Queue<string>();
            int nulls = 0;
            Thread[] readers = Enumerable.Range(0, 2).Select(i => new Thread(() =>
            {
                string line;
                while ((line = queue.DequeueBlocking()) != "end")
                    if (line == null)
                        Interlocked.Increment(ref nulls);
            })).ToArray();
            foreach (Thread reader in readers)
                reader.Start();
            for (int i = 0; i < 20000; i++)
                queue.EnqueueNotify("line");
            queue.EnqueueNotify("end");
            queue.EnqueueNotify("end");
            Assert.All(readers, reader => Assert.True(reader.Join(10000)));
            Assert.Equal(0, nulls);
        }

        [Fact]
        public void DequeueBlocking_GivesNullAfterTheTimeout()
        {
            Queue<string> queue = new Queue<string>();
            DateTime start = DateTime.Now;
            // With nothing queued, the 300 ms timeout returns null; the 250 ms floor leaves slack
            // for clock resolution.
            Assert.Null(queue.DequeueBlocking(300));
            Assert.True(DateTime.Now - start >= TimeSpan.FromMilliseconds(250));
        }

        [Fact]
        public void StreamEventLine_TranslatesIntoTheEventContract()
        {
            // The JSON key event must land in eventName, and the numeric target_object id must
            // come through as the string 99.
            string line = "{\"event\":\"favorite\",\"created_at\":\"Wed Aug 27 13:08:45 +0000 2008\",\"source\":{\"id\":2,\"screen_name\":\"bob\",\"name\":\"Bob\",\"followers_count\":1,\"friends_count\":2},"
                + "\"target\":{\"id\":1,\"screen_name\":\"alice\"},\"target_object\":{\"text\":\"hello\",\"id\":99,\"created_at\":\"Wed Aug 27 13:08:45 +0000 2008\"}}";
            json_event ev = TwitterConnection.TranslateJson<json_event>(line);
            Assert.Equal("favorite", ev.eventName);
            Assert.Equal("bob", ev.source.screen_name);
            Assert.Equal(2, ev.source.friends_count);
            Assert.Equal("alice", ev.target.screen_name);
            Assert.Equal("99", ev.target_object.id);
        }

        [Fact]
        public void MessageDate_RoundTripsUnderAGermanCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE formats dates and numbers differently, so created_at must be written back in
            // Twitter's form and read again without error.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                DataContractJsonSerializer json = new DataContractJsonSerializer(typeof(direct_message));
                object read = json.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes("{\"created_at\":\"Wed Aug 27 13:08:45 +0000 2008\"}")));
                MemoryStream written = new MemoryStream();
                json.WriteObject(written, read);
                Assert.Contains("Wed Aug 27 13:08:45", Encoding.UTF8.GetString(written.ToArray()));
                written.Position = 0;
                json.ReadObject(written);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void RateLimitAnswer_TranslatesTheHomeTimelineBucket()
        {
            // The answer keys each bucket by its path, which must map to the home_timeline member;
            // the lookup bucket is present but unchecked.
            string answer = "{\"resources\":{\"statuses\":{\"/statuses/home_timeline\":{\"limit\":15,\"remaining\":12,\"reset\":1403602426},\"/statuses/lookup\":{\"limit\":180,\"remaining\":180,\"reset\":1403602426}}}}";
            rate_limit_details details = TwitterConnection.TranslateJson<rate_limit_details>(answer);
            Assert.Equal(15, details.resources.statuses.home_timeline.limit);
            Assert.Equal(12, details.resources.statuses.home_timeline.remaining);
        }

        [Fact]
        public void OAuthSignature_MatchesOneWorkedOutByHand()
        {
            // Base string: POST&https%3A%2F%2Fapi.twitter.com%2F1.1%2Fstatuses%2Fupdate.json&include_entities%3Dtrue%26oauth_consumer_key...
            // %26status%3DHello%2520Ladies%2520%252B%2520Gentlemen%252C%2520a%2520signed%2520OAuth%2520request%2521
            List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("status", "Hello Ladies + Gentlemen, a signed OAuth request!"),
                new KeyValuePair<string, string>("include_entities", "true"),
                new KeyValuePair<string, string>("oauth_consumer_key", "YOUR_TWITTER_CONSUMER_KEY"),
                new KeyValuePair<string, string>("oauth_nonce", "kYjzVBB8Y0ZFabxSWbWovY3uYSQ2pTgmZeNu2VS4cg"),
                new KeyValuePair<string, string>("oauth_signature_method", "HMAC-SHA1"),
                new KeyValuePair<string, string>("oauth_timestamp", "1318622958"),
                new KeyValuePair<string, string>("oauth_token", "379629081-TrCcUDmFiGpMDrEGElAFRpVFFO2IwXVlP3tqZFKd"),
                new KeyValuePair<string, string>("oauth_version", "1.0"),
            };
            // The parameters are listed with status before include_entities, yet the base string
            // above starts with include_entities, so Sign must sort them. The status is
            // percent-encoded once as a parameter and again inside the base string, which is where
            // %2520 comes from.
            string signature = oAuth.oAuthTwitter.Sign(oAuth.oAuthTwitter.Method.POST, "https://api.twitter.com/1.1/statuses/update.json", parameters, "LswwdoUaIvS8ltyTt5jkRh4J50vUPVVHtR2YPi5kE");
            Assert.Equal("XRrZo21YMka9trWWI69v/8LEHfU=", signature);
        }
    }
}
