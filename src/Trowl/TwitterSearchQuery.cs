/*
 * Tracks one search query, the newest result id seen for it, and a time before which it should not
 * run again. CanQuery compares that time with now, while IncreaseDelay, ProcessErrorHeaders and
 * ResetDelay move it later or back to now.
 */
using System;

namespace Trowl
{
    public class TwitterSearchQuery
    {
        private string query;
        private long last_id;
        private int minute_delay;
        private DateTime next_check;

        public string QueryString
        {
            get { return query; }
            set { query = value; }
        }

        public long LastId
        {
            get { return last_id; }
            set { last_id = value; }
        }

        public DateTime NextQueryAt
        {
            get { return next_check; }
            set { next_check = value; }
        }
        
        public TwitterSearchQuery()
        {
            query = "";
            last_id = 0;
            next_check = DateTime.Now;
        }

        public TwitterSearchQuery(string new_query, long new_last_id)
        {
            query = new_query;
            // next_check keeps its default, DateTime.MinValue, so CanQuery returns true at once.
            last_id = new_last_id;
        }

        public bool CanQuery()
        {
            if (next_check.ToLocalTime() <= DateTime.Now)
                return true;
            else
                return false;
        }

        public void IncreaseDelay()
        {
            // Steps through 10, 20 and on up to 60 minutes, then stays there: from the sixth call
            // on, each call sets the next check an hour from now.
            if (minute_delay < 60)
                minute_delay += 10;

            next_check = DateTime.Now.AddMinutes(minute_delay);
        }

        public void ResetDelay()
        {
            minute_delay = 0;
            next_check = DateTime.Now;
        }

        public void ProcessErrorHeaders(System.Net.WebHeaderCollection headers)
        {
            foreach (string header in headers.Keys)
            {
                if (header == "Retry-After")
                {
                    try
                    {
                        // Retry-After is read as whole seconds; a value that is not an integer,
                        // such as an HTTP date, lands in the catch and falls back to
                        // IncreaseDelay.
                        next_check = DateTime.Now.AddSeconds(Convert.ToInt32(headers.Get(header)));
                    }
                    catch
                    {
                        IncreaseDelay();
                    }
                }
            }
        }

        public override string ToString()
        {
            return QueryString;
        }

    }
}
