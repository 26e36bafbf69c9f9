using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace dorraNo.Console.IOEngine
{
    /// <summary>
    /// A fixed list of the values a parameter or endpoint takes. GetEnumerator2 is the enumerator
    /// COM callers see.
    /// </summary>
    [Guid("920A8EB5-18B6-43C4-BF82-E240B8996D7B")]
    [ComVisible(true)]
    public interface IValueList : IEnumerable<ValueListItem>
    {
        int Count { get; }

        IEnumerator GetEnumerator2();
    }
}
