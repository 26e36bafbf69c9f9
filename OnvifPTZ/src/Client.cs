/*
 * Exposes one camera's ONVIF PTZ service to COM callers. The camera-based constructor runs
 * buildPTZInfo, which builds the PTZClient and then fills in the configurations, nodes and
 * capability flags. Every later call goes through that client and those fields, so they do not
 * work on an instance built only with the default constructor and CreateFromToken. The preset
 * methods other than LoadPresets and PresetCapability run on background tasks and find presets by
 * name through a fresh GetPresets call. CreatePreset reports a new preset through the
 * PresetCreated event, and getPTZController returns a Controller for a given node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Loging;
using OnvifCamera;
using OnvifMedia;
using OnvifMedia.Media;
using OnvifPTZ.PTZ;

namespace OnvifPTZ
{
    [ComVisible(true)]
    [Guid("33f4c037-3cf1-4937-b2ed-7630cd37cde0")]
    [ComDefaultInterface(typeof(IClient))]
    [ComSourceInterfaces(typeof(IClientEvents))]
    public class Client : IClient
    {
        private Camera camera;
        private PTZClient PTZClient;
        private Profile mediaProfile;
        /// <summary>
        /// Set by LookupNodes to the first configuration the camera returns, and stays null if it
        /// returns none. Reverse and EFlip change this object in place and send it back to the
        /// camera.
        /// </summary>
        public PTZConfiguration ptzConfig;

        public bool isPTZ { get; set; }
        public bool hasEFlip { get; set; }
        public bool hasReverse { get; set; }
        public bool EFlipState { get; set; }
        public bool ReverseState { get; set; }
        public bool hasPresetsCapability { get; set; }

        /// <summary>
        /// Both tables are keyed by the camera's token and are created in LookupNodes, so the
        /// PtzNodes and PtzPresets properties return null until then.
        /// </summary>
        private Dictionary<string, NodeInfo> ptzNodes;
        private Dictionary<string, PresetInfo> ptzPresets;
        private string mediaProfilToken = "";
        private PTZConfiguration[] ptzConfigs;

        public delegate void PresetCreatedDelegate(PresetInfo preset);
        /// <summary>
        /// Raised from CreatePreset's background task, so handlers run on that task's thread, not
        /// the caller's.
        /// </summary>
        public event PresetCreatedDelegate PresetCreated;

        public Writer loger { get; set; }

        public Client()
        {

        }

        public Client(Camera camera_, MediaProfileInfo profile_)
        {
            loger = new Writer("OnvifPTZ");
            camera = camera_;
            mediaProfile = profile_.mediaProfile;
            this.isPTZ = false;
            this.hasEFlip = false;
            this.hasReverse = false;
            this.EFlipState = false;
            this.ReverseState = false;
            loger.toFile("PTZ Addr: " + camera.PTZXAddr, "104", "", 2);
            loger.toFile("MediaPT: " + profile_.token, "104", "", 2);
            this.mediaProfilToken = profile_.token;
            // Network calls start here, so constructing a Client blocks until the camera has
            // answered the configuration, node and capability requests or they have failed.
            buildPTZInfo();
        }

        /// <summary>
        /// Sets only the logger and a profile that carries the token. The camera, PTZClient and the
        /// node and preset tables stay unset.
        /// </summary>
        public void CreateFromToken(string mediaProfileToken)
        {
            this.loger = new Writer("OnvifPTZ Raw");
            this.mediaProfile = new Profile();
            this.mediaProfile.token = mediaProfileToken;
        }

        public void buildPTZInfo()
        {
            try
            {
                // This is a process-wide ServicePointManager setting, so it also applies to other
                // HTTP requests in the process.
                System.Net.ServicePointManager.Expect100Continue = false;
                this.loger.toFile("Building PTZ Info", "104", "", 3);
                // SetupClient must run first because both lookups call PTZClient. LookupNodes
                // calls GetConfigurations outside its own try, so if that call throws,
                // LookupCapabilities is skipped and the exception is logged below.
                SetupClient();
                this.LookupNodes();
                this.LookupCapabilities();
                this.loger.toFile("Built PTZ", "104", "", 2);
            }
            catch (Exception ex)
            {
                loger.toFile("Exception building PTZ Info: " + ex.Message, "104", "", 2);
            }
        }

        private void SetupClient()
        {
            this.PTZClient = new PTZClient(camera.clientBinding, new System.ServiceModel.EndpointAddress(new Uri(camera.PTZXAddr)));
            // The camera's authentication behaviour is attached to the endpoint, so every request
            // from this client goes through it.
            this.PTZClient.Endpoint.Behaviors.Add(camera.authBehaviour);
	        this.loger.toFile("PTZ Client: " + camera.PTZXAddr, "104", "", 3);
        }

        private void LookupCapabilities()
        {
            try
            {
		        // If this call throws, hasEFlip and hasReverse keep the false values set by the
		        // constructor, and Reverse and EFlip then do nothing.
		        Capabilities capabilities = PTZClient.GetServiceCapabilities();
		        this.hasEFlip = capabilities.EFlip;
		        this.hasReverse = capabilities.Reverse;
		        this.loger.toFile("EFlip: " + this.hasEFlip + " / Reverse: " + this.hasReverse, "104", "", 3);
	        }
	        catch (Exception ex)
	        {
	            this.loger.toFile("Ex:" + ex.Message, "104", "", 3);
	        }
        }

        private void LookupNodes()
        {
            ptzConfigs = this.PTZClient.GetConfigurations();
            if (this.ptzConfigs.Length > 0)
            {
                this.ptzConfig = this.ptzConfigs.First();
            }
            // The tables are recreated on each lookup, so a second buildPTZInfo drops any presets
            // loaded before.
            ptzNodes = new Dictionary<string, NodeInfo>();
            ptzPresets = new Dictionary<string, PresetInfo>();
            this.loger.toFile("Getting Nodes...", "104", "", 3);
            try
            {
                PTZNode[] nodes = this.PTZClient.GetNodes();
                foreach (PTZNode nodeInfo_ in nodes)
                {
                    // Every node is paired with the first configuration, not with the
                    // configuration whose NodeToken matches it.
                    NodeInfo nodeInfo = new NodeInfo(nodeInfo_, this.ptzConfig);
                    // A duplicate token makes Add throw. The catch below logs it and the remaining
                    // nodes are skipped, but isPTZ stays true if an earlier node was added.
                    this.ptzNodes.Add(nodeInfo.Token, nodeInfo);
                    this.isPTZ = true;
                }
            }
            catch (Exception ex)
            {
                this.loger.toFile("Ex:" + ex.Message, "104", "", 3);
            }
        }

        /// <summary>
        /// Returns true whenever GetPresets succeeds, even with an empty list. The presets are
        /// discarded and hasPresetsCapability is not set.
        /// </summary>
        public bool PresetCapability(string mediaProfile)
        {
            try
            {
                PTZPreset[] presets = this.PTZClient.GetPresets(mediaProfile);
                return true;
            }
            catch (Exception ex)
            {
                this.loger.toFile("Ex:" + ex.Message, "104", "", 3);
                return false;
            }
        }

        public void RemovePreset(string presetName)
        {
            this.loger.toFile("Removing Preset: " + presetName, "104", "", 3);
            // Runs on a background task and returns immediately. Errors inside the task are
            // logged.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The first preset whose Name equals presetName exactly (ordinal,
                    // case-sensitive) is used. If none matches, the token of the new empty
                    // PTZPreset is sent.
                    PTZPreset presetTemp = new PTZPreset();
                    PTZPreset[] presetArray = this.PTZClient.GetPresets(this.mediaProfile.token);
                    foreach (PTZPreset item in presetArray)
                    {
                        if (item.Name == presetName)
                        {
                            presetTemp = item;
                            break;
                        }
                    }
                    this.PTZClient.RemovePreset(this.mediaProfile.token, presetTemp.token);
                }
                catch (Exception ex)
                {
                    this.loger.toFile("Ex:" + ex.Message, "104", "", 3);
                }
            });
        }

        public void MoveToPreset(string presetName)
        {
            this.loger.toFile("Moving to Preset: " + presetName, "104", "", 3);
            // Same name lookup as RemovePreset. An empty PTZSpeed is sent, so no speed values are
            // given to the camera.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    PTZPreset presetTemp = new PTZPreset();
                    PTZPreset[] presetArray = this.PTZClient.GetPresets(this.mediaProfile.token);
                    foreach (PTZPreset item in presetArray)
                    {
                        if (item.Name == presetName)
                        {
                            presetTemp = item;
                            break;
                        }
                    }
                    this.PTZClient.GotoPreset(this.mediaProfile.token, presetTemp.token, new PTZSpeed());
                }
                catch (Exception ex)
                {
                    this.loger.toFile("Ex:" + ex.Message, "104", "", 3);
                }
            });
        }

        public void GoToHomePosition()
        {
            this.loger.toFile("Moving to Home position", "104", "", 3);
            // This task has no try/catch, so an exception from GotoHomePosition stays in the
            // discarded task and is not logged.
            Task.Factory.StartNew(() =>
            {
                this.PTZClient.GotoHomePosition(this.mediaProfile.token, new PTZSpeed());
            });
        }

        public void ChangePreset(string presetName)
        {
            loger.toFile("Changing Preset: " + presetName, "104", "", 3);
            // Overwrites the matched preset with the current position by calling SetPreset with
            // its existing token. Errors are logged.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    PTZPreset presetTemp = new PTZPreset();
                    PTZPreset[] presetArray = this.PTZClient.GetPresets(this.mediaProfile.token);
                    foreach (PTZPreset item in presetArray)
                    {
                        if (item.Name == presetName)
                        {
                            presetTemp = item;
                            break;
                        }
                    }
                    // If no preset has that name, this is the token of a new empty PTZPreset.
                    string value = presetTemp.token;
                    this.PTZClient.SetPreset(this.mediaProfile.token, presetName, ref value);
                }
                catch (Exception ex)
                {
                    this.loger.toFile("Ex:" + ex.Message, "104", "", 3);
                }
            });
        }

        public void CreatePreset(string presetName)
        {
            loger.toFile("Creating Preset: " + presetName, "104", "", 3);
            Task.Factory.StartNew(() =>
            {
                try
                {
                    PTZPreset presetTemp = new PTZPreset();
                    // Passing a null token asks SetPreset to create a new preset, and the token
                    // the camera assigns comes back through the ref argument.
                    string value = null;
                    this.PTZClient.SetPreset(this.mediaProfile.token, presetName, ref value);
                    PTZPreset[] presetArray = this.PTZClient.GetPresets(this.mediaProfile.token);
                    // The new preset is the one with the token the camera returned.
                    presetTemp = presetArray.First(p => p.token == value);
                    var presetInfo = new PresetInfo(presetTemp);
                    if (PresetCreated != null)
                        PresetCreated(presetInfo);
                }
                catch (Exception ex)
                {
                    this.loger.toFile("Ex:" + ex.Message, "104", "", 3);
                }
            });
        }

        /// <summary>
        /// Adds to the table without clearing it, so loading the same presets again throws on the
        /// first duplicate token and stops there. If LookupNodes has not created the table, the
        /// resulting exception is also only logged.
        /// </summary>
        public void LoadPresets(string mediaProfileToken)
        {
            loger.toFile("Getting Presets...", "104", "", 3);
            try
            {
                PTZPreset[] presets = this.PTZClient.GetPresets(mediaProfileToken);
                PresetInfo presetInfo;
                foreach (PTZPreset nodeInfo_ in presets)
                {
                    presetInfo = new PresetInfo(nodeInfo_);
                    this.ptzPresets.Add(nodeInfo_.token, presetInfo);
                }
            }
            catch (Exception ex)
            {
                this.loger.toFile("Exeception Loading presets:" + ex.Message, "104", "", 3);
            }
        }

        /// <summary>
        /// Returns the table's live value collection, not a copy, so later loads show through an
        /// enumeration taken earlier.
        /// </summary>
        public IEnumerable<PresetInfo> PtzPresets
        {
            get
            {
                if (this.ptzPresets == null)
                {
                    return null;
                }
                return this.ptzPresets.Values;
            }
        }

        /// <summary>
        /// Non-generic form for COM callers through IClient; it returns the same values as the
        /// generic property.
        /// </summary>
        IEnumerable IClient.PtzPresets
        {
            get
            {
                if (this.ptzPresets == null)
                {
                    return null;
                }
                return this.ptzPresets.Values;
            }
        }

        public IEnumerable<NodeInfo> PtzNodes
        {
            get
            {
                if (this.ptzNodes == null)
                {
                    return null;
                }
                return this.ptzNodes.Values;
            }
        }

        IEnumerable IClient.PtzNodes
        {
            get
            {
                if (this.ptzNodes == null)
                {
                    return null;
                }
                return this.ptzNodes.Values;
            }
        }

        /// <summary>
        /// getPTZController does not assign this field, so setLogSeverity reaches a controller only
        /// if outside code stores one here.
        /// </summary>
        public Controller controller;
        /// <summary>
        /// Picks the first configuration whose NodeToken equals the node's token, and returns null
        /// if none does. The Controller constructor queries the camera for status and configuration
        /// options, so this call blocks on the network.
        /// </summary>
        public Controller getPTZController(NodeInfo PTZNode)
        {
            foreach (PTZConfiguration config_ in this.ptzConfigs)
            {
                if (config_.NodeToken != PTZNode.Token) continue;

                Controller controller_ = new Controller(this.PTZClient, this.mediaProfile, config_);
                return controller_;
            }
            return null;
        }

        /// <summary>
        /// Changes the level only for the stored controller and the node wrappers, not for this
        /// client's own logger or for preset wrappers.
        /// </summary>
        public void setLogSeverity(int severity_)
        {
            if (controller != null)
                controller.loger.severity = severity_;
            if (ptzNodes != null)
            {
                foreach (KeyValuePair<string, NodeInfo> item in ptzNodes)
                {
                    item.Value.loger.severity = severity_;
                }
            }
        }

        public void Reverse()
        {
            try
            {
                if (this.ptzConfig != null && this.hasReverse)
                {
                    // A new Extension replaces the whole existing one, so the request carries only
                    // the Reverse setting and no EFlip setting.
                    this.ptzConfig.Extension = new PTZConfigurationExtension();
                    this.ptzConfig.Extension.PTControlDirection = new PTControlDirection();
                    this.ptzConfig.Extension.PTControlDirection.Reverse = new Reverse();
                    this.ptzConfig.Extension.PTControlDirection.Reverse.Mode = ReverseMode.OFF;
                    // Sends the opposite of the tracked state, for example ReverseState false
                    // sends ON and then becomes true.
                    if (this.ReverseState)
                    {
                        this.ptzConfig.Extension.PTControlDirection.Reverse.Mode = ReverseMode.OFF;
                    }
                    else
                    {
                        this.ptzConfig.Extension.PTControlDirection.Reverse.Mode = ReverseMode.ON;
                    }
                    // The second argument is ForcePersistence. ReverseState flips only after this
                    // call returns, so a failed request leaves the tracked state unchanged.
                    this.PTZClient.SetConfiguration(this.ptzConfig, true);
                    this.ReverseState = !this.ReverseState;
                    this.loger.toFile("Changed Reverse state to: " + this.ReverseState, "104", "", 3);
                }
            }
            catch (Exception ex)
            {
                this.loger.toFile("Reverse - Ex:" + ex.Message, "104", "", 3);
            }
        }

        public void EFlip()
        {
            try
            {
                if (this.ptzConfig != null && this.hasEFlip)
                {
                    // Built the same way as in Reverse: the new Extension carries only the EFlip
                    // setting, and EFlipState flips only after SetConfiguration succeeds.
                    this.ptzConfig.Extension = new PTZConfigurationExtension();
                    this.ptzConfig.Extension.PTControlDirection = new PTControlDirection();
                    this.ptzConfig.Extension.PTControlDirection.EFlip = new EFlip();
                    this.ptzConfig.Extension.PTControlDirection.EFlip.Mode = EFlipMode.OFF;
                    if (this.EFlipState)
                    {
                        this.ptzConfig.Extension.PTControlDirection.EFlip.Mode = EFlipMode.OFF;
                    }
                    else
                    {
                        this.ptzConfig.Extension.PTControlDirection.EFlip.Mode = EFlipMode.ON;
                    }
                    this.PTZClient.SetConfiguration(this.ptzConfig, true);
                    this.EFlipState = !this.EFlipState;
                    this.loger.toFile("Changed EFlip state to: " + this.EFlipState, "104", "", 3);
                }
            }
            catch (Exception ex)
            {
                this.loger.toFile("EFlip - Ex:" + ex.Message, "104", "", 3);
            }
        }
    }
}
