/*
 * Declares the ONVIF PTZ SOAP contract for WCF and the XML-serialized types its messages carry,
 * with PTZClient as the entry point. A caller builds PTZClient from a binding and an endpoint
 * address. Each of its methods forwards one call to base.Channel, which serializes arguments with
 * XmlSerializer: data elements go in the ver10 schema namespace inside wrappers of the ver20
 * service namespace. GetConfigurations, GetNodes and GetPresets go through wrapped message
 * contracts, and PTZClient strips the response wrapper to hand back the bare array. The other
 * operations pass plain parameters straight through.
 */
namespace OnvifPTZ.PTZ
{
    // The ONVIF PTZ service proxy: the operations OnvifPTZ calls and the schema types they carry.
    // A member the schema requires in a type sent back to a device is kept even where this code
    // never reads it. The media profile is OnvifMedia.Media.Profile.

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class PTZConfiguration
    {
        [System.Xml.Serialization.XmlElementAttribute()]
        public string Name { get; set; }

        /// <summary>
        /// UseCount is a value type, so it is always written, as 0 when never set.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public int UseCount { get; set; }

        /// <summary>
        /// NodeToken holds the token string of the PTZNode this configuration applies to.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public string NodeToken { get; set; }

        /// <summary>
        /// A null Extension is left out of the XML entirely, because XmlSerializer omits null
        /// element members not marked nullable. A configuration read from a device without the
        /// extension has null here.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public PTZConfigurationExtension Extension { get; set; }

        /// <summary>
        /// token is an XML attribute of the PTZConfiguration element, not a child element.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string token { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class PTZConfigurationExtension
    {
        /// <summary>
        /// EFlip and Reverse both sit under this element; either can be null and is then omitted
        /// from a SetConfiguration request.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public PTControlDirection PTControlDirection { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class PTControlDirection
    {
        [System.Xml.Serialization.XmlElementAttribute()]
        public EFlip EFlip { get; set; }

        [System.Xml.Serialization.XmlElementAttribute()]
        public Reverse Reverse { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class EFlip
    {
        /// <summary>
        /// Order = 0 pins Mode as the first child. Once one element member of a type has Order,
        /// XmlSerializer requires every element member of that type to have one, so a member added
        /// here needs an Order too.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
        public EFlipMode Mode { get; set; }
    }

    /// <summary>
    /// XmlSerializer writes enum values by member name, so the names must match the schema's
    /// strings exactly, including the upper case of OFF and ON.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum EFlipMode
    {
        /// <summary>
        /// OFF is value 0, so a new EFlip whose Mode is never assigned serializes as OFF rather
        /// than being left out.
        /// </summary>
        OFF,
        ON,
        Extended,
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class Reverse
    {
        [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
        public ReverseMode Mode { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum ReverseMode
    {
        /// <summary>
        /// OFF is value 0 here too, so new Reverse() sends OFF unless Mode is set; AUTO exists only
        /// in this enum, not in EFlipMode.
        /// </summary>
        OFF,
        ON,
        AUTO,
        Extended,
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class PTZNode
    {
        /// <summary>
        /// Only Name and token are mapped; any other child elements a device sends for a node are
        /// skipped when the reply is read.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string token { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class PTZPreset
    {
        /// <summary>
        /// Name comes before PTZPosition (Order 0, then 1). A preset returned without a position
        /// leaves PTZPosition null.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
        public PTZVector PTZPosition { get; set; }

        /// <summary>
        /// This token attribute is the value GotoPreset and RemovePreset take, and the value
        /// SetPreset hands back through its ref parameter.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string token { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class PTZSpeed
    {
        /// <summary>
        /// PTZSpeed and PTZVector share one shape, a 2-D pan/tilt and a 1-D zoom. Each part is
        /// optional, since a null vector is omitted from the XML.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
        public Vector2D PanTilt { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
        public Vector1D Zoom { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class PTZVector
    {
        [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
        public Vector2D PanTilt { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
        public Vector1D Zoom { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class Vector2D
    {
        /// <summary>
        /// x and y are floats and always written, even when unset. For example, new Vector2D { x =
        /// 0.5f } serializes as x="0.5" y="0" with no space attribute, because a null string
        /// attribute is omitted.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float x { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float y { get; set; }

        /// <summary>
        /// space is an anyURI naming the coordinate space the numbers belong to, in the same form
        /// as the URI values PTZSpaces lists; null leaves the attribute out.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "anyURI")]
        public string space { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class Vector1D
    {
        /// <summary>
        /// Same rule as Vector2D: x is always written, and space only when it is not null.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float x { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "anyURI")]
        public string space { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class PTZStatus
    {
        /// <summary>
        /// Position reuses PTZVector, so pan/tilt and zoom can each be null when the device leaves
        /// them out.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public PTZVector Position { get; set; }

        /// <summary>
        /// DateTime is a value type, so a status without UtcTime reads as DateTime.MinValue rather
        /// than null.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public System.DateTime UtcTime { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class PTZConfigurationOptions
    {
        /// <summary>
        /// Only Spaces is mapped from the options reply; other children of it are skipped when
        /// read.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public PTZSpaces Spaces { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class PTZSpaces
    {
        /// <summary>
        /// XmlElement with the element name on an array makes each repeated element one array
        /// entry, in document order, with no wrapping element around them.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("AbsolutePanTiltPositionSpace")]
        public Space2DDescription[] AbsolutePanTiltPositionSpace { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("AbsoluteZoomPositionSpace")]
        public Space1DDescription[] AbsoluteZoomPositionSpace { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("RelativePanTiltTranslationSpace")]
        public Space2DDescription[] RelativePanTiltTranslationSpace { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("RelativeZoomTranslationSpace")]
        public Space1DDescription[] RelativeZoomTranslationSpace { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class Space2DDescription
    {
        /// <summary>
        /// URI names the space, and XRange and YRange give its bounds. For example, a space
        /// reporting XRange Min -1, Max 1 bounds pan x to the interval -1 to 1.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType = "anyURI", Order = 0)]
        public string URI { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
        public FloatRange XRange { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order = 2)]
        public FloatRange YRange { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class Space1DDescription
    {
        [System.Xml.Serialization.XmlElementAttribute(DataType = "anyURI", Order = 0)]
        public string URI { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
        public FloatRange XRange { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class FloatRange
    {
        /// <summary>
        /// Min and Max are child elements, not attributes, and are read in that order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
        public float Min { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
        public float Max { get; set; }
    }

    /// <summary>
    /// The PTZ service's capabilities, in the service's own namespace.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver20/ptz/wsdl")]
    public partial class Capabilities
    {
        /// <summary>
        /// The capability flags are attributes of Capabilities. A device that omits one reads as
        /// false, the bool default, so a missing EFlip looks the same as an unsupported one.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool EFlip { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Reverse { get; set; }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetConfigurations", WrapperNamespace = "http://www.onvif.org/ver20/ptz/wsdl", IsWrapped = true)]
    public partial class GetConfigurationsRequest
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetConfigurationsResponse", WrapperNamespace = "http://www.onvif.org/ver20/ptz/wsdl", IsWrapped = true)]
    public partial class GetConfigurationsResponse
    {
        /// <summary>
        /// The array's items appear directly inside the GetConfigurationsResponse wrapper, one
        /// PTZConfiguration element each.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver20/ptz/wsdl", Order = 0)]
        [System.Xml.Serialization.XmlElementAttribute("PTZConfiguration")]
        public PTZConfiguration[] PTZConfiguration;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetNodes", WrapperNamespace = "http://www.onvif.org/ver20/ptz/wsdl", IsWrapped = true)]
    public partial class GetNodesRequest
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetNodesResponse", WrapperNamespace = "http://www.onvif.org/ver20/ptz/wsdl", IsWrapped = true)]
    public partial class GetNodesResponse
    {
        /// <summary>
        /// Same layout: each PTZNode element in the reply becomes one entry.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver20/ptz/wsdl", Order = 0)]
        [System.Xml.Serialization.XmlElementAttribute("PTZNode")]
        public PTZNode[] PTZNode;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetPresets", WrapperNamespace = "http://www.onvif.org/ver20/ptz/wsdl", IsWrapped = true)]
    public partial class GetPresetsRequest
    {
        /// <summary>
        /// ProfileToken is the only body member, written as one child of the GetPresets wrapper in
        /// the service namespace.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver20/ptz/wsdl", Order = 0)]
        public string ProfileToken;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetPresetsResponse", WrapperNamespace = "http://www.onvif.org/ver20/ptz/wsdl", IsWrapped = true)]
    public partial class GetPresetsResponse
    {
        /// <summary>
        /// The reply's items are named Preset, not PTZPreset, and each becomes one PTZPreset.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver20/ptz/wsdl", Order = 0)]
        [System.Xml.Serialization.XmlElementAttribute("Preset")]
        public PTZPreset[] Preset;
    }

    /// <summary>
    /// ConfigurationName is the contract name a configuration file's endpoint would refer to;
    /// PTZClient supplies binding and address in code instead.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace = "http://www.onvif.org/ver20/ptz/wsdl", ConfigurationName = "OnvifPTZ.PTZ.PTZ")]
    public interface PTZ
    {
        /// <summary>
        /// Action is the SOAP action URI that selects the operation on the device, and ReplyAction
        /// "*" accepts any reply action. SupportFaults = true has faults read with the
        /// XmlSerializer too. The MessageParameter name maps the return value to the reply's
        /// Capabilities element.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver20/ptz/wsdl/GetServiceCapabilities", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name = "Capabilities")]
        Capabilities GetServiceCapabilities();

        /// <summary>
        /// These operations take and return message contracts, so their request and response shapes
        /// come from the wrapper classes rather than from parameters.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver20/ptz/wsdl/GetConfigurations", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        GetConfigurationsResponse GetConfigurations(GetConfigurationsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver20/ptz/wsdl/GetNodes", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        GetNodesResponse GetNodes(GetNodesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver20/ptz/wsdl/GetPresets", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        GetPresetsResponse GetPresets(GetPresetsRequest request);

        /// <summary>
        /// PresetToken is ref: its value goes out in the request, and the token in the reply is
        /// written back into the caller's variable.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver20/ptz/wsdl/SetPreset", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        void SetPreset(string ProfileToken, string PresetName, ref string PresetToken);

        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver20/ptz/wsdl/RemovePreset", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        void RemovePreset(string ProfileToken, string PresetToken);

        /// <summary>
        /// GotoPreset and GotoHomePosition take a PTZSpeed, shaped like a move target with pan/tilt
        /// plus zoom.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver20/ptz/wsdl/GotoPreset", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        void GotoPreset(string ProfileToken, string PresetToken, PTZSpeed Speed);

        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver20/ptz/wsdl/GotoHomePosition", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        void GotoHomePosition(string ProfileToken, PTZSpeed Speed);

        /// <summary>
        /// The whole PTZConfiguration object is serialized, so every property it holds, including
        /// UseCount and any Extension, goes to the device as it stands.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver20/ptz/wsdl/SetConfiguration", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        void SetConfiguration(PTZConfiguration PTZConfiguration, bool ForcePersistence);

        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver20/ptz/wsdl/GetConfigurationOptions", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name = "PTZConfigurationOptions")]
        PTZConfigurationOptions GetConfigurationOptions(string ConfigurationToken);

        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver20/ptz/wsdl/GetStatus", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name = "PTZStatus")]
        PTZStatus GetStatus(string ProfileToken);

        /// <summary>
        /// AbsoluteMove takes a target position and RelativeMove a translation from the current
        /// one. Both use PTZVector, so an axis left null is not sent.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver20/ptz/wsdl/AbsoluteMove", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        void AbsoluteMove(string ProfileToken, PTZVector Position, PTZSpeed Speed);

        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver20/ptz/wsdl/RelativeMove", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        void RelativeMove(string ProfileToken, PTZVector Translation, PTZSpeed Speed);
    }

    public partial class PTZClient : System.ServiceModel.ClientBase<PTZ>
    {
        /// <summary>
        /// ClientBase keeps the binding and address, and the channel is built from them on first
        /// use of Channel. Connection errors therefore surface at the first call rather than here.
        /// </summary>
        public PTZClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Each wrapper method is a one-line pass-through, so exceptions from the channel, such as
        /// faults and communication errors, reach the caller unchanged.
        /// </summary>
        public Capabilities GetServiceCapabilities()
        {
            return base.Channel.GetServiceCapabilities();
        }

        public PTZConfiguration[] GetConfigurations()
        {
            // Only the array field of the response is returned, so callers never see
            // GetConfigurationsResponse.
            return base.Channel.GetConfigurations(new GetConfigurationsRequest()).PTZConfiguration;
        }

        public PTZNode[] GetNodes()
        {
            return base.Channel.GetNodes(new GetNodesRequest()).PTZNode;
        }

        public PTZPreset[] GetPresets(string ProfileToken)
        {
            // The object initializer fills the request contract's single ProfileToken body member.
            return base.Channel.GetPresets(new GetPresetsRequest { ProfileToken = ProfileToken }).Preset;
        }

        public void SetPreset(string ProfileToken, string PresetName, ref string PresetToken)
        {
            // Passing PresetToken on by ref lets the token the channel writes back land in the
            // caller's variable.
            base.Channel.SetPreset(ProfileToken, PresetName, ref PresetToken);
        }

        public void RemovePreset(string ProfileToken, string PresetToken)
        {
            base.Channel.RemovePreset(ProfileToken, PresetToken);
        }

        public void GotoPreset(string ProfileToken, string PresetToken, PTZSpeed Speed)
        {
            base.Channel.GotoPreset(ProfileToken, PresetToken, Speed);
        }

        public void GotoHomePosition(string ProfileToken, PTZSpeed Speed)
        {
            base.Channel.GotoHomePosition(ProfileToken, Speed);
        }

        public void SetConfiguration(PTZConfiguration PTZConfiguration, bool ForcePersistence)
        {
            base.Channel.SetConfiguration(PTZConfiguration, ForcePersistence);
        }

        public PTZConfigurationOptions GetConfigurationOptions(string ConfigurationToken)
        {
            return base.Channel.GetConfigurationOptions(ConfigurationToken);
        }

        public PTZStatus GetStatus(string ProfileToken)
        {
            return base.Channel.GetStatus(ProfileToken);
        }

        public void AbsoluteMove(string ProfileToken, PTZVector Position, PTZSpeed Speed)
        {
            base.Channel.AbsoluteMove(ProfileToken, Position, Speed);
        }

        public void RelativeMove(string ProfileToken, PTZVector Translation, PTZSpeed Speed)
        {
            base.Channel.RelativeMove(ProfileToken, Translation, Speed);
        }
    }
}
