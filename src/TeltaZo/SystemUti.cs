/*
 * Reads the machine's memory counters through a WMI query on Win32_OperatingSystem and returns the
 * first result as a Memory object. Each of the four counters is wrapped in a Unit, which keeps the
 * raw kilobyte figure and derives megabyte and gigabyte views by dividing by 1024.
 */
using System;
using System.Management;
using System.Web;


namespace TeltaZo
{
	public static class SystemUti
	{
		/// <summary>
		/// Restit Stats tutta la memoria usata dal computer
		/// </summary>
		public static Memory MemoryInfo()
		{
			using (var win32Info = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
			{
				using (var win32GetValuesCollection = win32Info.Get())
				{
					foreach (var val in win32GetValuesCollection)
					{
						// Returns on the first result object, so any further objects are ignored.
						return new Memory()
						{
							totalVisibleMemorySize = new Memory.Unit(val["TotalVisibleMemorySize"]),
							freePhysicalMemory = new Memory.Unit(val["FreePhysicalMemory"]),
							totalVirtualMemorySize = new Memory.Unit(val["TotalVirtualMemorySize"]),
							freeVirtualMemory = new Memory.Unit(val["FreeVirtualMemory"])
						};
					}
				}
			}

			// Reached only when the query yields no objects at all.
			throw new Exception("Info memoria pc non restituite");
		}
	}

	public class Memory
	{
		public Unit totalVisibleMemorySize;
		public Unit freePhysicalMemory;
		public Unit totalVirtualMemorySize;
		public Unit freeVirtualMemory;


		/// <summary>
		/// Converte tutto da Kilobyte per a Megabyte/Gigabyte
		/// </summary>
		public class Unit
		{
			private readonly float _value;

			internal Unit(Object value)
			{
				// Values above the uint range make Convert.ToUInt32 throw an OverflowException.
				this._value = Convert.ToUInt32(value);
			}

			public float kb { get { return _value; } }
			/// <summary>
			/// With 8388608 kb this gives 8192 mb, and gb then gives 8.
			/// </summary>
			public float mb { get { return (_value / 1024); } }
			public float gb { get { return (_value / 1024 / 1024); } }
		}
	}
}
