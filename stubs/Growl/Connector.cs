// Stand-in for Growl's connector library and display (Growl.Connector): the data types the
// program builds and receives. GrowlConnector.cs sends them; Display.cs shows them.
using System.Collections.Generic;
using Growl.CoreLibrary;

namespace Growl.Connector
{
    public enum Priority
    {
        /// <summary>
        /// Only Normal is defined in this stub, unlike Growl's Priority, which also has levels
        /// below and above it.
        /// </summary>
        Normal
    }

    public enum CallbackResult
    {
        CLICK,
        CLOSE,
        TIMEDOUT
    }

    /// <summary>
    /// Custom text attributes of a notification or response. Reading a missing key gives null.
    /// </summary>
    public class TextAttributes : Dictionary<string, string>
    {
        public new string this[string key]
        {
            get
            {
                string value;
                return TryGetValue(key, out value) ? value : null;
            }
            set { base[key] = value; }
        }
    }

    public class Application
    {
        public Application(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }

        public Resource Icon { get; set; }
    }

    public class NotificationType
    {
        /// <summary>
        /// displayName is ignored in this stub; Growl's NotificationType keeps it as DisplayName.
        /// </summary>
        public NotificationType(string name, string displayName)
        {
            Name = name;
        }

        internal string Name { get; private set; }
    }

    public class Notification
    {
        public Notification(string applicationName, string notificationName, string id, string title, string text)
            : this(applicationName, notificationName, id, title, text, null, false, Priority.Normal, null)
        {
        }

        /// <summary>
        /// priority and coalescingID are ignored in this stub; Growl's Notification keeps them as
        /// Priority and CoalescingID.
        /// </summary>
        public Notification(string applicationName, string notificationName, string id, string title, string text,
                            Resource icon, bool sticky, Priority priority, string coalescingID)
        {
            ApplicationName = applicationName;
            Name = notificationName;
            ID = id;
            Title = title;
            Text = text;
            Icon = icon;
            Sticky = sticky;
            CustomTextAttributes = new TextAttributes();
        }

        public string ID { get; private set; }

        public string Text { get; private set; }

        public TextAttributes CustomTextAttributes { get; private set; }

        internal string ApplicationName { get; private set; }

        internal string Name { get; private set; }

        internal string Title { get; private set; }

        internal Resource Icon { get; private set; }

        internal bool Sticky { get; private set; }
    }

    /// <summary>
    /// Asks for a callback when the notification is clicked, closed or times out.
    /// </summary>
    public class CallbackContext
    {
        /// <summary>
        /// data and type are ignored in this stub; Growl's CallbackContext keeps them as Data and
        /// Type.
        /// </summary>
        public CallbackContext(string data, string type)
        {
        }
    }

    public class CallbackData
    {
        internal CallbackData(string notificationID, CallbackResult result)
        {
            NotificationID = notificationID;
            Result = result;
        }

        public string NotificationID { get; private set; }

        public CallbackResult Result { get; private set; }
    }

    public class Response
    {
        internal Response(string inResponseTo)
        {
            IsOK = true;
            InResponseTo = inResponseTo;
            CustomTextAttributes = new TextAttributes();
        }

        internal Response(string inResponseTo, int errorCode, string errorDescription)
        {
            IsOK = false;
            InResponseTo = inResponseTo;
            ErrorCode = errorCode;
            ErrorDescription = errorDescription;
            CustomTextAttributes = new TextAttributes();
        }

        public bool IsOK { get; private set; }

        public string InResponseTo { get; private set; }

        public int ErrorCode { get; private set; }

        public string ErrorDescription { get; private set; }

        public TextAttributes CustomTextAttributes { get; private set; }
    }
}
