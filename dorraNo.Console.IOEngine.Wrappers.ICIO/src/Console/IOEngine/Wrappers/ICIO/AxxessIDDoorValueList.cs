using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace dorraNo.Console.IOEngine.Wrappers.ICIO
{
	/// <summary>
	/// The values a door port of the AxxessID door driver takes.
	/// </summary>
	[ComVisible(true), Guid("C535CF78-7D5E-45FC-8904-E4097B979041")]
	public class AxxessIDDoorValueList : IValueList
	{
		/// <summary>
		/// A door is locked unless told otherwise.
		/// </summary>
		public static readonly ValueListItem DefaultValue = new ValueListItem("0", "Locked");

		private static readonly ValueListItem[] items = new ValueListItem[]
		{
			DefaultValue,
			new ValueListItem("1", "Unlocked"),
		};

		public int Count
		{
			get { return items.Length; }
		}

		public IEnumerator<ValueListItem> GetEnumerator()
		{
			return ((IEnumerable<ValueListItem>)items).GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}

		System.Collections.IEnumerator IValueList.GetEnumerator2()
		{
			return items.GetEnumerator();
		}
	}
}
