using System;
using System.Runtime.InteropServices;

namespace dorraNo.Console.IOEngine
{
    /// <summary>
    /// The root container of a device or service, with its status and event notifications.
    /// </summary>
    [Guid("90357189-E9FE-498C-80DF-C52D84E707D5")]
    [ComVisible(true)]
    public interface IConnection : IContainer, IDisposable
    {
        ConnectionStatus Status { get; }

        event EventHandler<ConnectionStatusChangedEventArgs> StatusChanged;

        event EventHandler<ConnectionStatusMessageEventArgs> StatusMessage;

        int PollingInterval { get; set; }

        bool SourcesEvents { get; }

        event EventHandler<EventReceivedEventArgs> EventReceived;

        void Close();
    }
}
