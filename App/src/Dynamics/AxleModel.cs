/*
 * Models the adhesion of one axle by keeping its own body copy, whose speed may drift from the
 * shared body while the axle slips. On each step the owner calls UpdateFriction, integrates the
 * body, calls CheckSlip, integrates again and then calls IntegrateSpeed. The first two calls
 * produce slipForce and adhesionForce, which the owner adds to the body. IntegrateSpeed advances
 * the copy or snaps it back to the body. Two axles are linked as partners, and each reads the
 * other's stiffness and forces while gripping.
 */
using System;
using App.Catalog;
using App.Parameters;
using App.Control;
using n;
using App.Traction;

namespace App.Dynamics
{
	public class AxleModel
	{
		#region Constructeurs

		public AxleModel(TrainDynamics dynamics, an clock, ac body)
		{
			this.dynamics = dynamics;
			this.clock = clock;
			this.body = body;
			bodyCopy = new ac(clock);
		}
		#endregion
		#region Méthodes publiques

		/// <summary>
		/// Slip speed is body.cdm plus 12.5 times the gap between the copy's and the body's cdj.
		/// With the defaults, a slip speed of 0 gives friction 0.32, and a slip speed of 100 gives
		/// 0.32*1.5/2 = 0.24.
		/// </summary>
		public void UpdateFriction()
		{
			speedDifference = bodyCopy.cdj - body.cdj;
			float slipSpeed = body.cdm + 12.5f * System.Math.Abs(speedDifference);
			friction = peakCoefficient * (1 + frictionRise * slipSpeed) / (1 + frictionFall * slipSpeed);
			if (slipping)
			{
				slipForce = friction * staticForce * System.Math.Sign(speedDifference);
			}
			else
			{
				// While gripping, the axle's drive share weights its own drive against the
				// partner's drive and the shared Resistance. The weights are the masses and
				// stiffnesses, all divided by totalMass plus both stiffnesses.
				slipForce = ((dynamics.TotalMass + partner.stiffness) * DriveForce() + stiffness * (dynamics.Resistance - partner.DriveForce())) / (dynamics.TotalMass + stiffness + partner.stiffness);
			}
		}
		public void CheckSlip()
		{
			System.Random random;
			float noise;
			if (slipping)
			{
				// A slipping axle passes no adhesion force to the body.
				adhesionForce = 0;
			}
			else
			{
				adhesionForce = ((dynamics.TotalMass + partner.stiffness) * BrakeForce() + stiffness * (dynamics.Resistance - partner.BrakeForce())) / (dynamics.TotalMass + stiffness + partner.stiffness);
				random = new System.Random();
				// Box–Muller form gives 1 plus normal noise with standard deviation sqrt(0.0005),
				// about 0.022, so the slip threshold varies slightly on each call.
				noise = 1 + (float)(System.Math.Sqrt(-0.001 * System.Math.Log(random.NextDouble())) * System.Math.Sin(2 * System.Math.PI * random.NextDouble()));
				// Slip starts once the combined drive and brake share exceeds friction times
				// staticForce, scaled by the noise.
				if (System.Math.Abs(slipForce + adhesionForce) > friction * staticForce * noise)
					slipping = true;
			}
		}
		public void IntegrateSpeed()
		{
			if (slipping)
				bodyCopy.ke(3.6f * (DriveForce() - slipForce + BrakeForce() - adhesionForce) / stiffness);
			// Slipping ends once the copy's speed gap changes sign relative to the gap recorded in
			// UpdateFriction. A gripping axle always resynchronises with the body.
			if (!slipping || System.Math.Sign(bodyCopy.cdj - body.cdj) == -System.Math.Sign(speedDifference))
			{
				bodyCopy.cdj = body.cdj;
				speedDifference = 0;
				slipping = false;
			}
		}
		public float DriveForce()
		{
			// With no controller the drive force is 0; otherwise it is the controller's ctp times
			// ratio.
			if (controller == null)
				return 0;
			else
				return controller.ctp * ratio;
		}
		public float BrakeForce()
		{
			float coefficient = brakeCoefficient * (1 + brakeRise * bodyCopy.cdm) / (1 + brakeFall * bodyCopy.cdm);
			// The copy's cdl is used when it is nonzero, otherwise the body's. The coefficient
			// falls with the copy's cdm: 0.39 at 0, and 0.39*1.3/1.7 ≈ 0.298 at 10.
			return -(bodyCopy.cdl != 0 ? bodyCopy.cdl : body.cdl) * coefficient * motor.ctb * ratio;
		}
		#endregion
		#region Propriétés publiques

		public float SlipForce
		{ get {
				return slipForce;
			} }
		public float AdhesionForce
		{ get {
				return adhesionForce;
			} }
		public AxleModel Partner
		{ set {
				partner = value;
			} }
		public float Ratio
		{ get {
				return ratio;
			} set {
				ratio = value;
			} }
		public float StaticForce
		{ set {
				staticForce = value;
			} }
		public float Stiffness
		{ get {
				return stiffness;
			} set {
				stiffness = value;
			} }
		public ac BodyCopy
		{ get {
				return bodyCopy;
			} }
		public float PeakCoefficient
		{ set {
				peakCoefficient = value;
			} }
		public fl Controller
		{ get {
				return controller;
			} set {
				controller = value;
			} }
		public fi Motor
		{ get {
				return motor;
			} set {
				motor = value;
			} }
		#endregion
		#region Variables privées

		private an clock;
		private ac body;
		private AxleModel partner;
		private fi motor;
		private fl controller;
		private TrainDynamics dynamics;
		private ac bodyCopy;
		private float staticForce = 0;
		private float slipForce = 0;
		private float adhesionForce = 0;
		private float speedDifference = 0;
		private bool slipping = false;
		private float friction = 0;
		private float stiffness = 19200;
		private float ratio = 6;
		private float brakeCoefficient = 0.39f;
		private float brakeRise = 0.03f;
		private float brakeFall = 0.07f;
		private float peakCoefficient = 0.32f;
		private float frictionRise = 0.005f;
		private float frictionFall = 0.01f;
		#endregion
	}
}
