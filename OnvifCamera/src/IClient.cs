/*
 * Declares the dual (vtable and IDispatch) COM interface for getting a Camera, either through
 * Connect or through CustomConnect with an explicit address, username and password.
 */
using System;
using System.Runtime.InteropServices;

namespace OnvifCamera
{
    [Guid("a7bc722d-1d0d-4176-9802-04f3b5774241")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IClient
    {
        [DispIdAttribute(1)]
        Camera Connect();

        [DispIdAttribute(2)]
        string username { get; set; }

        [DispIdAttribute(3)]
        void setLogSeverity(int severity_);
        [DispIdAttribute(4)]
        Camera CustomConnect(string addr, string username, string password);
    }
}
