using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Trowl.Tests
{
    /// <summary>
    /// Runs window code on its own STA thread, so a dialog left waiting fails the test instead of
    /// hanging the run, and pumps messages until a condition holds.
    /// </summary>
    static class Gui
    {
        public static void Run(Action action, int timeoutMs = 60000)
        {
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            if (!thread.Join(timeoutMs))
                throw new TimeoutException("The window code did not finish; a dialog may be waiting.");
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static bool PumpUntil(Func<bool> condition, int timeoutMs = 20000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        public static T Private<T>(object target, string name)
        {
            Type type = target.GetType();
            while (type != null)
            {
                var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance;
                var field = type.GetField(name, flags);
                if (field != null)
                    return (T)field.GetValue(target);
                var property = type.GetProperty(name, flags);
                if (property != null)
                    return (T)property.GetValue(target);
                type = type.BaseType;
            }
            throw new MissingMemberException(name);
        }

        public static object Call(object target, string name, params object[] args)
        {
            var method = target.GetType().GetMethod(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            try { return method.Invoke(target, args); }
            catch (System.Reflection.TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }
    }
}
