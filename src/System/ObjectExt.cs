/*
 * Gives any object the Monitor lock, pulse and wait calls as extension methods, and gives strings
 * an ordinal case-insensitive contains test.
 */
using System;
using System.Threading;

namespace System
{
    /// <summary>
    /// Extension methods for the *very* basic class of object.
    /// </summary>
    public static class ObjectExt
    {
        public static void Enter(this object obj)
        {
            Monitor.Enter(obj);
        }

        public static void Exit(this object obj)
        {
            Monitor.Exit(obj);
        }

        public static void Notify(this object obj)
        {
            Monitor.Pulse(obj);
        }

        public static void NotifyAll(this object obj)
        {
            Monitor.PulseAll(obj);
        }

        /// <summary>
        /// The caller must already hold the lock through Enter; Wait releases it, blocks until
        /// pulsed, then takes it back before returning.
        /// </summary>
        public static bool Wait(this object obj)
        {
            return Monitor.Wait(obj);
        }

        public static bool Wait(this object obj, int millisecondsTimeout)
        {
            return Monitor.Wait(obj, millisecondsTimeout);
        }

        public static bool ContainsString(this string s1, string s2)
        {
            // Compares ordinally while ignoring case, so the current culture never changes the
            // match.
            return (s1.IndexOf(s2, StringComparison.OrdinalIgnoreCase) >= 0); 
        }
    }
}
