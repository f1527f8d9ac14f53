/*
 * Holds the mutable settings for driving a vehicle: handle position, notch count with upper and
 * lower bounds derived from it, a target, a step, a rate, the reverser position, and automatic and
 * emergency flags. Only Notches changes more than one field. UpperNotch can be changed only
 * through Notches.
 */
using System.Windows.Forms;

#pragma warning disable 1591

namespace App.Control
{
	public class DriveSettings
	{
		private int handle = 5;
		private int notches = 8;
		private int target = 0;
		private int upperNotch = 9;
		private int lowerNotch = 6;
		private int step = 1;
		private int rate = 1;
		private DriveSettings.ReverserPosition reverser = DriveSettings.ReverserPosition.Off;
		private bool isAutomatic = false;
		private bool isEmergency = false;

		public DriveSettings.ReverserPosition Reverser
		{
			get { return reverser; }
			set { reverser = value; }
		}

		public bool IsEmergency
		{
			get { return isEmergency; }
			set { isEmergency = value; }
		}

		public bool IsAutomatic
		{
			get { return isAutomatic; }
			set { isAutomatic = value; }
		}

		public int Handle
		{
			get { return handle; }
			set { handle = value; }
		}

		public int Target
		{
			get { return target; }
			set { target = value; }
		}

		/// <summary>
		/// Each assignment recomputes both bounds as one above and one below the count. For
		/// example, 8 gives an upper notch of 9 and a lower notch of 7.
		/// </summary>
		public int Notches
		{
			get { return notches; }
			set
			{
				notches = value;
				upperNotch = this.notches + 1;
				lowerNotch = this.notches - 1;
			}
		}

		public int UpperNotch
		{
			get { return upperNotch; }
		}

		/// <summary>
		/// A value set here stays only until the next Notches assignment, which overwrites it.
		/// </summary>
		public int LowerNotch
		{
			get { return lowerNotch; }
			set { lowerNotch = value; }
		}

		public int Step
		{
			get { return step; }
			set { step = value; }
		}

		public int Rate
		{
			get { return rate; }
			set { rate = value; }
		}


		public enum ReverserPosition
		{
			Off = 0,
			On = 1,
		}

	}
}

#pragma warning restore 1591
