/*
 * Key tables store Windows Forms key codes as plain ints, with the enums below naming positions in
 * those tables. A zero entry equals Keys.None. Clone makes a deep copy. Default builds the
 * starting layout that Preferences overlays with stored keys.
 */
using System.Windows.Forms;

namespace Evtarel.Bve {
	/// <summary>
	/// Values 0 to 5 match the six positions in each Axis row that Default builds.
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
	public struct KeyAssignment {
		/// <summary>
		/// Jagged array: Default creates four rows of six entries each.
		/// </summary>
		public int[][] Axis { get; set; }
		public int[] Switch { get; set; }
		public int[] Ats { get; set; }
		public int[] Simulation { get; set; }

		/// <summary>
		/// Copying the struct by assignment shares its arrays, so this copies each array and each
		/// Axis row. A null array or null row stays null in the copy.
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
		/// Builds new arrays on every get, so changing a returned table never alters later results.
		/// </summary>
		public static KeyAssignment Default {
			get {
				KeyAssignment ret = new KeyAssignment();
				ret.Axis = new int[4][];
				ret.Axis[0] = new int[] { (int)Keys.Down, 0, (int)Keys.Up, 0, 0, 0 };
				ret.Axis[1] = new int[] { (int)Keys.Q, (int)Keys.A, (int)Keys.Z, 0, 0, 0 };
				ret.Axis[2] = new int[] { 0, (int)Keys.Oemcomma, (int)Keys.OemPeriod, 0, 0, (int)Keys.OemQuestion };
				ret.Axis[3] = new int[] { (int)Keys.Q, (int)Keys.A, (int)Keys.Z, (int)Keys.D1, 0, 0 };
				ret.Switch = new int[] { (int)Keys.Enter, (int)Keys.Add, (int)Keys.Back };
				ret.Ats = new int[] { (int)Keys.Space, (int)Keys.Insert, (int)Keys.Delete, (int)Keys.Home, (int)Keys.End, (int)Keys.PageUp,
					(int)Keys.PageDown, (int)Keys.D2, (int)Keys.D3, (int)Keys.D4, (int)Keys.D5, (int)Keys.D6, (int)Keys.D7, (int)Keys.D8,
					(int)Keys.D9, (int)Keys.D0 };
				ret.Simulation = new int[] { (int)Keys.NumPad8, (int)Keys.NumPad2, (int)Keys.NumPad4, (int)Keys.NumPad6, (int)Keys.NumPad5,
					(int)Keys.Decimal, (int)Keys.NumPad0, (int)Keys.V, (int)Keys.F3, (int)Keys.F5, (int)Keys.F7, (int)Keys.F8, (int)Keys.P };
				return ret;
			}
		}
	}
}
