/*
 * Holds an unchangeable description of one parameter: name, value type, default, flags and an
 * optional value-list type. The attribute constructor and the two shorter constructors all chain
 * to the five-argument one, which alone checks and stores the values. Values are exposed
 * read-only, and the value list is built from its type only when read.
 */
using System;
using System.Runtime.InteropServices;

namespace dorraNo.Console.IOEngine
{
    /// <summary>
    /// Describes a parameter for creating a connection, container or endpoint.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("1BB6698F-F02A-46E7-81C9-471E39D8DC56")]
    [ComVisible(true)]
    public class ParameterInfo
    {
        private string name;
        private ValueType valueType;
        private object defaultValue;
        private ParameterInfoFlags flags;
        private Type valueListType;

        /// <summary>
        /// The attribute's five properties are read as chain arguments, so a null attribute throws
        /// NullReferenceException before any check runs.
        /// </summary>
        public ParameterInfo(ParameterInfoAttribute attribute)
            : this(attribute.Name, attribute.ValueType, attribute.DefaultValue, attribute.Flags, attribute.ValueListType)
        {
        }

        public ParameterInfo(string name, ValueType valueType, object defaultValue)
            : this(name, valueType, defaultValue, ParameterInfoFlags.None, null)
        {
        }

        public ParameterInfo(string name, ValueType valueType, object defaultValue, ParameterInfoFlags flags)
            : this(name, valueType, defaultValue, flags, null)
        {
        }

        public ParameterInfo(string name, ValueType valueType, object defaultValue, ParameterInfoFlags flags, Type valueListType)
        {
            // An empty name also throws ArgumentNullException, not ArgumentException; defaultValue
            // and valueListType may be null.
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");

            this.name = name;
            this.valueType = valueType;
            this.defaultValue = defaultValue;
            this.flags = flags;
            this.valueListType = valueListType;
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

        public ParameterInfoFlags Flags
        {
            get { return flags; }
        }

        /// <summary>
        /// A new instance of the value-list type on each read, so a list that enumerates devices
        /// is current; null when the parameter has none.
        /// </summary>
        public IValueList ValueList
        {
            get
            {
                if (valueListType == null)
                    return null;
                // Nothing checks valueListType beforehand, so a type without a public
                // parameterless constructor, or one not implementing IValueList, fails here on
                // first read rather than at construction.
                return (IValueList)Activator.CreateInstance(valueListType);
            }
        }
    }
}
