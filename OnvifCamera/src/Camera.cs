/*
 * Wraps one ONVIF device. The constructor normalizes the address and builds the binding, and then
 * SetAuthentication. SetAuthentication makes a device client that carries a UsernameToken
 * behaviour and calls setInformation. setInformation reads the device information and host name,
 * then setServices fills the media and PTZ addresses, falling back to setCapabilities when
 * GetServices faults. The status becomes Connected only when all of that succeeds. A fault or a
 * security rejection puts it back to needing authentication. The media, PTZ and events clients are
 * handed this camera object, which holds the binding, behaviour and addresses as public members.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using OnvifCamera.OnvifDeviceManager;

namespace OnvifCamera
{
    /// <summary>
    /// One ONVIF device: its information, and the media and PTZ service addresses the clients it
    /// makes connect to. The address is the device service's URL, or "host:port".
    /// </summary>
    [Guid("c1226067-46fa-432a-a796-e78d048cf720")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(ICamera))]
    [ComVisible(true)]
    public class Camera : ICamera
    {
        /// <summary>
        /// Compared exactly with each Service.Namespace from GetServices, so any other namespace
        /// string, including another version's, is not picked up.
        /// </summary>
        private const string MediaNamespace = "http://www.onvif.org/ver10/media/wsdl";
        private const string PTZNamespace = "http://www.onvif.org/ver20/ptz/wsdl";

        private string address;
        private string username;
        private string hostname;
        private string manufacturer_;
        private string model_;
        private string firmwareVersion;
        private string hardwareId_;
        /// <summary>
        /// Starts as needing authentication and only setInformation changes it, so a camera whose
        /// first read failed reports that state.
        /// </summary>
        private CameraStatus cameraStatus_ = CameraStatus.AuthenticationRequired;
        private string ptzXAddr;
        /// <summary>
        /// Replaced on every SetAuthentication together with authBehaviour, so it always carries
        /// the latest credentials.
        /// </summary>
        private DeviceClient device;

        /// <summary>
        /// What the media and PTZ clients connect with.
        /// </summary>
        public Binding clientBinding;
        public IEndpointBehavior authBehaviour;
        /// <summary>
        /// Stays null when the device lists no media service, and keeps its old value on a later
        /// read that lists none.
        /// </summary>
        public EndpointAddress mediaAddr;

        public Loging.Writer loger { get; set; }

        public Camera(string address_, string username_, string password_)
        {
            loger = new Loging.Writer("OnvifCamera");
            // Any string containing "://" is kept whole. Otherwise it is taken as host or
            // host:port and gets the http scheme and the device service path, so "cam:8080"
            // becomes that path on port 8080.
            address = address_.Contains("://") ? address_ : "http://" + address_ + "/onvif/device_service";
            // The binding itself adds no transport or message security; credentials travel only in
            // the UsernameToken header that authBehaviour adds.
            clientBinding = new WSHttpBindingNoKeepAlive(SecurityMode.None);
            // Runs last because it needs address and clientBinding set above. A refused login
            // leaves the camera constructed but needing authentication rather than throwing.
            SetAuthentication(username_, password_);
        }

        /// <summary>
        /// Reads the device again with new credentials.
        /// </summary>
        public bool SetAuthentication(string username_, string password_)
        {
            username = username_;
            authBehaviour = new UsernameTokenBehaviour(username_, password_);
            // A fresh device client is built so that its endpoint carries only the new behaviour;
            // the field no longer refers to the previous one.
            device = new DeviceClient(clientBinding, new EndpointAddress(address));
            device.Endpoint.Behaviors.Add(authBehaviour);
            // True only when the device accepted the credentials and every read, including the
            // service addresses, succeeded.
            return setInformation();
        }

        /// <summary>
        /// Reads the device's information, host name and service addresses. A device that refuses
        /// the credentials leaves the camera needing authentication.
        /// </summary>
        public bool setInformation()
        {
            try
            {
                manufacturer_ = device.GetDeviceInformation(out model_, out firmwareVersion, out string serialNumber, out hardwareId_);
                hostname = device.GetHostname().Name;
                // Runs before the status becomes Connected, so a fault from the capabilities
                // fallback reaches the catch below and counts as a refusal.
                setServices();
                cameraStatus_ = CameraStatus.Connected;
                loger.toFile("Connected to " + address, "102", "", 3);
                return true;
            }
            catch (Exception ex) when (ex is FaultException || ex is MessageSecurityException)
            {
                loger.toFile("Device refused " + username + ": " + ex.Message, "102", "", 2);
                cameraStatus_ = CameraStatus.AuthenticationRequired;
                return false;
            }
        }

        /// <summary>
        /// Takes the media and PTZ addresses from the device's services, or from its capabilities
        /// when it does not list services.
        /// </summary>
        public void setServices()
        {
            Service[] services;
            try
            {
                // Any fault, whatever its reason, switches to reading capabilities instead.
                services = device.GetServices(false);
            }
            catch (FaultException ex)
            {
                loger.toFile("GetServices failed, reading capabilities: " + ex.Message, "102", "", 3);
                setCapabilities();
                return;
            }
            // Services other than media and PTZ are ignored; if a namespace appears twice, the
            // last entry wins.
            foreach (Service service in services)
            {
                if (service.Namespace == MediaNamespace)
                    mediaAddr = new EndpointAddress(service.XAddr);
                else if (service.Namespace == PTZNamespace)
                    ptzXAddr = service.XAddr;
            }
        }

        public void setCapabilities()
        {
            // A Media or PTZ section left null by the device leaves the matching address
            // unchanged.
            Capabilities capabilities = device.GetCapabilities(new CapabilityCategory[] { CapabilityCategory.All });
            if (capabilities.Media != null)
                mediaAddr = new EndpointAddress(capabilities.Media.XAddr);
            if (capabilities.PTZ != null)
                ptzXAddr = capabilities.PTZ.XAddr;
        }

        public string status
        {
            // Every state other than Connected maps to the same text.
            get { return cameraStatus_ == CameraStatus.Connected ? "Connected" : "Authentication required"; }
        }

        public CameraStatus cameraStatus
        {
            get { return cameraStatus_; }
        }

        public string hardwareId
        {
            get { return hardwareId_; }
        }

        public bool passwordProtected
        {
            // True whenever a non-empty user name was given, whether or not the device accepted
            // it.
            get { return !string.IsNullOrEmpty(username); }
        }

        public string model
        {
            get { return model_; }
            // The setter overrides the device's model until the next setInformation reads it
            // again.
            set { model_ = value; }
        }

        public string gethostname()
        {
            return hostname;
        }

        /// <summary>
        /// The device's host name.
        /// </summary>
        public string name
        {
            get { return hostname; }
        }

        /// <summary>
        /// The device's firmware version.
        /// </summary>
        public string hardware
        {
            get { return firmwareVersion; }
        }

        public string manufacturer
        {
            get { return manufacturer_; }
        }

        public int Port
        {
            // Parsed from address on every read. Without an explicit port, Uri gives the scheme
            // default, so "cam" yields 80. An address that is not an absolute URI throws here.
            get { return new Uri(address).Port; }
        }

        public string Username
        {
            get { return username; }
        }

        public string Address
        {
            get { return address; }
        }

        public string PTZXAddr
        {
            get { return ptzXAddr; }
        }

        public OnvifMedia.Client CreateMediaClient()
        {
            return new OnvifMedia.Client(this);
        }

        public OnvifPTZ.Client createPTZClient(OnvifMedia.MediaProfileInfo mediaProfile_)
        {
            return new OnvifPTZ.Client(this, mediaProfile_);
        }

        public OnvifEvents.Client CreateEventsClient()
        {
            return new OnvifEvents.Client(this);
        }

        public void setLogSeverity(int severity_)
        {
            loger.severity = severity_;
        }
    }
}
