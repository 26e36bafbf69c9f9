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
}
