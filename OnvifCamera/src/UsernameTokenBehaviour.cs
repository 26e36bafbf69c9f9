/*
 * Attaches credentials to outgoing requests. As an endpoint behaviour it registers itself as a
 * message inspector, and before each request is sent it adds a SecurityHeader. That header holds
 * the user name, a password digest, a nonce and a creation time. The header builds a fresh nonce
 * and timestamp each time it is written, so every request carries its own digest.
 */
using System;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Xml;

namespace OnvifCamera
{
    /// <summary>
    /// Adds a WS-Security UsernameToken with a password digest to every request, as ONVIF devices
    /// ask. With no user name, requests go out without it.
    /// </summary>
    internal class UsernameTokenBehaviour : IEndpointBehavior, IClientMessageInspector
    {
        private readonly string username;
        private readonly string password;

        public UsernameTokenBehaviour(string username, string password)
        {
            this.username = username;
            // A null password is hashed as empty, so a digest is still produced.
            this.password = password ?? string.Empty;
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // Registering here is what makes BeforeSendRequest run for every request on the
            // endpoint.
            clientRuntime.MessageInspectors.Add(this);
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            // A null or empty user name sends the request with no Security header at all.
            if (!string.IsNullOrEmpty(username))
                request.Headers.Add(new SecurityHeader(username, password));
            // No correlation state is needed because AfterReceiveReply does nothing with replies.
            return null;
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }

        private class SecurityHeader : MessageHeader
        {
            private const string Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
            private const string Wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
            private readonly string username;
            private readonly string password;

            public SecurityHeader(string username, string password)
            {
                this.username = username;
                this.password = password;
            }

            public override string Name
            {
                get { return "Security"; }
            }

            public override string Namespace
            {
                get { return Wsse; }
            }

            public override bool MustUnderstand
            {
                // The device must process this header or fault the request; it cannot ignore it.
                get { return true; }
            }

            /// <summary>
            /// The digest is Base64(SHA1(nonce + created + password)), over the nonce's bytes.
            /// </summary>
            protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
            {
                // 16 random bytes, hashed into the digest and also sent as 24 Base64 characters.
                byte[] nonce = new byte[16];
                using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                    random.GetBytes(nonce);
                // The same created string is both hashed and written below, so the device can
                // rebuild the digest from what it receives.
                string created = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                byte[] text = Encoding.UTF8.GetBytes(created + password);
                // Nonce bytes come first, then the UTF-8 bytes of created plus password. With a
                // 24-character timestamp and a 3-byte password, that is 16 + 24 + 3 = 43 bytes,
                // and the 20-byte SHA-1 result becomes 28 Base64 characters.
                byte[] digested = new byte[nonce.Length + text.Length];
                nonce.CopyTo(digested, 0);
                text.CopyTo(digested, nonce.Length);
                string digest;
                using (SHA1 sha1 = SHA1.Create())
                    digest = Convert.ToBase64String(sha1.ComputeHash(digested));

                // The base class writes the enclosing Security element from Name and Namespace;
                // this method writes only its contents.
                writer.WriteStartElement("UsernameToken", Wsse);
                writer.WriteElementString("Username", Wsse, username);
                writer.WriteStartElement("Password", Wsse);
                writer.WriteAttributeString("Type", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordDigest");
                writer.WriteString(digest);
                writer.WriteEndElement();
                writer.WriteStartElement("Nonce", Wsse);
                writer.WriteAttributeString("EncodingType", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary");
                writer.WriteString(Convert.ToBase64String(nonce));
                writer.WriteEndElement();
                // Created is in the utility namespace, unlike the other elements. The final
                // WriteEndElement closes UsernameToken, not Security.
                writer.WriteElementString("Created", Wsu, created);
                writer.WriteEndElement();
            }
        }
    }
}
