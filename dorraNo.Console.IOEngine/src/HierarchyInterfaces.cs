/*
 * Provides default behaviour for the container hierarchy and for connections. ContainerBase
 * answers enumeration, lookup by id and creation with empty results or exceptions. Subclasses
 * override the protected enumerators, GetContainer, GetEndpoint and the Create methods to expose
 * real children. ConnectionBase adds a status field and three events with lock-free subscription.
 * Handlers are posted to a SynchronizationContext captured once for the type, or called directly
 * when there is none. Subclasses report through SetStatus, SetStatusMessage and ReceivedEvent, and
 * Close runs on Dispose and from the finalizer.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace dorraNo.Console.IOEngine
{
    /// <summary>
    /// Base for containers in which every member has a working default except the abstract ID and
    /// Name, so a subclass overrides only what it supports.
    /// </summary>
    [System.Runtime.InteropServices.Guid("3C88436F-1E8F-4397-81AF-EFF608484BE6")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public abstract class ContainerBase : IContainer
    {
        #region Public Properties

        public abstract string ID
        {
            get;
        }

        public virtual IOCapabilities Capabilities
        {
            get
            {
                return IOCapabilities.None;
            }
        }

        public abstract string Name
        {
            get;
        }

        #endregion

        #region IContainer Members

        /// <summary>
        /// Yields all child containers first, then all endpoints. The casts go through the explicit
        /// interface implementations below, so overriding the two protected enumerators is enough
        /// to change this sequence. Both default to empty, which gives an empty enumeration.
        /// </summary>
        public virtual IEnumerator<IContainedItem> GetEnumerator()
        {
            foreach (IContainedItem containedItem in (IEnumerable<IContainer>)this)
            {
                yield return containedItem;
            }
            foreach (IContainedItem containedItem in (IEnumerable<IEndpoint>)this)
            {
                yield return containedItem;
            }
            yield break;
        }

        IEnumerator<IContainer> IEnumerable<IContainer>.GetEnumerator()
        {
            return GetContainerEnumerator();
        }
        
        IEnumerator<IEndpoint> IEnumerable<IEndpoint>.GetEnumerator()
        {
            return GetEndpointEnumerator();
        }
        
        /// <summary>
        /// Both non-generic forms return the combined sequence of containers followed by endpoints.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IContainer.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Protected hooks behind the typed enumerations. yield break makes the default an empty
        /// sequence rather than null.
        /// </summary>
        protected virtual IEnumerator<IContainer> GetContainerEnumerator()
        {
            yield break;
        }

        protected virtual IEnumerator<IEndpoint> GetEndpointEnumerator()
        {
            yield break;
        }

        /// <summary>
        /// Searches containers first, then endpoints, so an id present in both resolves to the
        /// container. Only ContainedItemNotFoundException moves the search on to endpoints; any
        /// other exception from GetContainer or GetEndpoint propagates. With neither method
        /// overridden, every id ends in a new ContainedItemNotFoundException.
        /// </summary>
        public virtual IContainedItem this[string id]
        {
            get
            {
                try
                {
                    return GetContainer(id);
                }
                catch (ContainedItemNotFoundException)
                {
                    try
                    {
                        return GetEndpoint(id);
                    }
                    catch (ContainedItemNotFoundException)
                    {
                        throw new ContainedItemNotFoundException();
                    }
                }
            }
        }

        /// <summary>
        /// The indexer treats only ContainedItemNotFoundException as a miss, and a null returned by
        /// an override is passed back to the caller unchanged.
        /// </summary>
        public virtual IContainer GetContainer(string id)
        {
            throw new ContainedItemNotFoundException();
        }

        public virtual IEndpoint GetEndpoint(string id)
        {
            throw new ContainedItemNotFoundException();
        }

        public virtual bool DynamicContainedContainers
        {
            get
            {
                return false;
            }
        }

        public virtual bool DynamicContainedEndpoints
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Each read builds a new empty list, so anything added to the returned list is not kept.
        /// </summary>
        public virtual List<ParameterInfo> ContainerParameters
        {
            get
            {
                return new List<ParameterInfo>();
            }
        }

        public virtual List<ParameterInfo> EndpointParameters
        {
            get
            {
                return new List<ParameterInfo>();
            }
        }

        /// <summary>
        /// By default creation is refused with CantCreateContainedItemException, whose HRESULT is
        /// 0x8004ABE4.
        /// </summary>
        public virtual IContainer CreateContainer(Dictionary<string, string> parameters)
        {
            throw new CantCreateContainedItemException();
        }

        public virtual IEndpoint CreateEndpoint(Dictionary<string, string> parameters)
        {
            throw new CantCreateContainedItemException();
        }

        /// <summary>
        /// Array forms for the IContainer interface, copied from whatever lists the virtual
        /// properties return.
        /// </summary>
        ParameterInfo[] IContainer.ContainerParametersCom
        {
            get
            {
                return ContainerParameters.ToArray();
            }
        }

        ParameterInfo[] IContainer.EndpointParametersCom
        {
            get
            {
                return EndpointParameters.ToArray();
            }
        }

        /// <summary>
        /// Parses a query string such as "name=x&amp;size=10" into {name: "x", size: "10"}, with
        /// values URL-decoded, and then calls the virtual dictionary overload. A key given twice,
        /// as in "a=1&amp;a=2", arrives once with the value "1,2", so Add never meets a duplicate.
        /// A null string makes ParseQueryString throw ArgumentNullException.
        /// </summary>
        IContainer IContainer.CreateContainer(string parameterString)
        {
            System.Collections.Specialized.NameValueCollection parameters = System.Web.HttpUtility.ParseQueryString(parameterString);
            Dictionary<string, string> parameterDictionary = new Dictionary<string, string>();
            foreach (string key in parameters.AllKeys)
            {
                parameterDictionary.Add(key, parameters[key]);
            }
            return CreateContainer(parameterDictionary);
        }

        /// <summary>
        /// Same parsing as CreateContainer(string), ending in the virtual CreateEndpoint.
        /// </summary>
        IEndpoint IContainer.CreateEndpoint(string parameterString)
        {
            System.Collections.Specialized.NameValueCollection parameters = System.Web.HttpUtility.ParseQueryString(parameterString);
            Dictionary<string, string> parameterDictionary = new Dictionary<string, string>();
            foreach (string key in parameters.AllKeys)
            {
                parameterDictionary.Add(key, parameters[key]);
            }
            return CreateEndpoint(parameterDictionary);
        }

        #endregion
    }

    /// <summary>
    /// Base for connections: a container that also tracks a status, raises three events and calls
    /// Close on disposal or finalization.
    /// </summary>
    [System.Runtime.InteropServices.Guid("98ABF09F-0F9A-4824-A61A-4D04EF48956E")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public abstract class ConnectionBase : ContainerBase, IConnection
    {
        #region Public Properties

        /// <summary>
        /// The object's hash code as decimal text, for example 46104728 becomes "46104728". It is
        /// the default object hash code unless a subclass overrides ID or GetHashCode.
        /// </summary>
        public override string ID
        {
            get
            {
                return this.GetHashCode().ToString();
            }
        }

        public override IOCapabilities Capabilities
        {
            get
            {
                return IOCapabilities.None;
            }
        }

        public abstract override string Name
        {
            get;
        }

        #endregion

        #region IConnection Status Members

        /// <summary>
        /// Captured once, when the type's static fields are initialized, on whichever thread
        /// triggers that, and shared by all connections. If that thread had no context, the field
        /// stays null and handlers run on the thread that reports.
        /// </summary>
        internal static System.Threading.SynchronizationContext EventContext =
            System.Threading.SynchronizationContext.Current;

        /// <summary>
        /// Every connection starts in Starting, and only SetStatus changes this field.
        /// </summary>
        private ConnectionStatus status = ConnectionStatus.Starting;

        public virtual ConnectionStatus Status
        {
            get
            {
                return this.status;
            }
        }

        /// <summary>
        /// Stores the new value before raising the event. When dispatch is posted, a handler can
        /// run after later changes, so the args' OldStatus and NewStatus describe this transition
        /// while Status may already hold a newer value.
        /// </summary>
        protected void SetStatus(ConnectionStatus newStatus)
        {
            ConnectionStatus oldStatus = this.status;
            this.status = newStatus;
            this.OnStatusChanged(new ConnectionStatusChangedEventArgs(oldStatus, this.status));
        }

        /// <summary>
        /// Same as the overload above, with message passed on in the event args.
        /// </summary>
        protected void SetStatus(ConnectionStatus newStatus, string message)
        {
            ConnectionStatus oldStatus = this.status;
            this.status = newStatus;
            this.OnStatusChanged(new ConnectionStatusChangedEventArgs(oldStatus, this.status, message));
        }

        /// <summary>
        /// Backing delegate for StatusChanged; null means there are no subscribers.
        /// </summary>
        private EventHandler<ConnectionStatusChangedEventArgs> statusChangedDelegate;
        public event EventHandler<ConnectionStatusChangedEventArgs> StatusChanged
        {
            // Reads the delegate, combines it with the new handler, and swaps only if no other
            // thread replaced it in the meantime. After a lost race the loop retries with the
            // fresh value, so concurrent subscriptions are not dropped.
            add
            {
                EventHandler<ConnectionStatusChangedEventArgs> oldHandler;
                EventHandler<ConnectionStatusChangedEventArgs> newHandler;
                do
                {
                    oldHandler = this.statusChangedDelegate;
                    newHandler = (EventHandler<ConnectionStatusChangedEventArgs>)System.Delegate.Combine(oldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange<EventHandler<ConnectionStatusChangedEventArgs>>(
                        ref this.statusChangedDelegate, newHandler, oldHandler) != oldHandler);
            }
            // Removal uses the same compare-and-swap retry. Removing a handler that was never
            // added leaves the delegate unchanged.
            remove
            {
                EventHandler<ConnectionStatusChangedEventArgs> oldHandler;
                EventHandler<ConnectionStatusChangedEventArgs> newHandler;
                do
                {
                    oldHandler = this.statusChangedDelegate;
                    newHandler = (EventHandler<ConnectionStatusChangedEventArgs>)System.Delegate.Remove(oldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange<EventHandler<ConnectionStatusChangedEventArgs>>(
                        ref this.statusChangedDelegate, newHandler, oldHandler) != oldHandler);
            }
        }

        /// <summary>
        /// Post queues the call on the captured context and returns without waiting, so SetStatus
        /// does not block on handlers. Exceptions thrown by Post itself are traced, not rethrown.
        /// </summary>
        protected virtual void OnStatusChanged(ConnectionStatusChangedEventArgs eventArgs)
        {
            try
            {
                if (EventContext != null)
                {
                    EventContext.Post(new System.Threading.SendOrPostCallback(this.OnStatusChangedInternal), eventArgs);
                }
                else
                {
                    this.OnStatusChangedInternal(eventArgs);
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Exception raising the StatusChanged internal event:\r\n" +
                    ex.ToString());
            }
        }

        /// <summary>
        /// Handler exceptions are traced and swallowed. A throwing subscriber stops the later ones
        /// in the invocation list for that raise, but the exception never reaches the reporting
        /// thread.
        /// </summary>
        private void OnStatusChangedInternal(object eventArgs)
        {
            try
            {
                if (this.statusChangedDelegate != null)
                {
                    this.statusChangedDelegate(this, (ConnectionStatusChangedEventArgs)eventArgs);
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Exception raising the StatusChanged event:\r\n" +
                    ex.ToString());
            }
        }

        /// <summary>
        /// Raises StatusMessage and leaves Status unchanged.
        /// </summary>
        protected void SetStatusMessage(string message)
        {
            this.OnStatusMessage(new ConnectionStatusMessageEventArgs(message));
        }

        private EventHandler<ConnectionStatusMessageEventArgs> statusMessageDelegate;
        public event EventHandler<ConnectionStatusMessageEventArgs> StatusMessage
        {
            add
            {
                EventHandler<ConnectionStatusMessageEventArgs> oldHandler;
                EventHandler<ConnectionStatusMessageEventArgs> newHandler;
                do
                {
                    oldHandler = this.statusMessageDelegate;
                    newHandler = (EventHandler<ConnectionStatusMessageEventArgs>)System.Delegate.Combine(oldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange<EventHandler<ConnectionStatusMessageEventArgs>>(
                        ref this.statusMessageDelegate, newHandler, oldHandler) != oldHandler);
            }
            remove
            {
                EventHandler<ConnectionStatusMessageEventArgs> oldHandler;
                EventHandler<ConnectionStatusMessageEventArgs> newHandler;
                do
                {
                    oldHandler = this.statusMessageDelegate;
                    newHandler = (EventHandler<ConnectionStatusMessageEventArgs>)System.Delegate.Remove(oldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange<EventHandler<ConnectionStatusMessageEventArgs>>(
                        ref this.statusMessageDelegate, newHandler, oldHandler) != oldHandler);
            }
        }

        /// <summary>
        /// Dispatch mirrors OnStatusChanged: posted when a context was captured, run directly
        /// otherwise, and failures are traced.
        /// </summary>
        protected virtual void OnStatusMessage(ConnectionStatusMessageEventArgs eventArgs)
        {
            try
            {
                if (EventContext != null)
                {
                    EventContext.Post(new System.Threading.SendOrPostCallback(this.OnStatusMessageInternal), eventArgs);
                }
                else
                {
                    this.OnStatusMessageInternal(eventArgs);
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Exception raising the StatusMessage internal event:\r\n" +
                    ex.ToString());
            }
        }

        private void OnStatusMessageInternal(object eventArgs)
        {
            try
            {
                if (this.statusMessageDelegate != null)
                {
                    this.statusMessageDelegate(this, (ConnectionStatusMessageEventArgs)eventArgs);
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Exception raising the StatusMessage event:\r\n" +
                    ex.ToString());
            }
        }

        #endregion
        #region IConnection Events and Controls Members

        /// <summary>
        /// The base getter returns 0 and the setter discards its value, so a read after a set still
        /// gives 0 unless both accessors are overridden.
        /// </summary>
        public virtual int PollingInterval
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        public virtual bool SourcesEvents
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Wraps receivedEvent in event args and dispatches it the same way as the status events.
        /// </summary>
        protected void ReceivedEvent(IEvent receivedEvent)
        {
            this.OnEventReceived(new EventReceivedEventArgs(receivedEvent));
        }

        private EventHandler<EventReceivedEventArgs> eventReceivedDelegate;
        public event EventHandler<EventReceivedEventArgs> EventReceived
        {
            // Implemented using a lock-free thread-safe pattern, see section 19.11.2.1 of 
            // "CLR via C#, Second Edition by Jeffrey Richter"
            add
            {
                EventHandler<EventReceivedEventArgs> oldHandler;
                EventHandler<EventReceivedEventArgs> newHandler;
                do
                {
                    oldHandler = this.eventReceivedDelegate;
                    newHandler = (EventHandler<EventReceivedEventArgs>)System.Delegate.Combine(oldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange<EventHandler<EventReceivedEventArgs>>(
                        ref this.eventReceivedDelegate, newHandler, oldHandler) != oldHandler);
            }
            remove
            {
                EventHandler<EventReceivedEventArgs> oldHandler;
                EventHandler<EventReceivedEventArgs> newHandler;
                do
                {
                    oldHandler = this.eventReceivedDelegate;
                    newHandler = (EventHandler<EventReceivedEventArgs>)System.Delegate.Remove(oldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange<EventHandler<EventReceivedEventArgs>>(
                        ref this.eventReceivedDelegate, newHandler, oldHandler) != oldHandler);
            }
        }

        /// <summary>
        /// Same dispatch as OnStatusChanged: posted to the captured context when there is one,
        /// otherwise run on the caller's thread.
        /// </summary>
        protected virtual void OnEventReceived(EventReceivedEventArgs eventArgs)
        {
            try
            {
                if (EventContext != null)
                {
                    EventContext.Post(new System.Threading.SendOrPostCallback(this.OnEventReceivedInternal), eventArgs);
                }
                else
                {
                    this.OnEventReceivedInternal(eventArgs);
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Exception raising the EventReceived internal event:\r\n" +
                    ex.ToString());
            }
        }

        /// <summary>
        /// Handler exceptions are traced and swallowed, as with the status events.
        /// </summary>
        private void OnEventReceivedInternal(object eventArgs)
        {
            try
            {
                if (this.eventReceivedDelegate != null)
                {
                    this.eventReceivedDelegate(this, (EventReceivedEventArgs)eventArgs);
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Exception raising the EventReceived event:\r\n" +
                    ex.ToString());
            }
        }

        /// <summary>
        /// Empty by default. An override runs on Dispose and again when the finalizer runs, the
        /// second time on the finalizer thread, so it has to tolerate repeated calls.
        /// </summary>
        public virtual void Close()
        {
        }

        void IDisposable.Dispose()
        {
            this.Close();
        }

        ~ConnectionBase()
        {
            this.Close();
        }

        #endregion
    }
}
