/*
 * Data contract for a direct message whose created_at text is kept as a DateTimeOffset and
 * converted on each access.
 */
using System;
using System.Runtime.Serialization;
using System.Globalization;
using Trowl;

namespace Trowl
{
    [DataContract]
    public class direct_message
    {
        [DataMember]
        public user sender;

        [DataMember]
        public user recipient;

        [DataMember]
        public string text;

        [DataMember]
        public string id;

        /// <summary>
        /// Getter and setter share one invariant-culture format, so a round trip keeps the value to
        /// the second; text not matching it makes ParseExact throw FormatException.
        /// </summary>
        [DataMember]
        public string created_at
        {
            get
            {
                return created_at_dt.ToString("ddd MMM dd HH:mm:ss zzz yyyy", CultureInfo.InvariantCulture);
            }
            set
            {
                created_at_dt = DateTimeOffset.ParseExact(value, "ddd MMM dd HH:mm:ss zzz yyyy", CultureInfo.InvariantCulture);
            }
        }

        public DateTimeOffset created_at_dt;

    }
}
