/*
 * Averages two track quantities over sampleCount points spaced sampleSpacing apart at cdi, cdi -
 * spacing and so on. The averages refresh on every cdq event of the body. AverageSlip averages the
 * absolute cla of the entry looked up at each floored position. AverageFriction averages
 * slope/sqrt(1+slope²) of the track.chi values, which is the sine of the angle whose tangent is
 * the slope.
 */
using System;
using App.Catalog;
using App.Parameters;

namespace App.Dynamics
{
	public class FrictionEstimator
	{
		#region Constructeurs

		public FrictionEstimator(ac body, bf track)
		{
			this.body = body;
			this.track = track;
			this.body.cdq += new ac.df(UpdateAverages);
		}
		#endregion
		#region Méthodes privées

		private void UpdateAverages(object sender, ac.de e)
		{
			float slipSum = 0;
			float frictionSum = 0;
			// With the defaults of 10 samples at spacing 20, the points run from cdi down to cdi -
			// 180. A sampleCount of 0 makes both averages 0/0, which is NaN.
			for (int i = 0; i < sampleCount; i++)
			{
				double position = body.cdi - i * sampleSpacing;
				slipSum += System.Math.Abs(((t.dc)track.chh.__n6b86b273ff34fce19d6b804e((int)System.Math.Floor(position))).cla);
				float slope = track.chi.zn(position);
				// A slope of 0.75 contributes 0.75/1.25 = 0.6.
				frictionSum += slope / (float)System.Math.Sqrt(1 + slope * slope);
			}
			averageSlip = slipSum / sampleCount;
			averageFriction = frictionSum / sampleCount;
		}
		#endregion
		#region Méthodes publiques

		public float GetLeadingValue()
		{
			// Reads track.chi half a spacing behind cdi, so 10 behind with the default spacing.
			return track.chi.zn(body.cdi - 0.5f * sampleSpacing);
		}
		public void Detach()
		{
			// Removing a fresh delegate works because delegate equality compares the target and
			// the method.
			body.cdq -= new ac.df(UpdateAverages);
		}
		#endregion
		#region Propriétés publiques

		public float AverageSlip
		{ get {
				return averageSlip;
			} }
		public float AverageFriction
		{ get {
				return averageFriction;
			} }
		public float SampleSpacing
		{ get {
				return sampleSpacing;
			} set {
				sampleSpacing = value;
			} }
		public int SampleCount
		{ get {
				return sampleCount;
			} set {
				sampleCount = value;
			} }
		#endregion
		#region Variables privées

		private int sampleCount = 10;
		private float sampleSpacing = 20f;
		private float averageSlip;
		private float averageFriction;
		private bf track;
		private ac body;
		#endregion
	}
}
