using System.Runtime.InteropServices;

namespace dorraNo.Console.IOEngine
{
    /// <summary>
    /// Base for endpoints. Writing Value goes through SetValue, whose base stores the value that
    /// Value reads; a subclass overrides SetValue to pass the write on to its device first.
    /// </summary>
    [Guid("1CDEAF17-73F1-469F-B536-627F70F0F2E7")]
    [ComVisible(true)]
    public abstract class EndpointBase : IEndpoint
    {
        private object value;

        public abstract string ID
        {
            get;
        }

        public abstract string Name
        {
            get;
        }

        public virtual IOCapabilities Capabilities
        {
            get { return IOCapabilities.None; }
        }

        public object Value
        {
            get { return this.value; }
            set { SetValue(value); }
        }

        protected virtual void SetValue(object value)
        {
            this.value = value;
        }

        public abstract bool ReadOnly
        {
            get;
        }

        public abstract ValueType ValueType
        {
            get;
        }

        /// <summary>
        /// None by default: any value of the endpoint's type will do.
        /// </summary>
        public virtual IValueList ValueList
        {
            get { return null; }
        }

        public virtual ValueListItem DefaultValue
        {
            get { return null; }
        }
    }
}
