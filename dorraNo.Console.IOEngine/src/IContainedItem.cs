using System.Runtime.InteropServices;

namespace dorraNo.Console.IOEngine
{
    /// <summary>
    /// What every node of the tree has: containers and endpoints alike.
    /// </summary>
    [Guid("FC18D433-F28C-4D78-99B3-2EDC81EC0335")]
    [ComVisible(true)]
    public interface IContainedItem
    {
        string ID { get; }

        string Name { get; }

        IOCapabilities Capabilities { get; }
    }
}
