/*
 * The COM face of one connection profile: the id, name and category it is listed under, the
 * library and type that implement it, and its parameters.
 */
using System.Runtime.InteropServices;

namespace dorraNo.Console.IOEngine
{
    /// <summary>
    /// COM interface of ConnectionInfo.
    /// </summary>
    [Guid("3A32F26E-C9ED-494F-B73F-B4079E5C275F")]
    [ComVisible(true)]
    public interface _ConnectionInfo
    {
        string Id { get; }

        string Name { get; }

        string Category { get; }

        string AssemblyPath { get; }

        string TypeName { get; }

        ParameterInfo[] Parameters { get; }
    }
}
