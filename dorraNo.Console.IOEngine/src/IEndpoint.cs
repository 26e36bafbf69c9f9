using System.Runtime.InteropServices;

namespace dorraNo.Console.IOEngine
{
    /// <summary>
    /// A leaf of the tree holding one value.
    /// </summary>
    [Guid("BAF17414-D904-491D-9ADE-30289B7E64D3")]
    [ComVisible(true)]
    public interface IEndpoint : IContainedItem
    {
        object Value { get; set; }

        bool ReadOnly { get; }

        ValueType ValueType { get; }

        /// <summary>
        /// The values the endpoint takes, or null when any value of its type will do.
        /// </summary>
        IValueList ValueList { get; }

        ValueListItem DefaultValue { get; }
    }
}
