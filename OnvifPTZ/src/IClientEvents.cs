using System.Runtime.InteropServices;

namespace OnvifPTZ
{
    /// <summary>
    /// The events OnvifPTZ.Client raises to COM callers.
    /// </summary>
    [Guid("9302d3c2-a519-4e7a-b1c7-af8517f86db4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface IClientEvents
    {
        [DispId(1)]
        void PresetCreated(PresetInfo preset);
    }
}
