/*
 * Defines the connection lifecycle states and the two event-argument types that ConnectionBase
 * raises through StatusChanged and StatusMessage.
 */
using System;

namespace dorraNo.Console.IOEngine
{
    /// <summary>
    /// The life of a connection: Starting until the subclass first reports, Closed after Close.
    /// </summary>
    [System.Runtime.InteropServices.Guid("1271CD81-3911-42D8-91DD-11AE8927D982")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum ConnectionStatus
    {
        /// <summary>
        /// First member with value 0, which is both the enum's default and the status every
        /// ConnectionBase starts in.
        /// </summary>
        Starting,
        Connecting,
        Connected,
        Reconnecting,
        /// <summary>
        /// ConnectionBase.SetStatus accepts any member in any order, including the current one, and
        /// raises StatusChanged each time.
        /// </summary>
        Closed
    }

    public class ConnectionStatusMessageEventArgs : EventArgs
    {
        private string message;

        public ConnectionStatusMessageEventArgs(string message)
        {
            this.message = message;
        }

        public string Message
        {
            get { return message; }
        }
    }

    public class ConnectionStatusChangedEventArgs : EventArgs
    {
        private ConnectionStatus oldStatus;
        private ConnectionStatus newStatus;
        private string message;

        /// <summary>
        /// Sets Message to an empty string rather than null. ConnectionBase.SetStatus without a
        /// message uses this overload.
        /// </summary>
        public ConnectionStatusChangedEventArgs(ConnectionStatus oldStatus, ConnectionStatus newStatus)
        {
            this.oldStatus = oldStatus;
            this.newStatus = newStatus;
            this.message = string.Empty;
        }

        /// <summary>
        /// The message is stored as given, so a null passed here stays null.
        /// </summary>
        public ConnectionStatusChangedEventArgs(ConnectionStatus oldStatus, ConnectionStatus newStatus, string message)
        {
            this.oldStatus = oldStatus;
            this.newStatus = newStatus;
            this.message = message;
        }

        public ConnectionStatus OldStatus
        {
            get { return oldStatus; }
        }

        public ConnectionStatus NewStatus
        {
            get { return newStatus; }
        }

        public string Message
        {
            get { return message; }
        }
    }
}
