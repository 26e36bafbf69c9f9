/*
 * Represents one port of a driver-backed device as an endpoint. The owning device wrapper builds
 * one per port, passing the port's index, name, direction and value type. A caller's write is
 * converted to the port's value type, queued on the owner by index, and then stored locally. A
 * polled value from the owner arrives through UpdateValue, which stores it without queueing a
 * write back to the device.
 */
using System;
using System.Runtime.InteropServices;

namespace dorraNo.Console.IOEngine.Wrappers.ICIO
{
	/// <summary>
	/// Wraps a single port of a device driven by an IODeviceWrapper. Instances are created by the
	/// IODeviceWrapper for each port when the device is connected, or when a port is added to it.
	/// </summary>
	[ComVisible(true), Guid("080774BB-647B-47C7-8917-2AE151FC5E60")]
	public class IODevicePortWrapper : EndpointBase
	{
		private IODeviceWrapper owner = null;
		private int index = -1;
		private string name = "";
		private bool readOnly = false;
		private ValueType valueType = ValueType.Unknown;

		private Type valueListType;

		internal IODevicePortWrapper(IODeviceWrapper owner, int index, string name, bool readOnly, ValueType valueType, Type valueListType)
		{
			this.owner = owner;
			this.index = index;
			this.name = name;
			this.readOnly = readOnly;
			this.valueType = valueType;
			this.valueListType = valueListType;
		}

		public override string ID
		{
			get { return index.ToString(); }
		}

		public override string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Conversion examples: a Numeric port given the string "true" stores the bool true, while
		/// "12" becomes the int 12. A Decimal port given "2" becomes the double 2. Text that cannot
		/// be parsed throws before anything is queued, and Unknown ports pass the value through
		/// unchanged.
		/// </summary>
		protected override void SetValue(object value)
		{
			switch (this.valueType)
			{
				case ValueType.Bool:
					if (!(value is bool))
						value = bool.Parse(value.ToString());
					break;
				case ValueType.Text:
					value = value.ToString();
					break;
				case ValueType.Numeric:
					if (!(value is byte || value is short || value is int))
					{
						bool boolstatus;
						if (bool.TryParse(value.ToString(), out boolstatus))
							value = boolstatus;
						else
							value = int.Parse(value.ToString());
					}
					break;
				case ValueType.Decimal:
					if (!(value is byte || value is short || value is int || value is float || value is double))
						value = double.Parse(value.ToString());
					break;
			}

			owner.SetValue(index, value);
			base.SetValue(value);
		}

		internal void UpdateValue(object value)
		{
			base.SetValue(value);
		}

		public override bool ReadOnly
		{
			get { return this.readOnly; }
		}

		public override ValueType ValueType
		{
			get { return this.valueType; }
		}

		/// <summary>
		/// A new list instance is created on every read when a list type was given.
		/// </summary>
		public override IValueList ValueList
		{
			get
			{
				if (valueListType == null)
					return base.ValueList;
				else
					return (IValueList)Activator.CreateInstance(valueListType);
			}
		}

		public override ValueListItem DefaultValue
		{
			get
			{
				if (valueListType != null)
				{
					if (valueListType == typeof(AxxessIDDoorValueList))
						return AxxessIDDoorValueList.DefaultValue;
				}

				return base.DefaultValue;
			}
		}
	}
}
