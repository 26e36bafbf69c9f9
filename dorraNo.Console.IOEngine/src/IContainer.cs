using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace dorraNo.Console.IOEngine
{
    /// <summary>
    /// A node holding containers and endpoints. .NET callers enumerate either kind, or both
    /// containers first; COM callers use the non-generic enumerator and the string overloads.
    /// </summary>
    [Guid("4D6D5899-0F18-4D1F-BD0B-F88D97A3113D")]
    [ComVisible(true)]
    public interface IContainer : IContainedItem, IEnumerable<IContainedItem>, IEnumerable<IContainer>, IEnumerable<IEndpoint>
    {
        new IEnumerator GetEnumerator();

        IContainedItem this[string id] { get; }

        IContainer GetContainer(string id);

        IEndpoint GetEndpoint(string id);

        bool DynamicContainedContainers { get; }

        bool DynamicContainedEndpoints { get; }

        ParameterInfo[] ContainerParametersCom { get; }

        ParameterInfo[] EndpointParametersCom { get; }

        /// <summary>
        /// The parameters come as a URL query string, e.g. "port=COM1&amp;baud=9600".
        /// </summary>
        IContainer CreateContainer(string parameterString);

        IEndpoint CreateEndpoint(string parameterString);
    }
}
