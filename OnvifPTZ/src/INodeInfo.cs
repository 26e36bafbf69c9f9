/*
 * Exposes a PTZ node's read-only name and token to COM clients through a dual interface.
 */
using System.Runtime.InteropServices;

namespace OnvifPTZ
{
    /// <summary>
    /// COM interface of NodeInfo.
    /// </summary>
    [Guid("123908f8-a542-4f63-a8b5-2dd816070549")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface INodeInfo
    {
        string Name { get; }

        string Token { get; }
    }
}
