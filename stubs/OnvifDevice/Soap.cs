// Part of the stand-in ONVIF camera: SOAP 1.2 over HTTP on an HttpListener, with the WS-Security
// UsernameToken digest check, handing each operation to the device's handler.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace OnvifDevice
{
    /// <summary>
    /// One operation's request, as its body element.
    /// </summary>
    public class Request
    {
        public XmlElement Body;

        public string Operation
        {
            get { return Body.LocalName; }
        }

        public string Text(string name)
        {
            foreach (XmlNode child in Body.ChildNodes)
            {
                if (child.LocalName == name)
                    return child.InnerText;
            }
            return null;
        }

        public T Read<T>(string name)
        {
            foreach (XmlNode child in Body.ChildNodes)
            {
                if (child.LocalName == name)
                    return (T)Soap.Serializer(typeof(T), name, child.NamespaceURI).Deserialize(new XmlNodeReader(child));
            }
            return default(T);
        }
    }

    /// <summary>
    /// A SOAP fault with an ONVIF subcode, such as "ter:NotAuthorized".
    /// </summary>
    public class SoapFault : Exception
    {
        public readonly string Subcode;

        public SoapFault(string subcode, string reason) : base(reason)
        {
            Subcode = subcode;
        }
    }

    public class Soap
    {
        private const string Envelope = "http://www.w3.org/2003/05/soap-envelope";
        private const string Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        private static readonly Dictionary<string, XmlSerializer> serializers = new Dictionary<string, XmlSerializer>();
        private readonly HttpListener listener = new HttpListener();
        private readonly string user;
        private readonly string password;
        private readonly Func<Request, StringBuilder, string> handler;

        /// <summary>
        /// The handler writes the response body's contents and returns its namespace.
        /// </summary>
        public Soap(int port, string user, string password, Func<Request, StringBuilder, string> handler)
        {
            this.user = user;
            this.password = password;
            this.handler = handler;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/onvif/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    ThreadPool.QueueUserWorkItem(c => Serve((HttpListenerContext)c), context);
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        internal static XmlSerializer Serializer(Type type, string name, string ns)
        {
            string key = type.FullName + " " + name + " " + ns;
            lock (serializers)
            {
                if (!serializers.ContainsKey(key))
                    serializers[key] = new XmlSerializer(type, new XmlRootAttribute(name) { Namespace = ns });
                return serializers[key];
            }
        }

        /// <summary>
        /// One element, as XML text.
        /// </summary>
        public static string Element(string name, string ns, object value)
        {
            StringBuilder text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                Serializer(value.GetType(), name, ns).Serialize(writer, value);
            return text.ToString();
        }

        private void Serve(HttpListenerContext context)
        {
            string reply;
            int status = 200;
            try
            {
                XmlDocument envelope = new XmlDocument();
                envelope.Load(context.Request.InputStream);
                XmlNamespaceManager names = new XmlNamespaceManager(envelope.NameTable);
                names.AddNamespace("s", Envelope);
                names.AddNamespace("wsse", Wsse);
                Authorise((XmlElement)envelope.SelectSingleNode("/s:Envelope/s:Header/wsse:Security/wsse:UsernameToken", names));

                Request request = new Request { Body = (XmlElement)envelope.SelectSingleNode("/s:Envelope/s:Body/*", names) };
                StringBuilder contents = new StringBuilder();
                string ns = handler(request, contents);
                reply = "<" + request.Operation + "Response xmlns=\"" + ns + "\">" + contents + "</" + request.Operation + "Response>";
            }
            catch (SoapFault fault)
            {
                status = 500;
                reply = "<s:Fault><s:Code><s:Value>s:Sender</s:Value><s:Subcode><s:Value xmlns:ter=\"http://www.onvif.org/ver10/error\">"
                    + fault.Subcode + "</s:Value></s:Subcode></s:Code><s:Reason><s:Text xml:lang=\"en\">"
                    + System.Security.SecurityElement.Escape(fault.Message) + "</s:Text></s:Reason></s:Fault>";
            }
            catch (Exception ex)
            {
                status = 500;
                reply = "<s:Fault><s:Code><s:Value>s:Receiver</s:Value></s:Code><s:Reason><s:Text xml:lang=\"en\">"
                    + System.Security.SecurityElement.Escape(ex.Message) + "</s:Text></s:Reason></s:Fault>";
            }
            byte[] data = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><s:Envelope xmlns:s=\"" + Envelope + "\"><s:Body>" + reply + "</s:Body></s:Envelope>");
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/soap+xml; charset=utf-8";
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }

        /// <summary>
        /// The password digest is Base64(SHA1(nonce + created + password)).
        /// </summary>
        private void Authorise(XmlElement token)
        {
            if (token == null)
                throw new SoapFault("ter:NotAuthorized", "A UsernameToken is required.");
            string name = token["Username", Wsse] == null ? null : token["Username", Wsse].InnerText;
            XmlElement digest = token["Password", Wsse];
            XmlElement nonce = token["Nonce", Wsse];
            XmlNode created = token.GetElementsByTagName("Created", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd")[0];
            if (name != user || digest == null || nonce == null || created == null)
                throw new SoapFault("ter:NotAuthorized", "The user name or password is wrong.");
            byte[] nonceBytes = Convert.FromBase64String(nonce.InnerText);
            byte[] text = Encoding.UTF8.GetBytes(created.InnerText + password);
            byte[] digested = new byte[nonceBytes.Length + text.Length];
            nonceBytes.CopyTo(digested, 0);
            text.CopyTo(digested, nonceBytes.Length);
            using (SHA1 sha1 = SHA1.Create())
            {
                if (Convert.ToBase64String(sha1.ComputeHash(digested)) != digest.InnerText)
                    throw new SoapFault("ter:NotAuthorized", "The user name or password is wrong.");
            }
        }
    }
}
