/*
 * Declares the SOAP contract of the ONVIF media service and the XML shapes it exchanges. Schema
 * classes map their properties to XmlSerializer elements and attributes. The Media interface gives
 * each operation its SOAP action and serializer, and MediaClient forwards calls through
 * ClientBase's channel. Operations that return lists use wrapped message contracts, while the
 * others turn parameter names into element names. The serializer matches by name, namespace and,
 * where set, order, so renaming a property, parameter or enum member changes the XML sent and
 * expected.
 */
namespace OnvifMedia.Media
{
    // The ONVIF media service proxy: the operations OnvifMedia calls and the schema types they
    // carry. A member the schema requires in a type sent back to a device is kept even where this
    // code never reads it.

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class Profile
    {
        /// <summary>
        /// No Order is set in this class, so its elements are matched by name only.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public string Name { get; set; }

        /// <summary>
        /// Null when the reply has no such element, as for a profile with nothing attached.
        /// AddVideoSourceConfiguration and AddVideoEncoderConfiguration attach configurations by
        /// token.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public VideoSourceConfiguration VideoSourceConfiguration { get; set; }

        [System.Xml.Serialization.XmlElementAttribute()]
        public VideoEncoderConfiguration VideoEncoderConfiguration { get; set; }

        /// <summary>
        /// Serialized as an attribute of the profile element, not a child. It is the value later
        /// operations take as ProfileToken.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string token { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class VideoSource
    {
        /// <summary>
        /// A float, unlike the int FrameRateLimit in VideoRateControl.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public float Framerate { get; set; }

        [System.Xml.Serialization.XmlElementAttribute()]
        public VideoResolution Resolution { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string token { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class VideoSourceConfiguration
    {
        [System.Xml.Serialization.XmlElementAttribute()]
        public string Name { get; set; }

        /// <summary>
        /// Value-type members such as UseCount have no Specified flag. They are therefore always
        /// written, and they read back as 0 when the element is absent.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public int UseCount { get; set; }

        [System.Xml.Serialization.XmlElementAttribute()]
        public string SourceToken { get; set; }

        [System.Xml.Serialization.XmlElementAttribute()]
        public IntRectangle Bounds { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string token { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class IntRectangle
    {
        /// <summary>
        /// All four values are attributes on one element, so a 1920 by 1080 area at the origin is
        /// x="0" y="0" width="1920" height="1080".
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int x { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int y { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int width { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int height { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class VideoEncoderConfiguration
    {
        /// <summary>
        /// An instance of this class is what SetVideoEncoderConfiguration sends. Int, float and
        /// enum members are always written, while a null reference member such as RateControl or
        /// Multicast is left out of the request.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlElementAttribute()]
        public int UseCount { get; set; }

        /// <summary>
        /// Written as the VideoEncoding member name, such as H264.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public VideoEncoding Encoding { get; set; }

        [System.Xml.Serialization.XmlElementAttribute()]
        public VideoResolution Resolution { get; set; }

        /// <summary>
        /// A float, although QualityRange in the options holds ints.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public float Quality { get; set; }

        [System.Xml.Serialization.XmlElementAttribute()]
        public VideoRateControl RateControl { get; set; }

        [System.Xml.Serialization.XmlElementAttribute()]
        public MulticastConfiguration Multicast { get; set; }

        /// <summary>
        /// DataType duration maps this string to xs:duration, so it holds text such as "PT60S", not
        /// a count of seconds.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType = "duration")]
        public string SessionTimeout { get; set; }

        /// <summary>
        /// The encoder's own token. It is passed as ConfigurationToken to
        /// GetVideoEncoderConfigurationOptions and AddVideoEncoderConfiguration.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string token { get; set; }
    }

    /// <summary>
    /// Serialized by member name. Text outside these three names fails deserialization instead of
    /// falling back to a default.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum VideoEncoding
    {
        JPEG,
        MPEG4,
        H264,
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class VideoResolution
    {
        /// <summary>
        /// Once any member of a class uses Order, the XmlSerializer requires it on all of them.
        /// Width must precede Height in the XML.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
        public int Width { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
        public int Height { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class VideoRateControl
    {
        /// <summary>
        /// Sequence fixed by Order. All three are ints and always written, so a zero is sent, not
        /// omitted.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
        public int FrameRateLimit { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
        public int EncodingInterval { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order = 2)]
        public int BitrateLimit { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class MulticastConfiguration
    {
        /// <summary>
        /// Written only when the encoder's Multicast is non-null; all four members then follow in
        /// this order, with AutoStart as true or false.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
        public IPAddress Address { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
        public int Port { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order = 2)]
        public int TTL { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order = 3)]
        public bool AutoStart { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class IPAddress
    {
        /// <summary>
        /// Written as IPv4 or IPv6 text.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public IPType Type { get; set; }

        /// <summary>
        /// DataType token maps to xs:token, but the value remains a plain string in code.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType = "token")]
        public string IPv4Address { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum IPType
    {
        IPv4,
        IPv6,
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class VideoEncoderConfigurationOptions
    {
        /// <summary>
        /// Filled by GetVideoEncoderConfigurationOptions for one configuration and profile. A codec
        /// member is null when its element is absent from the reply.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public IntRange QualityRange { get; set; }

        [System.Xml.Serialization.XmlElementAttribute()]
        public JpegOptions JPEG { get; set; }

        [System.Xml.Serialization.XmlElementAttribute()]
        public Mpeg4Options MPEG4 { get; set; }

        [System.Xml.Serialization.XmlElementAttribute()]
        public H264Options H264 { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class IntRange
    {
        /// <summary>
        /// Min then Max, in that order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
        public int Min { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
        public int Max { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class JpegOptions
    {
        /// <summary>
        /// A flat array: each resolution is its own ResolutionsAvailable element directly inside
        /// the codec element, with no wrapping list element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ResolutionsAvailable")]
        public VideoResolution[] ResolutionsAvailable { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class Mpeg4Options
    {
        [System.Xml.Serialization.XmlElementAttribute("ResolutionsAvailable")]
        public VideoResolution[] ResolutionsAvailable { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class H264Options
    {
        [System.Xml.Serialization.XmlElementAttribute("ResolutionsAvailable")]
        public VideoResolution[] ResolutionsAvailable { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class StreamSetup
    {
        /// <summary>
        /// Stream precedes Transport. For example, RTPUnicast with Protocol RTSP is written as the
        /// texts RTP-Unicast and RTSP.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
        public StreamType Stream { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
        public Transport Transport { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum StreamType
    {
        /// <summary>
        /// XmlEnum supplies the text sent, because a C# member name cannot contain the hyphen.
        /// </summary>
        [System.Xml.Serialization.XmlEnumAttribute("RTP-Unicast")]
        RTPUnicast,

        [System.Xml.Serialization.XmlEnumAttribute("RTP-Multicast")]
        RTPMulticast,
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class Transport
    {
        /// <summary>
        /// Protocol is written as the TransportProtocol member name, such as RTSP or HTTP.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public TransportProtocol Protocol { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum TransportProtocol
    {
        UDP,
        TCP,
        RTSP,
        HTTP,
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class MediaUri
    {
        /// <summary>
        /// DataType anyURI keeps the stream address as an unparsed string.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType = "anyURI")]
        public string Uri { get; set; }
    }

    /// <summary>
    /// The audio sources and configurations are only passed on by token.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class AudioSource
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string token { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class AudioEncoderConfiguration
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string token { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class AudioSourceConfiguration
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string token { get; set; }
    }

    // Message contracts for the operations that answer with a list.

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetProfiles", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetProfilesRequest
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetProfilesResponse", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetProfilesResponse
    {
        /// <summary>
        /// XmlElement on the array flattens it, so each profile is a Profiles element directly
        /// inside GetProfilesResponse. Without it, the serializer would expect an extra wrapping
        /// level.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/media/wsdl", Order = 0)]
        [System.Xml.Serialization.XmlElementAttribute("Profiles")]
        public Profile[] Profiles;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetVideoSources", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetVideoSourcesRequest
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetVideoSourcesResponse", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetVideoSourcesResponse
    {
        /// <summary>
        /// Same flattening: one VideoSources element per source.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/media/wsdl", Order = 0)]
        [System.Xml.Serialization.XmlElementAttribute("VideoSources")]
        public VideoSource[] VideoSources;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetVideoSourceConfigurations", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetVideoSourceConfigurationsRequest
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetVideoSourceConfigurationsResponse", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetVideoSourceConfigurationsResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/media/wsdl", Order = 0)]
        [System.Xml.Serialization.XmlElementAttribute("Configurations")]
        public VideoSourceConfiguration[] Configurations;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetCompatibleVideoEncoderConfigurations", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetCompatibleVideoEncoderConfigurationsRequest
    {
        /// <summary>
        /// A message contract field is written as an element named after the field, so ProfileToken
        /// must keep this exact name.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/media/wsdl", Order = 0)]
        public string ProfileToken;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetCompatibleVideoEncoderConfigurationsResponse", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetCompatibleVideoEncoderConfigurationsResponse
    {
        /// <summary>
        /// One Configurations element for each compatible encoder configuration.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/media/wsdl", Order = 0)]
        [System.Xml.Serialization.XmlElementAttribute("Configurations")]
        public VideoEncoderConfiguration[] Configurations;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetAudioSources", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetAudioSourcesRequest
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetAudioSourcesResponse", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetAudioSourcesResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/media/wsdl", Order = 0)]
        [System.Xml.Serialization.XmlElementAttribute("AudioSources")]
        public AudioSource[] AudioSources;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetCompatibleAudioEncoderConfigurations", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetCompatibleAudioEncoderConfigurationsRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/media/wsdl", Order = 0)]
        public string ProfileToken;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetCompatibleAudioEncoderConfigurationsResponse", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetCompatibleAudioEncoderConfigurationsResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/media/wsdl", Order = 0)]
        [System.Xml.Serialization.XmlElementAttribute("Configurations")]
        public AudioEncoderConfiguration[] Configurations;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetCompatibleAudioSourceConfigurations", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetCompatibleAudioSourceConfigurationsRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/media/wsdl", Order = 0)]
        public string ProfileToken;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetCompatibleAudioSourceConfigurationsResponse", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetCompatibleAudioSourceConfigurationsResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/media/wsdl", Order = 0)]
        [System.Xml.Serialization.XmlElementAttribute("Configurations")]
        public AudioSourceConfiguration[] Configurations;
    }

    /// <summary>
    /// ConfigurationName keys endpoint settings in a configuration file, but MediaClient's
    /// constructor shown here is given its binding and address directly.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace = "http://www.onvif.org/ver10/media/wsdl", ConfigurationName = "OnvifMedia.Media.Media")]
    public interface Media
    {
        /// <summary>
        /// Action fills the SOAP action header the device dispatches on, and ReplyAction "*"
        /// accepts a reply with any action. XmlSerializerFormat makes the XmlSerializer attributes
        /// above govern the XML, and SupportFaults reads faults through it too.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver10/media/wsdl/GetProfiles", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        GetProfilesResponse GetProfiles(GetProfilesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver10/media/wsdl/GetVideoSources", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        GetVideoSourcesResponse GetVideoSources(GetVideoSourcesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver10/media/wsdl/GetVideoSourceConfigurations", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        GetVideoSourceConfigurationsResponse GetVideoSourceConfigurations(GetVideoSourceConfigurationsRequest request);

        /// <summary>
        /// Not a message contract. The request wrapper is named after the operation, and each
        /// parameter becomes an element named exactly as the parameter, in this order.
        /// MessageParameter names the reply element Options instead of the default
        /// GetVideoEncoderConfigurationOptionsResult.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver10/media/wsdl/GetVideoEncoderConfigurationOptions", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name = "Options")]
        VideoEncoderConfigurationOptions GetVideoEncoderConfigurationOptions(string ConfigurationToken, string ProfileToken);

        /// <summary>
        /// The reply element is MediaUri, and its Uri holds the stream address as a string.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver10/media/wsdl/GetStreamUri", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name = "MediaUri")]
        MediaUri GetStreamUri(StreamSetup StreamSetup, string ProfileToken);

        /// <summary>
        /// Takes a message contract so that the list reply can be flattened like GetProfiles.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver10/media/wsdl/GetCompatibleVideoEncoderConfigurations", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        GetCompatibleVideoEncoderConfigurationsResponse GetCompatibleVideoEncoderConfigurations(GetCompatibleVideoEncoderConfigurationsRequest request);

        /// <summary>
        /// Void, yet two-way: the call waits for the reply, and a device fault surfaces as an
        /// exception at the caller.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver10/media/wsdl/AddVideoEncoderConfiguration", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        void AddVideoEncoderConfiguration(string ProfileToken, string ConfigurationToken);

        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver10/media/wsdl/AddVideoSourceConfiguration", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        void AddVideoSourceConfiguration(string ProfileToken, string ConfigurationToken);

        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver10/media/wsdl/AddAudioEncoderConfiguration", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        void AddAudioEncoderConfiguration(string ProfileToken, string ConfigurationToken);

        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver10/media/wsdl/AddAudioSourceConfiguration", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        void AddAudioSourceConfiguration(string ProfileToken, string ConfigurationToken);

        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver10/media/wsdl/AddPTZConfiguration", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        void AddPTZConfiguration(string ProfileToken, string ConfigurationToken);

        /// <summary>
        /// The reply's Profile element is returned as the created profile, carrying its token
        /// attribute.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver10/media/wsdl/CreateProfile", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name = "Profile")]
        Profile CreateProfile(string Name, string Token);

        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver10/media/wsdl/DeleteProfile", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        void DeleteProfile(string ProfileToken);

        /// <summary>
        /// The whole configuration object is serialized as the Configuration element;
        /// ForcePersistence is sent as a boolean element after it.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver10/media/wsdl/SetVideoEncoderConfiguration", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        void SetVideoEncoderConfiguration(VideoEncoderConfiguration Configuration, bool ForcePersistence);

        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver10/media/wsdl/GetAudioSources", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        GetAudioSourcesResponse GetAudioSources(GetAudioSourcesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver10/media/wsdl/GetCompatibleAudioEncoderConfigurations", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        GetCompatibleAudioEncoderConfigurationsResponse GetCompatibleAudioEncoderConfigurations(GetCompatibleAudioEncoderConfigurationsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://www.onvif.org/ver10/media/wsdl/GetCompatibleAudioSourceConfigurations", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        GetCompatibleAudioSourceConfigurationsResponse GetCompatibleAudioSourceConfigurations(GetCompatibleAudioSourceConfigurationsRequest request);
    }

    public partial class MediaClient : System.ServiceModel.ClientBase<Media>
    {
        /// <summary>
        /// ClientBase builds base.Channel from this binding and address on its first use.
        /// </summary>
        public MediaClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// List operations build an empty request contract and return the array from the response
        /// contract.
        /// </summary>
        public Profile[] GetProfiles()
        {
            return base.Channel.GetProfiles(new GetProfilesRequest()).Profiles;
        }

        public VideoSource[] GetVideoSources()
        {
            return base.Channel.GetVideoSources(new GetVideoSourcesRequest()).VideoSources;
        }

        public VideoSourceConfiguration[] GetVideoSourceConfigurations()
        {
            return base.Channel.GetVideoSourceConfigurations(new GetVideoSourceConfigurationsRequest()).Configurations;
        }

        /// <summary>
        /// Operations without message contracts pass their parameters through unchanged.
        /// </summary>
        public VideoEncoderConfigurationOptions GetVideoEncoderConfigurationOptions(string ConfigurationToken, string ProfileToken)
        {
            return base.Channel.GetVideoEncoderConfigurationOptions(ConfigurationToken, ProfileToken);
        }

        public MediaUri GetStreamUri(StreamSetup StreamSetup, string ProfileToken)
        {
            return base.Channel.GetStreamUri(StreamSetup, ProfileToken);
        }

        public VideoEncoderConfiguration[] GetCompatibleVideoEncoderConfigurations(string ProfileToken)
        {
            // The profile token goes into the request contract's ProfileToken field before
            // sending.
            return base.Channel.GetCompatibleVideoEncoderConfigurations(new GetCompatibleVideoEncoderConfigurationsRequest { ProfileToken = ProfileToken }).Configurations;
        }

        public void AddVideoEncoderConfiguration(string ProfileToken, string ConfigurationToken)
        {
            base.Channel.AddVideoEncoderConfiguration(ProfileToken, ConfigurationToken);
        }

        public void AddVideoSourceConfiguration(string ProfileToken, string ConfigurationToken)
        {
            base.Channel.AddVideoSourceConfiguration(ProfileToken, ConfigurationToken);
        }

        public void AddAudioEncoderConfiguration(string ProfileToken, string ConfigurationToken)
        {
            base.Channel.AddAudioEncoderConfiguration(ProfileToken, ConfigurationToken);
        }

        public void AddAudioSourceConfiguration(string ProfileToken, string ConfigurationToken)
        {
            base.Channel.AddAudioSourceConfiguration(ProfileToken, ConfigurationToken);
        }

        public void AddPTZConfiguration(string ProfileToken, string ConfigurationToken)
        {
            base.Channel.AddPTZConfiguration(ProfileToken, ConfigurationToken);
        }

        public Profile CreateProfile(string Name, string Token)
        {
            return base.Channel.CreateProfile(Name, Token);
        }

        public void DeleteProfile(string ProfileToken)
        {
            base.Channel.DeleteProfile(ProfileToken);
        }

        public void SetVideoEncoderConfiguration(VideoEncoderConfiguration Configuration, bool ForcePersistence)
        {
            base.Channel.SetVideoEncoderConfiguration(Configuration, ForcePersistence);
        }

        public AudioSource[] GetAudioSources()
        {
            return base.Channel.GetAudioSources(new GetAudioSourcesRequest()).AudioSources;
        }

        public AudioEncoderConfiguration[] GetCompatibleAudioEncoderConfigurations(string ProfileToken)
        {
            return base.Channel.GetCompatibleAudioEncoderConfigurations(new GetCompatibleAudioEncoderConfigurationsRequest { ProfileToken = ProfileToken }).Configurations;
        }

        public AudioSourceConfiguration[] GetCompatibleAudioSourceConfigurations(string ProfileToken)
        {
            return base.Channel.GetCompatibleAudioSourceConfigurations(new GetCompatibleAudioSourceConfigurationsRequest { ProfileToken = ProfileToken }).Configurations;
        }
    }
}
