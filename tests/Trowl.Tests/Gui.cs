/*
 * Gives all tests one UI thread plus helpers that run on it. A control is made on a background STA
 * thread that then runs a message loop; Run posts each action to it, waits with a timeout and
 * rethrows the action's exception on the calling thread. From inside such an action, PumpUntil
 * pumps messages until a condition holds, and OnOpen acts from a timer. Private and Call reach
 * non-public members by reflection. The assembly attribute turns off parallel runs because every
 * test shares the one thread.
 */
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Trowl.Tests
{
    /// <summary>
    /// Runs window code on one long-lived UI thread (Mono's WinForms posts to the thread that first
    /// made a control), so that a dialog left waiting fails the test instead of hanging the run.
    /// </summary>
    static class Gui
    {
        /// <summary>
        /// Built when the class is initialized, which starts the UI thread; every Run posts through
        /// this control.
        /// </summary>
        private static readonly Control ui = StartUiThread();

        private static Control StartUiThread()
        {
            Control control = null;
            using (ManualResetEvent ready = new ManualResetEvent(false))
            {
                // The control's handle is created before ready is set, so BeginInvoke has a handle
                // to post to. Application.Run then keeps the loop alive for the whole process on
                // this background thread.
                Thread thread = new Thread(() =>
                {
                    control = new Control();
                    control.CreateControl();
                    ready.Set();
                    Application.Run();
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                ready.WaitOne();
            }
            return control;
        }

        public static void Run(Action action, int timeoutMs = 60000)
        {
            Exception error = null;
            // The event is left undisposed because after a timeout the action may still be running
            // and set it later.
            ManualResetEvent done = new ManualResetEvent(false);
            ui.BeginInvoke((MethodInvoker)delegate
            {
                try { action(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });
            // On timeout the action keeps going on the UI thread, and later Runs queue behind it;
            // only this call fails.
            if (!done.WaitOne(timeoutMs))
                throw new TimeoutException("The window code did not finish; a dialog may be waiting.");
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static bool PumpUntil(Func<bool> condition, int timeoutMs = 20000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            // Meant to be called inside a Run action. It pumps the UI thread every 20 ms so posted
            // work can run, and returns false once timeoutMs passes with the condition still
            // false.
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// Acts once on the first visible window of the named type that is ready, from a timer, so
        /// it also runs inside a modal dialog's message loop.
        /// </summary>
        public static void OnOpen(string typeName, Action<Form> act, Func<Form, bool> ready = null)
        {
            // The timer keeps ticking until a matching form is found.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    // The Enabled check stops a second matching form from being acted on in the
                    // same tick after act has begun.
                    if (form.GetType().Name == typeName && form.Visible && (ready == null || ready(form)) && timer.Enabled)
                    {
                        timer.Stop();
                        act(form);
                    }
                }
            };
            timer.Start();
        }

        public static T Private<T>(object target, string name)
        {
            Type type = target.GetType();
            // Walks up the base types because an Instance lookup on a derived type does not return
            // private members declared on a base class. Fields are tried before properties at each
            // level.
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
            // Invoke wraps the method's exception, so the inner one is rethrown with its own type.
            // The trailing throw is never reached.
            try { return method.Invoke(target, args); }
            catch (System.Reflection.TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }
    }
}
