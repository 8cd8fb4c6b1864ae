/*
 * Holds one field of a post body, its name, value and kind, with FileName left null unless set
 * afterwards.
 */
using System;
using System.Security.Cryptography;

namespace oAuth
{
    public class PostDataParam
    {
        public string Name;
        public string FileName;
        public string Value;
        public PostDataParamType Type;

        public PostDataParam(string name, string value, PostDataParamType type)
        {
            this.Name = name;
            this.Value = value;
            this.Type = type;
        }
    }
}
