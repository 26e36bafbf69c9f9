using System.Runtime.InteropServices;
using OnvifCamera;

namespace OnvifEvents
{
    /// <summary>
    /// The events client of a camera.
    /// </summary>
    [Guid("bf34b48b-5b3b-48a6-ad4b-3c495c0a0dff")]
    [ComVisible(true)]
    public class Client
    {
        private Camera camera;

        public Client(Camera camera_)
        {
            camera = camera_;
        }
    }
}
