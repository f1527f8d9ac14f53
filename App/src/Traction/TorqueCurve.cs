/*
 * Evaluates the five curves of the current gear step at a speed and interpolates an output between
 * them. Each public call first refreshes the limits from the Axle copy's cdj times the latch's
 * PendingValue. Values up to the lower limit blend from lowerOutput at 0 to lowerValue. Values
 * between the limits blend from lowerValue to upperValue, capped at upperValue.
 */
using System;
using App.Catalog;
using App.Parameters;
using App.Control;
using App.Dynamics;
using App.Traction;

namespace App.Traction
{
	public class TorqueCurve
	{
		#region Constructeurs

		public TorqueCurve(an clock, Latch latch, GearShifter shifter)
		{
			this.clock = clock;
			this.latch = latch;
			this.shifter = shifter;
		}
		#endregion
		#region Propriétés publiques

		public float LowerLimit
		{ get {
				return lowerLimit;
			} }
		public float UpperLimit
		{ get {
				return upperLimit;
			} }
		public float LowerValue
		{ get {
				return lowerValue;
			} }
		public float UpperValue
		{ get {
				return upperValue;
			} }
		public float LowerOutput
		{ get {
				return lowerOutput;
			} }
		public float Output
		{ get {
				return output;
			} set {
				output = value;
			} }
		#endregion
		#region Méthodes publiques

		public void ApplyScale(float scale)
		{
			UpdateLimits();
			// The input is a fraction of the lower limit. Scale 0 yields lowerOutput, scale 0.5
			// the midpoint, and scale 1 lowerValue.
			Interpolate(lowerLimit * scale);
		}
		public void SetValue(float value)
		{
			UpdateLimits();
			Interpolate(value);
		}
		#endregion
		#region Méthodes privées

		private void Interpolate(float value)
		{
			float ratio;
			// This branch also takes equal limits, where the upper formula would divide by zero.
			if (upperLimit == lowerLimit || value * System.Math.Sign(lowerLimit) <= System.Math.Abs(lowerLimit))
			{
				ratio = value / lowerLimit - 1;
			}
			else
			{
				ratio = (value - lowerLimit) / (upperLimit - lowerLimit);
			}
			// ratio is capped at 1 but not below, so inputs past 0 on the far side extrapolate
			// beyond lowerOutput.
			ratio = System.Math.Min(ratio, 1);
			if (ratio < 0)
			{
				// With lowerLimit 100, a value of 50 gives ratio -0.5 and an output halfway
				// between lowerValue and lowerOutput.
				output = (1 + ratio) * lowerValue - ratio * lowerOutput;
			}
			else
			{
				// With limits 100 and 200, a value of 150 gives ratio 0.5. A value of 300 gives
				// upperValue.
				output = (1 - ratio) * lowerValue + ratio * upperValue;
			}
		}
		private void UpdateLimits()
		{
			// A negative product gives speed 0. Axle and shifter.CurrentStep must both be set
			// before any call.
			float speed = System.Math.Max(Axle.BodyCopy.cdj * latch.PendingValue, 0);
			lowerLimit = shifter.CurrentStep.ForceValue.__n5feceb66ffc86f38d952786c(speed);
			upperLimit = shifter.CurrentStep.MaxForceValue.__n5feceb66ffc86f38d952786c(speed);
			lowerValue = shifter.CurrentStep.CurrentValue.__n5feceb66ffc86f38d952786c(speed);
			upperValue = shifter.CurrentStep.MaxCurrentValue.__n5feceb66ffc86f38d952786c(speed);
			lowerOutput = shifter.CurrentStep.NoLoadCurrentValue.__n5feceb66ffc86f38d952786c(speed);
		}
		#endregion
		private an clock;
		private Latch latch;
		private GearShifter shifter;
		private float lowerLimit = 0;
		private float upperLimit = 0;
		private float lowerValue = 0;
		private float upperValue = 0;
		private float lowerOutput = 0;
		private float output = 0;
		private AxleModel axle;

		#region Gestion des composants

		public AxleModel Axle { get { return axle; } set { axle = value; } }
		#endregion
	}
}
