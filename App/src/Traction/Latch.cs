/*
 * Latch over an er value with a timed hold. From the released state er.eo it engages any non-eo
 * request at once. Leaving an engaged state first holds for holdOffset units of the clock's ceh
 * and then falls back to eo. Update must be called repeatedly with the requested state, and it
 * raises Held, Reset and Engaged as these transitions happen.
 */
using System;
using App.Catalog;
using App.Control;

namespace App.Traction
{
	public class Latch
	{
		#region Constructeurs

		public Latch(an clock)
		{
			this.clock = clock;
		}
		#endregion
		#region Evénements

		public class LatchEventArgs : System.EventArgs
		{
			public LatchEventArgs(er state)
			{
				this.state = state;
			}
			public er State { get { return state; } set { state = value; } }
			private er state;
		}
		public delegate void LatchHandler(object sender, LatchEventArgs e);

		public event System.EventHandler Reset;
		public event System.EventHandler Engaged;
		public event System.EventHandler Held;

		protected virtual void OnReset()
		{
			if (Reset != null)
				Reset(this, new LatchEventArgs(state));
		}
		protected virtual void OnEngaged()
		{
			if (Engaged != null)
				Engaged(this, new LatchEventArgs(state));
		}
		protected virtual void OnHeld()
		{
			if (Held != null)
				Held(this, new LatchEventArgs(state));
		}
		#endregion
		#region Méthodes publiques

		public void Release()
		{
			state = er.eo;
			// Reset fires before held is cleared, so handlers still see the old IsHeld.
			OnReset();
			held = false;
		}
		public void Update(er requested, int pending)
		{
			// The hold starts once, and later requests during it do not extend it. With HoldOffset
			// 50 at ceh 200, the latch returns to eo at ceh 250.
			if (state != er.eo && requested != state && !held)
			{
				holdUntil = clock.ceh + holdOffset;
				held = true;
				OnHeld();
			}
			if (held && clock.ceh >= holdUntil)
			{
				held = false;
				state = er.eo;
				OnReset();
			}
			// PendingValue is captured only while released, so it stays frozen at its engagement
			// value while engaged.
			if (state == er.eo)
				pendingValue = pending;
			// A new request can engage in the same call in which the hold expired.
			if (requested != er.eo && state == er.eo && !held)
			{
				state = requested;
				OnEngaged();
			}
		}
		#endregion
		#region Propriétés publiques

		public er State
		{ get {
				return state;
			} }
		public bool IsHeld
		{ get {
				return held;
			} }
		public int PendingValue
		{ get {
				return pendingValue;
			} }
		public int HoldOffset
		{ get {
				return holdOffset;
			} set {
				holdOffset = value;
			} }
		#endregion
		#region Variables privées

		private an clock;
		private er state = er.eo;
		private int holdUntil = 0;
		private bool held = false;
		private int pendingValue = 0;
		private int holdOffset = 0;
		#endregion
	}
}
