namespace Evtarel.Bve {
	/// <summary>
	/// Values 0 to 5 line up with the six entries of each Axis row.
	/// </summary>
	public enum AxisKeys {
		Down = 0,
		Return = 1,
		Up = 2,
		Min = 3,
		Neutral = 4,
		Max = 5,
	}
	public enum SwitchKeys {
		Horn0 = 0,
		Horn1 = 1,
		ConstSpeed = 2,
	}
	public enum SimulationKeys {
		ViewUp = 0,
		ViewDown = 1,
		ViewLeft = 2,
		ViewRight = 3,
		ViewReturn = 4,
		ViewTele = 5,
		ViewWide = 6,
		ViewSwitch = 7,
		TimeTable = 8,
		Reload = 9,
		SpeedChange = 10,
		FastForward = 11,
		Pause = 12,
	}
	/// <summary>
	/// A struct holding array references: plain copies share the arrays, so use Clone for an
	/// independent copy.
	/// </summary>
	public struct KeyAssignment {
		public int[][] Axis { get; set; }
		public int[] Switch { get; set; }
		public int[] Ats { get; set; }
		public int[] Simulation { get; set; }

		/// <summary>
		/// Deep copy; null arrays and null Axis rows stay null.
		/// </summary>
		public KeyAssignment Clone() {
			KeyAssignment ret = new KeyAssignment();
			if (this.Axis != null) {
				ret.Axis = new int[this.Axis.Length][];
				for (int i = 0; i < this.Axis.Length; i++) {
					if (this.Axis[i] != null) {
						ret.Axis[i] = (int[])this.Axis[i].Clone();
					}
				}
			}
			if (this.Switch != null) {
				ret.Switch = (int[])this.Switch.Clone();
			}
			if (this.Ats != null) {
				ret.Ats = (int[])this.Ats.Clone();
			}
			if (this.Simulation != null) {
				ret.Simulation = (int[])this.Simulation.Clone();
			}
			return ret;
		}

		/// <summary>
		/// Builds new arrays on each call, so changing the result never alters later defaults.
		/// </summary>
		public static KeyAssignment Default {
			get {
				KeyAssignment ret = new KeyAssignment();
				ret.Axis = new int[4][];
				ret.Axis[0] = new int[] { 0x28, 0, 0x26, 0, 0, 0 };
				ret.Axis[1] = new int[] { 'Q', 'A', 'Z', 0, 0, 0 };
				ret.Axis[2] = new int[] { 0, 0xbc, 0xbe, 0, 0, 0xbf };
				ret.Axis[3] = new int[] { 'Q', 'A', 'Z', '1', 0, 0 };
				ret.Switch = new int[] { 0xd, 0x6b, 0x08 };
				ret.Ats = new int[] { 0x20, 0x2d, 0x2e, 0x24, 0x23, 0x21, 0x22, '2', '3', '4', '5', '6', '7', '8',
					'9', '0' };
				ret.Simulation = new int[] { 'h', 'b', 'd', 'f', 'e', 'n', '`', 'V', 'r', 't', 'v', 'w', 'P' };
				return ret;
			}
		}
	}
}
