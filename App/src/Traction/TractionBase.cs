/*
 * Base for traction components. Each Update pushes the master controller's Position into a
 * DelayBuffer once per ceg unit of the clock and reads back the delayed value. Subclasses
 * therefore see the controller input lagging by the buffer length, which is 12 slots for the
 * default 200 ms. The class also holds the curve, mass factor, mode objects, brake model and
 * source for subclasses.
 */
using App.Catalog;
using App.Events;
using App.Control;
using App.Dynamics;

namespace App.Traction
{
	public abstract class TractionBase
	{
		#region Constructeurs

		public TractionBase(an clock)
		{
			this.clock = clock;
		}
		#endregion
		#region Méthodes

		public virtual void Update()
		{
			// The controller must be set before the first Update. A ceg of 0 leaves delayedValue
			// at the buffer's current output.
			delay.Push(controller.Position, clock.ceg);
			delayedValue = delay.Output;
		}
		#endregion
		#region Propriétés publiques

		public eh Source
		{ get {
				return source;
			} set {
				source = value;
			} }
		public float[] Curve
		{ set {
				curve = value;
			} }
		public float Mass
		{ set {
				massFactor = value;
			} }
		public eg TractionMode
		{ get {
				return tractionMode;
			} set {
				tractionMode = value;
			} }
		public eg BrakeMode
		{ get {
				return brakeMode;
			} set {
				brakeMode = value;
			} }
		public eg CoastMode
		{ get {
				return coastMode;
			} set {
				coastMode = value;
			} }
		public BrakeModel Brake
		{ get {
				return brake;
			} set {
				brake = value;
			} }
		public MasterController Controller
		{ get {
				return controller;
			} set {
				controller = value;
			} }
		#endregion
		#region Variables protégées

		protected MasterController controller;
		protected DelayBuffer delay = new DelayBuffer(200);
		protected an clock;
		protected BrakeModel brake;
		protected eg tractionMode;
		protected eg brakeMode;
		protected eg coastMode;
		protected eh source;
		protected int delayedValue = 0;
		protected float massFactor = 440000;
		/// <summary>
		/// Ten points rise in steps of about 0.133 up to 0.8, then reach 0.9 and 1, and repeat 1 at
		/// the top.
		/// </summary>
		protected float[] curve = {0, 0.133f, 0.267f, 0.4f, 0.533f, 0.667f, 0.8f, 0.9f, 1, 1
}
		;
		#endregion
		#region Méthodes publiques

		/// <summary>
		/// Resizing replaces the buffer, so the delayed value reads 0 until enough pushes refill
		/// it.
		/// </summary>
		public void SetDelay(int milliseconds)
		{
			delay.SetDelay(milliseconds);
		}
		#endregion
	}
}
