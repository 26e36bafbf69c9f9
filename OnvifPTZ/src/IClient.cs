/*
 * Declares the dual COM interface through which a client drives a PTZ camera. It covers capability
 * flags and on/off states for electronic flip and reverse, and presets and nodes as plain
 * enumerables. Preset operations take a preset name, while PresetCapability and LoadPresets take a
 * media profile. It also offers home-position moves, a Controller per node, and an integer log
 * severity.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace OnvifPTZ
{
    /// <summary>
    /// COM interface of OnvifPTZ.Client.
    /// </summary>
    [Guid("057434e8-b938-4aa3-a83e-42f2296d7acb")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IClient
    {
        bool isPTZ { get; set; }
        bool hasEFlip { get; set; }
        bool hasReverse { get; set; }
        bool EFlipState { get; set; }
        bool ReverseState { get; set; }

        IEnumerable PtzPresets { get; }

        IEnumerable PtzNodes { get; }

        bool PresetCapability(string mediaProfile);

        void LoadPresets(string mediaProfileToken);

        void CreatePreset(string presetName);

        void ChangePreset(string presetName);

        void MoveToPreset(string presetName);

        void RemovePreset(string presetName);

        void GoToHomePosition();

        Controller getPTZController(NodeInfo PTZNode);

        void Reverse();

        void EFlip();

        void setLogSeverity(int severity_);
    }
}
