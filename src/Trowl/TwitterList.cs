/*
 * Models a Twitter list by its id, names, description, owning account and newest tweet id, built
 * empty, from separate values, or from a deserialized list object. Ordering, equality and hashing
 * go by FullName alone, so two lists with the same full name count as one in sorted collections
 * and hash sets.
 */
using System;

namespace Trowl
{
    /// <summary>
    /// Implements an instance of a Twitter List from the Twitter API.
    /// </summary>
    public class TwitterList : IComparable
    {
        public long   Id          { get; set; }
        public string Name        { get; set; }
        public string FullName    { get; set; }
        public string Description { get; set; }
        public string Account     { get; set; }
        public long   LastTweetId { get; set; }

        public TwitterList()
        {
            Id = LastTweetId = 0;
            Name = FullName = Description = Account = null;
        }

        public TwitterList(long newId, string newName, string newFullName, string newDescr, string newAccount, long newLastTweetId)
        {
            this.Id = newId;
            this.Name = newName;
            this.FullName = newFullName;
            this.Description = newDescr;
            this.Account = newAccount;
            this.LastTweetId = newLastTweetId;
        }

        /// <summary>
        /// Copies the list object's fields, takes the owner's screen name as Account and starts
        /// LastTweetId at 0; a null user throws NullReferenceException.
        /// </summary>
        public TwitterList(list l)
        {
            this.Id = l.id;
            this.Name = l.name;
            this.FullName = l.full_name;
            this.Description = l.description;
            this.Account = l.user.screen_name;
            this.LastTweetId = 0;
        }

        /// The override for the default ToString() function
        public override string ToString()
        {
            string retval = FullName;

            // A null Description also passes this test, giving text such as "owner/news (news: )".
            if (Description != string.Empty)
                retval += " (" + Name + ": " + Description + ")";

            return retval;
        }

        /// IComparable interface implementation.
        public int CompareTo(object obj)
        {
            if (obj is TwitterList)
            {
                TwitterList t2 = (TwitterList)obj;
                // Uses the current culture's string ordering; a null FullName on this side throws
                // NullReferenceException.
                return this.FullName.CompareTo(t2.FullName);
            }
            else
                throw new ArgumentException("Object is not a TwitterList!");
        }

        // Override to enable comparing strings
        public override bool Equals(object o)
        {
            // A null or non-TwitterList argument, or a null FullName here, throws inside the try
            // and yields false; the match is case-sensitive.
            try
            {
                string fullname2 = ((TwitterList)o).FullName;
                return FullName.Equals(fullname2);
            }
            catch
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Throws when FullName is null, where Equals returns false instead.
            return FullName.GetHashCode();
        }

    }
}
