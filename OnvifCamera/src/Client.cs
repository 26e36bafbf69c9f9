using System.Runtime.InteropServices;

namespace OnvifCamera
{
    /// <summary>
    /// Connects cameras for COM callers: to its own address with its own credentials, or to any
    /// other.
    /// </summary>
    [Guid("b114cc6c-755a-4c64-ab8e-dea10d978f87")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IClient))]
    [ComVisible(true)]
    public class Client : IClient
    {
        private int severity = 5;

        public string username { get; set; }

        public string address { get; set; }

        public string password { get; set; }

        public Camera Connect()
        {
            return CustomConnect(address, username, password);
        }

        public Camera CustomConnect(string addr, string username, string password)
        {
            Camera camera = new Camera(addr, username, password);
            camera.setLogSeverity(severity);
            return camera;
        }

        /// <summary>
        /// Applies to the cameras connected from now on.
        /// </summary>
        public void setLogSeverity(int severity_)
        {
            severity = severity_;
        }
    }
}
