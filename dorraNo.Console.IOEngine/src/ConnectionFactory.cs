/*
 * Finds connection types in libraries listed as string values under
 * HKLM\SOFTWARE\dorraNo\IOEngineLibs, and creates connections from them by reflection.
 * GetConnectionInfos reads each listed path, loads the assembly and collects ConnectionInfo
 * entries, either from provider classes or from classes marked with ConnectionInfoAttribute.
 * CreateConnection takes an assembly path, or the name of a registry value whose data is a path,
 * plus a type name and a parameter dictionary, and calls that type's constructor with the
 * dictionary. The string overload first parses a query-style string into that dictionary. Nothing
 * is cached, so each call reads the registry again.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Web;
using System.Collections.Specialized;

namespace dorraNo.Console.IOEngine
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("6EC3CA1D-E740-424C-90E5-56957E3F9EC6")]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(_ConnectionFactory))]
    public class ConnectionFactory : _ConnectionFactory
    {
        #region Connection Info

        /// <summary>
        /// Builds a new list on every call, and a missing registry key gives an empty list. A
        /// library that fails to load or enumerate is traced and skipped, and the remaining
        /// libraries are still read.
        /// </summary>
        public static List<ConnectionInfo> GetConnectionInfos()
        {
            List<ConnectionInfo> connectionInfos = new List<dorraNo.Console.IOEngine.ConnectionInfo>();

            RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\dorraNo\IOEngineLibs");
            if (baseKey != null)
            {
                foreach (string name in baseKey.GetValueNames())
                {
                    // Values whose data is not a string, such as a DWORD, become null through the
                    // as cast and are skipped, and so are empty strings.
                    string path = baseKey.GetValue(name) as string;
                    if (!string.IsNullOrEmpty(path))
                    {
                        try
                        {
                            Assembly assembly = Assembly.LoadFrom(path);
                            // AddRange runs the lazy iterator inside this try, so exceptions from
                            // GetTypes, provider construction or ConnectionInfo validation reach
                            // the catch below. Entries yielded before the failure stay in the
                            // list.
                            connectionInfos.AddRange(GetAssemblyConnectionInfo(assembly));
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine("Exception reading connection info from " +
                                name + ", " + path + ":\r\n" + ex.ToString());
                        }
                    }
                }
                baseKey.Close();
            }

            return connectionInfos;
        }

        /// <summary>
        /// Yields entries for one assembly lazily, one type at a time. A class that matches both
        /// checks yields its provider's entries and then one entry built from its attribute.
        /// Provider classes need a public parameterless constructor for Activator.CreateInstance.
        /// IsDefined with inherit false ignores an attribute that sits only on a base class.
        /// </summary>
        private static IEnumerable<ConnectionInfo> GetAssemblyConnectionInfo(Assembly assembly)
        {
            Type[] types = assembly.GetTypes();
            foreach (Type type in types)
            {
                if (type.IsClass && typeof(IConnectionInfoProvider).IsAssignableFrom(type))
                {
                    IConnectionInfoProvider connInfoGen = (IConnectionInfoProvider)Activator.CreateInstance(type);
                    foreach (ConnectionInfo connectionInfo in connInfoGen)
                    {
                        yield return connectionInfo;
                    }
                }
                if (type.IsClass && type.IsDefined(typeof(ConnectionInfoAttribute), false))
                {
                    // ConnectionInfo(Type) throws ArgumentException if the marked class does not
                    // implement IConnection, and that ends this iterator for the types not yet
                    // visited.
                    yield return new ConnectionInfo(type);
                }
            }
        }

        /// <summary>
        /// Array form of the static list for the _ConnectionFactory interface, so each call also
        /// scans the registry again.
        /// </summary>
        ConnectionInfo[] _ConnectionFactory.GetConnectionInfos()
        {
            return GetConnectionInfos().ToArray();
        }

        #endregion

        /// <summary>
        /// Every exception, the argument checks included, is written to Trace and then rethrown.
        /// The target type needs a constructor whose single argument is the parameter dictionary.
        /// </summary>
        public static IConnection CreateConnection(string assemblyPath, string typeName,
            Dictionary<string, string> parameters)
        {
            try
            {
                // Empty strings are rejected with ArgumentNullException, just like null.
                if (string.IsNullOrEmpty(assemblyPath)) throw new ArgumentNullException("assemblyPath");
                if (string.IsNullOrEmpty(typeName)) throw new ArgumentNullException("typeName");
                if (parameters == null) throw new ArgumentNullException("parameters");

                // A value that is not an existing file is looked up as a value name under the same
                // registry key that GetConnectionInfos reads, and its path data replaces it. If
                // nothing is found, the original string goes to LoadFrom, which then throws.
                if (!System.IO.File.Exists(assemblyPath))
                {
                    RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\dorraNo\IOEngineLibs");
                    if (baseKey != null)
                    {
                        string path = baseKey.GetValue(assemblyPath) as string;
                        baseKey.Close();
                        if (!string.IsNullOrEmpty(path))
                        {
                            assemblyPath = path;
                        }
                    }
                }

                Assembly asm = Assembly.LoadFrom(assemblyPath);
                if (asm == null) throw new Exception("LoadFile returned null.");

                try
                {
                    // The type name is matched ignoring case, and the cast throws
                    // InvalidCastException if the created object is not an IConnection.
                    IConnection conn = (IConnection)asm.CreateInstance(typeName,
                        true, System.Reflection.BindingFlags.CreateInstance, null,
                        new object[] { parameters }, null, null);

                    // CreateInstance returns null when the assembly has no type with this name.
                    if (conn == null) throw new Exception("CreateInstance("
                        + typeName + ") returned null.");

                    return conn;
                }
                catch (System.Reflection.TargetInvocationException tiex)
                {
                    // An exception thrown by the constructor arrives wrapped in
                    // TargetInvocationException. Rethrowing the inner exception lets both the
                    // caller and the trace below see the constructor's own error.
                    if (tiex.InnerException != null)
                    {
                        throw tiex.InnerException;
                    }
                    throw;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Exception inside CreateConnection:\r\n" +
                        ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Parses the query string, for example "host=a%20b&amp;port=80" becomes {host: "a b",
        /// port: "80"}. A repeated key such as "p=1&amp;p=2" arrives once with the joined value
        /// "1,2", so Add never meets a duplicate. A null string makes ParseQueryString throw
        /// ArgumentNullException, and this overload's own argument checks are not traced.
        /// </summary>
        public IConnection CreateConnection(string assemblyPath, string typeName, string parameterString)
        {
            if (string.IsNullOrEmpty(assemblyPath)) throw new ArgumentNullException("assemblyPath");
            if (string.IsNullOrEmpty(typeName)) throw new ArgumentNullException("typeName");
        
            NameValueCollection parameters = HttpUtility.ParseQueryString(parameterString);
            Dictionary<string, string> parameterDictionary = new Dictionary<string, string>();
            foreach (string key in parameters.AllKeys)
            {
                parameterDictionary.Add(key, parameters[key]);
            }
            return CreateConnection(assemblyPath, typeName, parameterDictionary);
        }
    }
}
