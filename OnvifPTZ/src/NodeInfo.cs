/*
 * Wraps one PTZ node from the camera for COM callers, together with the configuration LookupNodes
 * pairs with it. It gives the node a display name and exposes the token that is used as its key.
 */
using Loging;
using OnvifPTZ.PTZ;
using System.Runtime.InteropServices;

namespace OnvifPTZ
{
    [ComVisible(true)]
    [Guid("25774323-7ec6-4e31-b03f-b4a24c5fe696")]
    [ComDefaultInterface(typeof(INodeInfo))]
    public class NodeInfo : INodeInfo
    {
        private PTZNode node;
        public PTZConfiguration config { get; set; }
        public Writer loger { get; set; }

        public NodeInfo(PTZNode node_, PTZConfiguration config_)
        {
            loger = new Writer("OnvifPTZ");
            this.node = node_;
            config = config_;
        }

        public string Name
        {
            // Falls back from the node's name to its token: an empty name with token "3" gives
            // "PTZ node 3", and token "main" is returned as it is.
            get
            {
                if (!string.IsNullOrWhiteSpace(this.node.Name))
                {
                    return this.node.Name;
                }
                int id;
                if (int.TryParse(this.node.token, out id))
                {
                    return (string.Format("PTZ node {0}", id));
                }
                else
                {
                    return this.node.token;
                }
            }
        }

        public string Token
        {
            get { return this.node.token; }
        }

    }
}
