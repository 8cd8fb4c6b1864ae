// Stand-in for Growl's connector library and display (Growl.Connector.GrowlConnector): registers
// applications and shows their notifications in this process (Display.cs) instead of sending them
// to a Growl program. Responses and callbacks are raised on thread-pool threads, never on the
// caller's thread or the UI thread, as they arrive from Growl.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Growl.Connector
{
    public class GrowlConnector
    {
        public delegate void ResponseEventHandler(Response response, object state);

        public delegate void CallbackEventHandler(Response response, CallbackData callbackData, object state);

        public event ResponseEventHandler OKResponse;

        public event ResponseEventHandler ErrorResponse;

        public event CallbackEventHandler NotificationCallback;

        // Application name to its Application and its notification type names.
        private readonly Dictionary<string, KeyValuePair<Application, HashSet<string>>> registered =
            new Dictionary<string, KeyValuePair<Application, HashSet<string>>>();

        private readonly Display display;

        /// <summary>
        /// Call on the UI thread if there is one: notification windows are shown on it.
        /// </summary>
        public GrowlConnector()
        {
            display = new Display();
        }

        /// <summary>
        /// True unless the environment variable GROWL_NOT_RUNNING is set.
        /// </summary>
        public static bool IsGrowlRunningLocally()
        {
            return Environment.GetEnvironmentVariable("GROWL_NOT_RUNNING") == null;
        }

        /// <summary>
        /// Records the application and its notification types, replacing an earlier registration.
        /// </summary>
        public void Register(Application application, NotificationType[] notificationTypes)
        {
            HashSet<string> names = new HashSet<string>();
            foreach (NotificationType type in notificationTypes)
                names.Add(type.Name);
            lock (registered)
                registered[application.Name] = new KeyValuePair<Application, HashSet<string>>(application, names);
        }

        public void Notify(Notification notification)
        {
            Notify(notification, null);
        }

        /// <summary>
        /// Shows the notification and answers OKResponse once it is on screen, or answers
        /// ErrorResponse (201 not running, 401 unknown application, 402 unknown notification type)
        /// and shows nothing. With a callback context, NotificationCallback reports how the
        /// notification went away.
        /// </summary>
        public void Notify(Notification notification, CallbackContext callbackContext)
        {
            if (!IsGrowlRunningLocally())
            {
                RaiseError(201, "Growl is not running");
                return;
            }

            KeyValuePair<Application, HashSet<string>> registration;
            lock (registered)
            {
                if (!registered.TryGetValue(notification.ApplicationName, out registration))
                {
                    RaiseError(401, "Unknown application: " + notification.ApplicationName);
                    return;
                }
                if (!registration.Value.Contains(notification.Name))
                {
                    RaiseError(402, "Unknown notification type: " + notification.Name);
                    return;
                }
            }

            Action<CallbackResult, string> onResult = null;
            if (callbackContext != null)
                onResult = (result, choice) => RaiseCallback(notification, result, choice);
            display.Show(notification, registration.Key.Icon, RaiseOK, onResult);
        }

        private void RaiseOK()
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                ResponseEventHandler handler = OKResponse;
                if (handler != null)
                    handler(new Response("NOTIFY"), null);
            });
        }

        private void RaiseError(int code, string description)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                ResponseEventHandler handler = ErrorResponse;
                if (handler != null)
                    handler(new Response("NOTIFY", code, description), null);
            });
        }

        /// <summary>
        /// choice is the button clicked (REPLY, RETWEET, DMESSAGE) or null; it is given back as the
        /// response's "Response" attribute.
        /// </summary>
        private void RaiseCallback(Notification notification, CallbackResult result, string choice)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                Response response = new Response("NOTIFY");
                if (choice != null)
                    response.CustomTextAttributes.Add("Response", choice);
                CallbackEventHandler handler = NotificationCallback;
                if (handler != null)
                    handler(response, new CallbackData(notification.ID, result), null);
            });
        }
    }
}
