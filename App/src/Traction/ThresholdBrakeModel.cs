/*
 * Splits braking between the traction system's negative force and the brakeForce and brakeLimit
 * outputs, around thresholdForce. With a nonzero limit it asks traction for force at an input
 * scaled by how far speed exceeds the threshold. It then compares that force with the limit.
 */
using System;
using App.Catalog;
using App.Dynamics;
using t;

namespace App.Traction
{
	public class ThresholdBrakeModel : BrakeModel
	{
		#region Constructeurs

		public ThresholdBrakeModel() : base()
		{
		}
		#endregion
		#region Méthodes

		public override void Update(float speed, float limit, float force)
		{
			float slack;
			dv input;
			float drive, limitValue, forceValue, excess;
			if (limit == 0)
			{
				// Even a zero limit runs ComputeForce, so the traction chain still advances on
				// every call.
				traction.ComputeForce(dv.bbs);
				brakeForce = 0;
				brakeLimit = 0;
			}
			else
			{
				// The slack is 1 - adhesionRatio, 0.4 by default. An adhesion ratio of 1 would
				// make the division by slack below divide by zero.
				slack = 1 - adhesionRatio;
				input = new dv(speed / mass, rateCoefficient * gain * System.Math.Max(speed - thresholdForce, 0) / (1 - slack * damping));
				// Only negative traction force counts; positive results are cut to 0.
				drive = System.Math.Min(traction.ComputeForce(input), 0);
				limitValue = System.Math.Max(limit, thresholdForce);
				forceValue = System.Math.Max(force, thresholdForce);
				// With the defaults, a drive of -2300 gives 2300/0.23 = 10000. A limit of 30000
				// then gives 10000 + 20000 - 30000 = 0, which takes the else branch with
				// brakeLimit 20000.
				excess = -drive / (rateCoefficient * gain) + thresholdForce - limitValue;
				if (excess > 0)
				{
					// Positive excess lowers the brake force by excess*adhesionRatio/slack, which
					// is 1.5 times excess with the defaults, but never below thresholdForce.
					brakeForce = System.Math.Max(forceValue - excess * adhesionRatio / slack, thresholdForce);
					brakeLimit = thresholdForce;
				}
				else
				{
					brakeForce = forceValue;
					// Here brakeLimit is thresholdForce minus excess, which is at least
					// thresholdForce.
					brakeLimit = -excess + thresholdForce;
				}
			}
		}
		#endregion
		#region Propriétés

		public float ThresholdForce
		{ get {
				return thresholdForce;
			} set {
				thresholdForce = value;
			} }
		public float AdhesionRatio
		{ get {
				return adhesionRatio;
			} set {
				adhesionRatio = value;
			} }
		public float Gain
		{ get {
				return gain;
			} set {
				gain = value;
			} }
		public float Damping
		{ get {
				return damping;
			} set {
				damping = value;
			} }
		#endregion
		#region Variables

		protected float thresholdForce = 20000;
		protected float adhesionRatio = 0.6f;
		protected float rateCoefficient = 0.23f;
		protected float gain = 1;
		protected float damping = 1;
		#endregion
	}
}
