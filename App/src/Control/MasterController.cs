/*
 * Keeps a master-control state made of a position, a handle, a notch and a target, each clamped to
 * its own range. A setter raises an event only when the clamped value differs from the stored one.
 * Position changes raise NotchChanged and Handle changes raise PositionChanged, each carrying the
 * signed step. Notch raises Changed. Target drives Handle to the same value and Position to its
 * negation. Reset writes the fields directly, so it raises no events.
 */
using System;
using l;
using n;
using App.Dynamics;

namespace App.Control
{
	public class MasterController
	{
		#region Constructeurs

		/// <summary>
		/// The limits object supplies crd, cqu and cqv, which bound the Position, Handle and Target
		/// setters.
		/// </summary>
		public MasterController(em limits)
		{
			this.limits = limits;
		}
		#endregion
		#region Evénements

		public class MasterEventArgs : System.EventArgs
		{
			private int value;
			public MasterEventArgs(int value)
			{
				this.value = value;
			}
			public int Value
			{ get {
					return value;
			} }
		}
		public delegate void MasterHandler(object sender, MasterEventArgs e);

		public event MasterHandler NotchChanged;
		public event MasterHandler PositionChanged;
		public event System.EventHandler Changed;

		private void OnNotchChanged(int change)
		{
			if (NotchChanged != null)
				NotchChanged(this, new MasterEventArgs(change));
		}
		private void OnPositionChanged(int change)
		{
			if (PositionChanged != null)
				PositionChanged(this, new MasterEventArgs(change));
		}
		private void OnChanged()
		{
			if (Changed != null)
				Changed(this, System.EventArgs.Empty);
		}
		#endregion
		#region Méthodes publiques

		public void Reset()
		{
			Reset(0, 0);
		}
		/// <summary>
		/// Delta and HandleDelta read 0 afterwards. Target is stored as -position, the same sign
		/// relation the Target setter keeps between Target and Position.
		/// </summary>
		public void Reset(int notch, int position)
		{
			this.notch = notch;
			handle = 0;
			handleDelta = 0;
			this.position = position;
			delta = 0;
			target = -position;
		}
		#endregion
		#region Propriétés publiques

		public int Position
		{ get {
				return position;
			} set {
				// The range is 0..limits.crd. With crd 5 and position 2, setting 8 stores 5 and
				// Delta becomes 3. Delta is overwritten even when nothing changes, so it reads 0
				// after a no-op set.
				int clamped = System.Math.Min(System.Math.Max(value, 0), limits.crd);
				delta = clamped - position;
				if (delta != 0)
				{
					position = clamped;
					OnNotchChanged(delta);
				}
			} }
		public int Delta
		{ get {
				return delta;
			} }
		public int Handle
		{ get {
				return handle;
			} set {
				// The range is -cqv..cqu. HandleDelta keeps the clamped step, and it is reset to 0
				// when the value is unchanged.
				int clamped = System.Math.Min(System.Math.Max(value, -limits.cqv), limits.cqu);
				handleDelta = clamped - handle;
				if (handleDelta != 0)
				{
					handle = clamped;
					OnPositionChanged(handleDelta);
				}
			} }
		public int HandleDelta
		{ get {
				return handleDelta;
			} }
		public int Notch
		{ get {
				return notch;
			} set {
				// Only -1, 0 or 1 can be stored. Setting 3 stores 1, and setting -7 stores -1.
				int clamped = System.Math.Min(System.Math.Max(value, -1), 1);
				if (clamped != notch)
				{
					notch = clamped;
					OnChanged();
				}
			} }
		public int Target
		{ get {
				return target;
			} set {
				// The range is -crd..cqu. Target -2 sets Handle to max(-2, -cqv) and Position to
				// 2. Target 3 sets Handle 3 (within cqu) and Position -3, which Position then
				// clamps to 0.
				int clamped = System.Math.Min(System.Math.Max(value, -limits.crd), limits.cqu);
				if (target != clamped)
				{
					target = clamped;
					Handle = target;
					Position = -target;
				}
			} }
		public em Limits
		{ get {
				return limits;
			} set {
				limits = value;
			} }
		#endregion
		#region Variables privées

		private em limits = new em();
		private int position = 0;
		private int handle = 0;
		private int notch = 0;
		private int target = 0;
		private int delta = 0;
		private int handleDelta = 0;
		#endregion
	}
}
