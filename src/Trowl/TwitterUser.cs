/*
 * Holds a Twitter screen name and real name, copied from a deserialized user or given directly.
 * Sorting, equality and hashing go by UserName alone, and equality is case-sensitive.
 */
using System;

namespace Trowl
{
    /// <summary>
    /// Class to store a Twitter Username and Real Name.
    /// </summary>
    public class TwitterUser : IComparable
    {
        public string UserName { get; set; }
        public string RealName { get; set; }

        public TwitterUser()
        {
            UserName = RealName = null;
        }

        public TwitterUser(string user, string name)
        {
            UserName = user;
            RealName = name;
        }

        public TwitterUser(Trowl.user sourceUser)
        {
            UserName = sourceUser.screen_name;
            RealName = sourceUser.name;
        }

        /// The override for the default ToString() function
        public override string ToString()
        {
            // A null RealName gives text such as "someone ()".
            return (UserName + " (" + RealName + ")");
        }

        /// IComparable interface implementation.
        public int CompareTo(object obj)
        {
            if (obj is TwitterUser)
            {
                TwitterUser t2 = (TwitterUser)obj;
                // Culture-sensitive comparison; a null UserName here throws
                // NullReferenceException.
                return this.UserName.CompareTo(t2.UserName);
            }
            else
                throw new ArgumentException("Object is not a TwitterUser!");
        }

        // Override to enable comparing strings
        public override bool Equals(object o)
        {
            if (o is TwitterUser)
            {
                try
                {
                    // Reached only for TwitterUser arguments; a null UserName on this side throws,
                    // is caught, and returns false.
                    string name2 = ((TwitterUser)o).UserName;
                    return UserName.Equals(name2);
                }
                catch
                {
                    return false;
                }
            }
            else
                return false;
        }

        public override int GetHashCode()
        {
            // Throws when UserName is null, although Equals returns false in that case.
            return UserName.GetHashCode();
        }

    }
}
