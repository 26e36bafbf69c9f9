using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace dorraNo.Console.IOEngine
{
    /// <summary>
    /// Lists connection profiles a library offers beside its ConnectionInfoAttributes.
    /// ConnectionFactory creates each provider with its public parameterless constructor.
    /// </summary>
    [Guid("93A9BA19-BC19-4A49-A2BD-9B9D419A560F")]
    [ComVisible(true)]
    public interface IConnectionInfoProvider : IEnumerable<ConnectionInfo>
    {
    }
}
