/*
 * Holds the parameter set for one gear step. Five named n.w entries sit in a SortedList under
 * fixed lowercase keys, alongside plain settings for setpoint, rate, mode, phase, stage, shift
 * delays, inertia and damping. The named accessors look up the same list, so replacing an entry
 * through Parameters changes what ForceValue and the others return. GearShifter reads Mode and the
 * two shift delays from the current step. TorqueCurve evaluates the five entries at a speed.
 */
using n;
using System.Collections.Generic;

namespace App.Parameters
{
	public class MotorParameters
	{
		#region Constructeurs

		public MotorParameters()
		{
			// SortedList.Add throws on a duplicate key, so each key exists once. The accessors
			// below throw KeyNotFoundException if an entry is later removed through Parameters.
			parameters = new System.Collections.Generic.SortedList<string, n.w>();
			parameters.Add("force", new n.w());
			parameters.Add("maxforce", new n.w());
			parameters.Add("current", new n.w());
			parameters.Add("maxcurrent", new n.w());
			parameters.Add("noloadcurrent", new n.w());
		}
		#endregion
		#region Propriétés publiques

		public System.Collections.Generic.SortedList<string, n.w> Parameters
		{ get {
				return parameters;
			} }
		public n.w ForceValue
		{ get {
				return parameters["force"];
			} }
		public n.w MaxForceValue
		{ get {
				return parameters["maxforce"];
			} }
		public n.w CurrentValue
		{ get {
				return parameters["current"];
			} }
		public n.w MaxCurrentValue
		{ get {
				return parameters["maxcurrent"];
			} }
		public n.w NoLoadCurrentValue
		{ get {
				return parameters["noloadcurrent"];
			} }
		public float ForceSetpoint
		{ get {
				return forceSetpoint;
			} set {
				forceSetpoint = value;
			} }
		public float ForceRate
		{ get {
				return forceRate;
			} set {
				forceRate = value;
			} }
		/// <summary>
		/// GearShifter copies Mode into the latch's HoldOffset whenever this step is selected.
		/// </summary>
		public int Mode
		{ get {
				return mode;
			} set {
				mode = value;
			} }
		public int Phase
		{ get {
				return phase;
			} set {
				phase = value;
			} }
		public int Stage
		{ get {
				return stage;
			} set {
				stage = value;
			} }
		/// <summary>
		/// ShiftUp adds this to the clock's ceh to set when the upshift may commit. ShiftDown uses
		/// ShiftDelayDown the same way.
		/// </summary>
		public int ShiftDelayUp
		{ get {
				return shiftDelayUp;
			} set {
				shiftDelayUp = value;
			} }
		public int ShiftDelayDown
		{ get {
				return shiftDelayDown;
			} set {
				shiftDelayDown = value;
			} }
		public float Inertia
		{ get {
				return inertia;
			} set {
				inertia = value;
			} }
		public float Damping
		{ get {
				return damping;
			} set {
				damping = value;
			} }
		#endregion
		#region Variables privées
		private System.Collections.Generic.SortedList<string, n.w> parameters;
		private float forceSetpoint = 0;
		private float forceRate = 0;
		private int mode = 0;
		private float inertia = 0;
		private float damping = 0;
		private int shiftDelayUp = 0;
		private int shiftDelayDown = 0;
		private int phase = 0;
		private int stage = 0;
		#endregion
	}
}
