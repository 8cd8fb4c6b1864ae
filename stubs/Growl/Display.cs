// Stand-in for Growl's connector library and display: the display. Notifications are shown as
// small windows (NotificationWindow.cs) in the bottom-right corner of the screen, stacking upward,
// and each shown notification is printed as one line on standard output:
// "Growl<TAB>type<TAB>id<TAB>title<TAB>text", newlines and tabs flattened to spaces.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Growl.CoreLibrary;

namespace Growl.Connector
{
    internal class Display
    {
        private const int Margin = 8;

        // Runs an action on the UI thread.
        private readonly Action<Action> post;

        // Windows on screen, oldest first; used on the UI thread only.
        private readonly List<NotificationWindow> windows = new List<NotificationWindow>();

        /// <summary>
        /// Uses the calling thread's WinForms message loop, or starts a UI thread of its own when
        /// the caller has none.
        /// </summary>
        internal Display()
        {
            SynchronizationContext context = SynchronizationContext.Current;
            if (context is WindowsFormsSynchronizationContext)
            {
                post = action => context.Post(state => action(), null);
                return;
            }

            Control host = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                host = new Control();
                IntPtr handle = host.Handle;
                ready.Set();
                System.Windows.Forms.Application.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            post = action => host.BeginInvoke(action);
        }

        /// <summary>
        /// Loads the icon (the notification's, else the application's) off the UI thread, then
        /// shows the window on the UI thread and calls shown. result, when given, is called on the
        /// UI thread with how the window went away and the button clicked (or null).
        /// </summary>
        internal void Show(Notification notification, Resource applicationIcon, Action shown, Action<CallbackResult, string> result)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                Image icon = null;
                if (notification.Icon != null)
                    icon = notification.Icon.Load();
                if (icon == null && applicationIcon != null)
                    icon = applicationIcon.Load();

                post(() =>
                {
                    NotificationWindow window = new NotificationWindow(notification, icon);
                    window.Finished += (choice, how) =>
                    {
                        windows.Remove(window);
                        Restack();
                        if (result != null)
                            result(how, choice);
                    };
                    windows.Add(window);
                    Restack();
                    window.ShowInactive();
                    Console.WriteLine(string.Join("\t", "Growl", Flatten(notification.Name), Flatten(notification.ID),
                                                  Flatten(notification.Title), Flatten(notification.Text)));
                    shown();
                });
            });
        }

        private void Restack()
        {
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            int bottom = area.Bottom - Margin;
            foreach (NotificationWindow window in windows)
            {
                window.Location = new Point(area.Right - Margin - window.Width, bottom - window.Height);
                bottom -= window.Height + Margin;
            }
        }

        private static string Flatten(string text)
        {
            if (text == null)
                return "";
            return text.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ');
        }
    }
}
