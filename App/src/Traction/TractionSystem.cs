/*
 * Builds the traction chain around one master controller, with GearShifter and TorqueCurve sharing
 * fj's latch ctg. The latch's Reset and Engaged events pick the active mode: tractionMode for
 * er.eq, brakeMode for er.ew, and none on release. ComputeForce advances throttle and drive. If a
 * mode is active, it feeds the mode the input, runs the regulator and returns fl's ctp times the
 * latch's PendingValue.
 */
using System;
using App.Catalog;
using App.Parameters;
using App.Control;
using App.Traction;

namespace App.Traction
{
	public class TractionSystem
	{
		#region Constructeurs

		public TractionSystem(an clock, MasterController master)
		{
			throttle = new fk(clock, master);
			drive = new fj(clock, throttle);
			// The shifter subscribes to the latch first, so on each latch event it reloads its
			// steps before OnLeverChanged runs.
			shifter = new GearShifter(clock, drive.ctg);
			torqueCurve = new TorqueCurve(clock, drive.ctg, shifter);
			force = new fl(torqueCurve);
			regulator = new fq(clock, drive, shifter, torqueCurve, force);
			tractionMode = new gj(throttle, shifter, torqueCurve);
			brakeMode = new gk(throttle, shifter, torqueCurve);
			sensor = new gl();
			// Both events share one handler, which reads the latch's state rather than the event
			// arguments.
			drive.ctg.Reset += new System.EventHandler(OnLeverChanged);
			drive.ctg.Engaged += new System.EventHandler(OnLeverChanged);
		}
		#endregion
		#region Méthodes publiques

		public void OnLeverChanged(object sender, System.EventArgs e)
		{
			switch (drive.ctg.State)
			{
			case er.eq:
				activeMode = tractionMode;
				break;
			case er.ew:
				activeMode = brakeMode;
				break;
			case er.eo:
			default:
				// The regulator's bzy is called before the mode is cleared.
				regulator.bzy();
				activeMode = null;
				break;
			}
		}
		public void SetSource(eh source)
		{
			// Both modes receive the same source.
			tractionMode.cua = source;
			brakeMode.cua = source;
		}
		public void SetGearSet(ep gearSet)
		{
			shifter.GearSet = gearSet;
		}
		public float ComputeForce(dv input)
		{
			// Throttle and drive advance on every call, even with no active mode.
			throttle.bxh();
			drive.bwe();
			if (activeMode == null)
				return 0;
			else
			{
				activeMode.ccc(input);
				regulator.bzz();
				// With a PendingValue of 0 the force is 0 whatever fl's ctp holds.
				return force.ctp * drive.ctg.PendingValue;
			}
		}
		#endregion
		#region Propriétés publiques

		public TorqueCurve TorqueCurve
		{ get {
				return torqueCurve;
			} }
		public fj Drive
		{ get {
				return drive;
			} }
		public fk Throttle
		{ get {
				return throttle;
			} }
		public GearShifter Shifter
		{ get {
				return shifter;
			} }
		public gl Sensor
		{ get {
				return sensor;
			} }
		public fl Force
		{ get {
				return force;
			} }
		#endregion
		#region Variables privées

		private fk throttle;
		private fj drive;
		private gj tractionMode;
		private gk brakeMode;
		private GearShifter shifter;
		private gl sensor;
		private TorqueCurve torqueCurve;
		private fq regulator;
		private fl force;
		private gi activeMode;
		#endregion
	}
}
