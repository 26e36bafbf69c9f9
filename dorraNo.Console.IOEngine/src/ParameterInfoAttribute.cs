using System;

namespace dorraNo.Console.IOEngine
{
    /// <summary>
    /// Describes one parameter a connection class takes; ConnectionInfo(Type) reads every one on
    /// the class, in declaration order.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class ParameterInfoAttribute : Attribute
    {
        private string name;
        private ValueType valueType;
        private object defaultValue;

        public ParameterInfoAttribute(string name, ValueType valueType, object defaultValue)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");

            this.name = name;
            this.valueType = valueType;
            this.defaultValue = defaultValue;
        }

        public string Name
        {
            get { return name; }
        }

        public ValueType ValueType
        {
            get { return valueType; }
        }

        public object DefaultValue
        {
            get { return defaultValue; }
        }

        public ParameterInfoFlags Flags { get; set; }

        /// <summary>
        /// An IValueList type with a public parameterless constructor, or null.
        /// </summary>
        public Type ValueListType { get; set; }
    }
}
