/*
 * Event data that ConnectionBase.ReceivedEvent wraps around an IEvent before raising
 * EventReceived. The event is stored as given, null included.
 */
namespace dorraNo.Console.IOEngine
{

    public class EventReceivedEventArgs : System.EventArgs
    {
        private IEvent receivedEvent;

        #region Constructor

        public EventReceivedEventArgs(IEvent receivedEvent)
        {
            this.receivedEvent = receivedEvent;
        }

        #endregion

        #region Public Properties

        public IEvent ReceivedEvent
        {
            get
            {
                return receivedEvent;
            }
        }

        #endregion
    }
}
