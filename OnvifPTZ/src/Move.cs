using System.Runtime.InteropServices;

namespace OnvifPTZ
{
    /// <summary>
    /// The kind of move Controller.PanTiltZoom asks for; it sends Absolute and Relative moves.
    /// </summary>
    [Guid("bc04daa2-b327-4270-ba22-12a23127759c")]
    [ComVisible(true)]
    public enum Move
    {
        Absolute,
        Relative,
        Continuous
    }
}
