// Stand-in for Vehicle Physics Pro's data bus and gearbox settings (not available here): the bus keeps the
// int value set per channel and index; the gearbox settings keep what is set.
using System.Collections.Generic;

namespace VehiclePhysics
{
	public class DataBus
	{
		readonly Dictionary<long, int> values = new Dictionary<long, int>();

		public int Get(int channel, int index)
		{
			int value;
			return values.TryGetValue(((long)channel << 32) | (uint)index, out value) ? value : 0;
		}

		public void Set(int channel, int index, int value)
		{
			values[((long)channel << 32) | (uint)index] = value;
		}
	}

	public class Gearbox
	{
		public enum Type { Manual, Automatic }

		[System.Serializable]
		public class Settings
		{
			public Type type = Type.Automatic;
			public bool autoShift = true;
			public bool allowParkInManual = true;
		}
	}
}
