/*
 * The COM face of ConnectionFactory: list the connection profiles, then create a connection from a
 * library, a type name and a query-style parameter string.
 */
using System.Runtime.InteropServices;

namespace dorraNo.Console.IOEngine
{
    /// <summary>
    /// COM interface of ConnectionFactory.
    /// </summary>
    [Guid("A265537D-CAD3-458B-8E98-895E32BBE4F9")]
    [ComVisible(true)]
    public interface _ConnectionFactory
    {
        ConnectionInfo[] GetConnectionInfos();

        IConnection CreateConnection(string assemblyPath, string typeName, string parameterString);
    }
}
