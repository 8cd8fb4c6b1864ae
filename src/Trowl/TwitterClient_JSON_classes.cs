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
}
