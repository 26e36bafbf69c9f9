using System.Runtime.InteropServices;

namespace dorraNo.Console.IOEngine
{
    /// <summary>
    /// The kind of value an endpoint or a parameter holds.
    /// </summary>
    [Guid("6AA214BF-3271-4FDB-9B7A-31208E426EB3")]
    [ComVisible(true)]
    public enum ValueType
    {
        Unknown,
        Bool,
        Text,
        Numeric,
        Decimal
    }
}
