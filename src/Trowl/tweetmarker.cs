/*
 * Data contracts for a marker response holding one collection record each for timeline and
 * mentions, with id, version and raw-string timestamps.
 */
using System.Runtime.Serialization;

namespace Trowl
{
    [DataContract]
    public class tweetmarker
    {


        [DataMember]
        public collection timeline;

        [DataMember]
        public collection mentions;

    }

    [DataContract]
    public class collection
    {

        [DataMember]
        public long id;

        [DataMember]
        public string updated_at;

        [DataMember]
        public string marked_at;

        [DataMember]
        public int version;
    }
}
