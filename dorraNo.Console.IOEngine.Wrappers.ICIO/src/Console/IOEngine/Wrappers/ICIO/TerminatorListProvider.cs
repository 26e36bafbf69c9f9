/*
 * Supplies a fixed set of four line-terminator choices as an IValueList, each pairing a short key
 * with a readable description; Count and the enumerator have to describe the same items.
 */
using System;
using System.Collections.Generic;
 
namespace dorraNo.Console.IOEngine.Wrappers.ICIO
{
    internal class TerminatorListProvider : IValueList
    {
        public int Count
        {
            // Hard-coded to match the four items yielded below, so adding or removing an item
            // means updating this value too.
            get { return 4; }
        }
 
        public IEnumerator<ValueListItem> GetEnumerator()
        {
            yield return new ValueListItem("none", "No line terminator");
            yield return new ValueListItem("cr", "Carriage return only (CR)");
            yield return new ValueListItem("lf", "Line feed only (LF)");
            yield return new ValueListItem("crlf", "Carriage return, line feed pair (CRLF)");
        }

        public System.Collections.IEnumerator GetEnumerator2()
        {
            return GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
