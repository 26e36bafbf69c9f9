using System;
using System.Runtime.InteropServices;

namespace dorraNo.Console.IOEngine
{
    /// <summary>
    /// WriteOnce: the value is given at creation only. Advanced: shown only to advanced users.
    /// </summary>
    [Flags]
    [Guid("AC83466B-D03D-466D-8369-9283F128BFE3")]
    [ComVisible(true)]
    public enum ParameterInfoFlags
    {
        None = 0,
        WriteOnce = 1,
        Advanced = 2
    }
}
