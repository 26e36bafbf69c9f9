using System.Runtime.InteropServices;

namespace dorraNo.Console.IOEngine
{
    /// <summary>
    /// An event a connection received from its source; EventReceivedEventArgs carries it.
    /// </summary>
    [Guid("4DBCA80B-BDB9-4226-8E87-49D33021FDDF")]
    [ComVisible(true)]
    public interface IEvent
    {
    }
}
