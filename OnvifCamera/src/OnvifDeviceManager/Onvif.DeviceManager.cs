using System;
using System.Xml.Serialization;
using System.ServiceModel;
using System.Xml;

namespace OnvifCamera.OnvifDeviceManager
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum AutoFocusMode
    {

        /// <remarks/>
        AUTO,

        /// <remarks/>
        MANUAL,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum BacklightCompensationMode
    {

        /// <remarks/>
        OFF,

        /// <remarks/>
        ON,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum CapabilityCategory
    {

        /// <remarks/>
        All,

        /// <remarks/>
        Analytics,

        /// <remarks/>
        Device,

        /// <remarks/>
        Events,

        /// <remarks/>
        Imaging,

        /// <remarks/>
        Media,

        /// <remarks/>
        PTZ,
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class HostnameInformation
    {
        [System.Xml.Serialization.XmlElementAttribute()]
        public bool FromDHCP { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "token")]
        public string Name { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/device/wsdl")]
    public partial class Service
    {
        [System.Xml.Serialization.XmlElementAttribute(DataType = "anyURI")]
        public string Namespace { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "anyURI")]
        public string XAddr { get; set; }
    }

    /// <summary>
    /// The device's capabilities; only the service addresses are read.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class Capabilities
    {
        [System.Xml.Serialization.XmlElementAttribute()]
        public ServiceCapabilities Device { get; set; }

        [System.Xml.Serialization.XmlElementAttribute()]
        public ServiceCapabilities Media { get; set; }

        [System.Xml.Serialization.XmlElementAttribute()]
        public ServiceCapabilities PTZ { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class ServiceCapabilities
    {
        [System.Xml.Serialization.XmlElementAttribute(DataType = "anyURI")]
        public string XAddr { get; set; }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetDeviceInformation", WrapperNamespace = "http://www.onvif.org/ver10/device/wsdl", IsWrapped = true)]
    public partial class GetDeviceInformationRequest
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetDeviceInformationResponse", WrapperNamespace = "http://www.onvif.org/ver10/device/wsdl", IsWrapped = true)]
    public partial class GetDeviceInformationResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/device/wsdl", Order = 0)]
        public string Manufacturer;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/device/wsdl", Order = 1)]
        public string Model;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/device/wsdl", Order = 2)]
        public string FirmwareVersion;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/device/wsdl", Order = 3)]
        public string SerialNumber;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/device/wsdl", Order = 4)]
        public string HardwareId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetServices", WrapperNamespace = "http://www.onvif.org/ver10/device/wsdl", IsWrapped = true)]
    public partial class GetServicesRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/device/wsdl", Order = 0)]
        public bool IncludeCapability;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetServicesResponse", WrapperNamespace = "http://www.onvif.org/ver10/device/wsdl", IsWrapped = true)]
    public partial class GetServicesResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/device/wsdl", Order = 0)]
        [System.Xml.Serialization.XmlElementAttribute("Service")]
        public Service[] Service;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetCapabilities", WrapperNamespace = "http://www.onvif.org/ver10/device/wsdl", IsWrapped = true)]
    public partial class GetCapabilitiesRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/device/wsdl", Order = 0)]
        [System.Xml.Serialization.XmlElementAttribute("Category")]
        public CapabilityCategory[] Category;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetCapabilitiesResponse", WrapperNamespace = "http://www.onvif.org/ver10/device/wsdl", IsWrapped = true)]
    public partial class GetCapabilitiesResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/device/wsdl", Order = 0)]
        public Capabilities Capabilities;
    }

    [System.ServiceModel.ServiceContractAttribute(Namespace = "http://www.onvif.org/ver10/device/wsdl", ConfigurationName = "OnvifCamera.OnvifDeviceManager.Device")]
    public interface Device
    {
        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver10/device/wsdl/GetDeviceInformation", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        GetDeviceInformationResponse GetDeviceInformation(GetDeviceInformationRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver10/device/wsdl/GetHostname", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name = "HostnameInformation")]
        HostnameInformation GetHostname();

        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver10/device/wsdl/GetServices", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        GetServicesResponse GetServices(GetServicesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver10/device/wsdl/GetCapabilities", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        GetCapabilitiesResponse GetCapabilities(GetCapabilitiesRequest request);
    }

    public partial class DeviceClient : System.ServiceModel.ClientBase<Device>
    {
        public DeviceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public string GetDeviceInformation(out string Model, out string FirmwareVersion, out string SerialNumber, out string HardwareId)
        {
            GetDeviceInformationResponse retVal = base.Channel.GetDeviceInformation(new GetDeviceInformationRequest());
            Model = retVal.Model;
            FirmwareVersion = retVal.FirmwareVersion;
            SerialNumber = retVal.SerialNumber;
            HardwareId = retVal.HardwareId;
            return retVal.Manufacturer;
        }

        public HostnameInformation GetHostname()
        {
            return base.Channel.GetHostname();
        }

        public Service[] GetServices(bool IncludeCapability)
        {
            return base.Channel.GetServices(new GetServicesRequest { IncludeCapability = IncludeCapability }).Service;
        }

        public Capabilities GetCapabilities(CapabilityCategory[] Category)
        {
            return base.Channel.GetCapabilities(new GetCapabilitiesRequest { Category = Category }).Capabilities;
        }
    }
}
