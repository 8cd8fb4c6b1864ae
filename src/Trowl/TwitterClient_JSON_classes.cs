using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Trowl
{
    /// <summary>
    /// A member missing from the JSON is left null.
    /// </summary>
    [DataContract]
    internal class json_message
    {
        [DataMember]
        public direct_message direct_message;
        [DataMember]
        public delete_message delete;
    }

    [DataContract]
    internal class delete_message
    {
        [DataMember]
        public status status;
    }

    /// <summary>
    /// The first line of the user stream: the ids of everyone the account follows.
    /// </summary>
    [DataContract]
    internal class json_friendlist
    {
        [DataMember]
        public List<long> friends;
    }

    /// <summary>
    /// A stream event such as "follow" or "favorite"; the JSON member "event" is a C# keyword, so
    /// it is read into eventName.
    /// </summary>
    [DataContract]
    public class json_event
    {
        [DataMember(Name = "event")]
        public string eventName;
        [DataMember]
        public user source;
        [DataMember]
        public user target;
        [DataMember]
        public status target_object;
        [DataMember]
        public string created_at;
    }
}
