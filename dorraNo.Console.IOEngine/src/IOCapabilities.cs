using System;
using System.Runtime.InteropServices;

namespace dorraNo.Console.IOEngine
{
    /// <summary>
    /// What a contained item can do beyond holding values.
    /// </summary>
    [Flags]
    [Guid("A7F99670-3D8B-4F91-A1DA-6EC7A210AB90")]
    [ComVisible(true)]
    public enum IOCapabilities
    {
        None = 0,
        Sense = 1
    }
}
