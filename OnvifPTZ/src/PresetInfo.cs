/*
 * Wraps one camera preset for COM callers, exposing its name, token and stored pan, tilt and zoom.
 */
using Loging;
using OnvifPTZ.PTZ;
using System.Runtime.InteropServices;

namespace OnvifPTZ
{
    [ComVisible(true)]
    [Guid("076a3eb0-64c7-43f6-9092-f04b85fb6bda")]
    [ComDefaultInterface(typeof(IPresetInfo))]
    public class PresetInfo : IPresetInfo
    {
        private PTZPreset preset;

        public string Name
        {
            get
            {
                return this.preset.Name;
            }
        }
        public string Token
        {
            get { return this.preset.token; }
        }
        /// <summary>
        /// These read through to the wrapped preset on each access, so the values are those from
        /// the GetPresets call that produced it.
        /// </summary>
        public float PanTilt_x
        {
            get { return this.preset.PTZPosition.PanTilt.x; }
        }
        public float PanTilt_y
        {
            get { return this.preset.PTZPosition.PanTilt.y; }
        }
        public float Zoom_x
        {
            get { return this.preset.PTZPosition.Zoom.x; }
        }
        public Writer loger { get; set; }

        public PresetInfo(PTZPreset preset_)
        {
            loger = new Writer("OnvifPTZ");
            this.preset = preset_;
        }

        public void moveToPreset()
        {
        }
    }
}
