/*
 * Describes connection types so that callers can list them and create them later.
 * ConnectionInfoAttribute puts an id, name and category on a class. ConnectionInfo copies those
 * values, the type's assembly location and full name, and one ParameterInfo for each
 * ParameterInfoAttribute on the class. ConnectionFactory builds these objects during discovery,
 * and AssemblyPath with TypeName is what its CreateConnection needs to create the type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace dorraNo.Console.IOEngine
{
    /// <summary>
    /// Attribute to provide information about available connection profiles in iOEngine libraries.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ConnectionInfoAttribute : Attribute
    {
        private string id;
        private string name;
        private string category;

        /// <summary>
        /// Reflection runs this constructor when the attribute is read, so an empty id, name or
        /// category only fails when GetCustomAttributes is called, for example inside
        /// ConnectionInfo(Type).
        /// </summary>
        public ConnectionInfoAttribute(string id, string name, string category)
        {
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException("id");
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            if (string.IsNullOrEmpty(category)) throw new ArgumentNullException("category");
            
            this.id = id;
            this.name = name;
            this.category = category;
        }

        public string Id
        {
            get { return id; }
        }

        public string Name
        {
            get { return name; }
        }

        public string Category
        {
            get { return category; }
        }
    }


    /// <summary>
    /// COM-visible record of one creatable connection type. The fields are set only in the
    /// constructors. Only the Parameters list can change afterwards, because its property returns
    /// the live list.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("A8B138BA-B3EF-44D6-9992-6E68DA72C453")]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(_ConnectionInfo))]
    public class ConnectionInfo : _ConnectionInfo
    {
        private string id;
        private string name;
        private string category;
        private string assemblyPath;
        private string typeName;
        private List<ParameterInfo> parameters;

        /// <summary>
        /// Lets a provider build an entry by hand. The parameter list starts empty and is filled
        /// through Parameters, and the type is still needed for AssemblyPath and TypeName.
        /// </summary>
        public ConnectionInfo(string id, string name, string category, Type type)
        {
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException("id");
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            if (string.IsNullOrEmpty(category)) throw new ArgumentNullException("category");
            if (type == null) throw new ArgumentNullException("type");

            this.id = id;
            this.name = name;
            this.category = category;
            // Location is the file the assembly was loaded from. CreateConnection loads that file
            // again and looks up TypeName, which is the namespace-qualified FullName.
            this.assemblyPath = type.Assembly.Location;
            this.typeName = type.FullName;
            this.parameters = new List<ParameterInfo>();
        }

        /// <summary>
        /// Builds an entry from the class's own attributes only (inherit false). AllowMultiple is
        /// false on ConnectionInfoAttribute, so index 0 is the only instance. Each
        /// ParameterInfoAttribute adds one ParameterInfo, and a class with none gets an empty list.
        /// </summary>
        public ConnectionInfo(Type type)
        {
            if (!typeof(IConnection).IsAssignableFrom(type))
                throw new ArgumentException("The type parameter does not implement the IConnection interface.", "type");
            if (!type.IsDefined(typeof(ConnectionInfoAttribute), false))
                throw new ArgumentException("The type parameter does not have any ConnectionInfoAttributes.", "type");

            ConnectionInfoAttribute coninfo = (ConnectionInfoAttribute)type.GetCustomAttributes(typeof(ConnectionInfoAttribute), false)[0];
            this.id = coninfo.Id;
            this.name = coninfo.Name;
            this.category = coninfo.Category;
            this.assemblyPath = type.Assembly.Location;
            this.typeName = type.FullName;
            this.parameters = new List<ParameterInfo>();
            foreach (ParameterInfoAttribute parameter in type.GetCustomAttributes(typeof(ParameterInfoAttribute), false))
            {
                this.parameters.Add(new ParameterInfo(parameter));
            }
        }

        public string Id
        {
            get { return id; }
        }

        public string Name
        {
            get { return name; }
        }

        public string Category
        {
            get { return category; }
        }

        public string AssemblyPath
        {
            get { return assemblyPath; }
        }

        public string TypeName
        {
            get { return typeName; }
        }

        public List<ParameterInfo> Parameters
        {
            get { return parameters; }
        }

        /// <summary>
        /// The interface view returns a copy, so changes to the array leave the list as it was.
        /// </summary>
        ParameterInfo[] _ConnectionInfo.Parameters
        {
            get
            {
                return parameters.ToArray();
            }
        }
    }
}
