using App.Catalog;
using App.Dynamics;
using App.Events;
using t;

namespace App.Dynamics
{
	public class TrainDynamics
	{
		#region Constantes

		private const float Gravity = 9.80665f;
		#endregion
		#region Constructeurs

		public TrainDynamics(an clock, ac body, bf track)
		{
			this.clock = clock;
			this.body = body;
			// The estimator subscribes to the body, so its averages follow the body's cdq events
			// independently of Step.
			estimator = new FrictionEstimator(body, track);
			leftAxle = new AxleModel(this, clock, body);
			rightAxle = new AxleModel(this, clock, body);
			// Both links must exist before UpdateFriction or CheckSlip runs, because each reads
			// its partner's stiffness and forces.
			leftAxle.Partner = rightAxle;
			rightAxle.Partner = leftAxle;
		}
		#endregion
		#region Méthodes publiques

		public void Step()
		{
			float startSpeed = body.cdj;
			// In this first phase Resistance holds only the grade term,
			// averageFriction*g*totalMass, which both axles read in UpdateFriction.
			resistance = estimator.AverageFriction * Gravity * totalMass;
			rightAxle.UpdateFriction();
			leftAxle.UpdateFriction();
			// Both axles must have updated their friction first, because this integration reads
			// their SlipForce.
			body.ke(3.6f * (rightAxle.SlipForce + leftAxle.SlipForce - resistance) / totalMass);
			// Resistance is rebuilt from drag that grows with cdm squared, plus rolling and static
			// parts scaled by loadFactor. At cdm 10 with the defaults this gives 95.9 + 86.24 +
			// 763.2 = 945.34 before the slip term.
			resistance = dragCoefficient * body.cdm * body.cdm + (rollingCoefficient * body.cdm + staticResistance) * loadFactor;
			resistance += estimator.AverageSlip * equivalentMass * loadFactor;
			// Below cdm 3 an extra term fades linearly from 0.004*g*totalMass to nothing. At cdm
			// 1.5 with mass 320000 it adds about 6276.
			if (body.cdm < 3)
				resistance += 0.004f * (1 - body.cdm / 3) * Gravity * totalMass;
			// The whole resistance is scaled by cdl before the axles read it in CheckSlip.
			resistance *= body.cdl;
			rightAxle.CheckSlip();
			leftAxle.CheckSlip();
			body.ke(3.6f * (rightAxle.AdhesionForce + leftAxle.AdhesionForce - resistance) / totalMass);
			body.kd(estimator.GetLeadingValue());
			// Compares cdj captured at entry with its value after both integrations, over 0.0036
			// times clock.cee.
			acceleration = (body.cdj - startSpeed) / (0.0036f * clock.cee);
			// This runs last so each copy compares against the body speed after both integrations.
			rightAxle.IntegrateSpeed();
			leftAxle.IntegrateSpeed();
		}
		public void SetSpeed(float speed)
		{
			body.cdj = speed;
			// Both copies are set too, so neither axle starts the next step with a speed gap.
			rightAxle.BodyCopy.cdj = body.cdj;
			leftAxle.BodyCopy.cdj = body.cdj;
		}
		public void SetLoad(float load)
		{
			float frontMass = (carMassFront + load) * frontCarCount;
			float rearMass = (carMassRear + load) * rearCarCount;
			// After UpdateDerived with the defaults, the axle stiffnesses are 19200 and 6400 and
			// the denominator is 345600. A load of 1000 over 10 cars then gives a loadFactor of
			// about 1.0289.
			loadFactor = 1 + load * carCount / (carMassFront * frontCarCount + rightAxle.Stiffness + carMassRear * rearCarCount + leftAxle.Stiffness);
			// Front mass loads the right axle and rear mass loads the left axle.
			rightAxle.StaticForce = frontMass * Gravity;
			leftAxle.StaticForce = rearMass * Gravity;
			// totalMass is set only here, so the mass and count setters leave it unchanged until
			// SetLoad runs again.
			totalMass = frontMass + rearMass;
		}
		#endregion
		#region Méthodes privées

		private void UpdateDerived()
		{
			// Each axle's ratio becomes its side's car count, and its stiffness becomes that
			// side's wheel factor times the side's mass.
			rightAxle.Ratio = frontCarCount;
			leftAxle.Ratio = rearCarCount;
			float frontMass = carMassFront * frontCarCount;
			float rearMass = carMassRear * rearCarCount;
			rightAxle.Stiffness = frontWheelFactor * frontMass;
			leftAxle.Stiffness = rearWheelFactor * rearMass;
			carCount = frontCarCount + rearCarCount;
			// The estimator takes one sample per car.
			estimator.SampleCount = (int)carCount;
			if (autoResistance)
			{
				// For 6 front and 4 rear cars of 32000 each, drag is 0.959, rolling is 46.464 +
				// 3.52 = 49.984 and static resistance is 3110.4 + 979.2 = 4089.6.
				dragCoefficient = 0.275f + 0.076f * (carCount - 1);
				rollingCoefficient = 0.000242f * frontMass + 2.75e-05f  * rearMass;
				staticResistance = 0.0162f * frontMass + 0.00765f  * rearMass;
			}
			if (autoEquivalentMass)
				equivalentMass = 5.8839903f * (frontMass + rearMass);
		}
		#endregion
		#region Propriétés publiques

		public float Acceleration
		{ get {
				return acceleration;
			} }
		public float EquivalentMass
		{ get {
				return equivalentMass;
			} set {
				// Setting any of these by hand stops UpdateDerived from overwriting it, and
				// nothing in this class turns the automatic mode back on.
				equivalentMass = value;
				autoEquivalentMass = false;
			} }
		public float DragCoefficient
		{ get {
				return dragCoefficient;
			} set {
				dragCoefficient = value;
				autoResistance = false;
			} }
		public float RollingCoefficient
		{ get {
				return rollingCoefficient;
			} set {
				rollingCoefficient = value;
				autoResistance = false;
			} }
		public float StaticResistance
		{ get {
				return staticResistance;
			} set {
				staticResistance = value;
				autoResistance = false;
			} }
		public float CarMassFront
		{ get {
				return carMassFront;
			} set {
				carMassFront = value;
				UpdateDerived();
			} }
		public float CarMassRear
		{ get {
				return carMassRear;
			} set {
				carMassRear = value;
				UpdateDerived();
			} }
		public float FrontCarCount
		{ get {
				return frontCarCount;
			} set {
				frontCarCount = value;
				UpdateDerived();
			} }
		public float RearCarCount
		{ get {
				return rearCarCount;
			} set {
				rearCarCount = value;
				UpdateDerived();
			} }
		public float SampleSpacing
		{ get {
				return sampleSpacing;
			} set {
				sampleSpacing = value;
				// Kept equal to the estimator's spacing.
				estimator.SampleSpacing = value;
			} }
		public float AxleCount
		{ get {
				return axleCount;
			} set {
				axleCount = value;
				UpdateDerived();
			} }
		public float FrontWheelFactor
		{ get {
				return frontWheelFactor;
			} set {
				frontWheelFactor = value;
				UpdateDerived();
			} }
		public float RearWheelFactor
		{ get {
				return rearWheelFactor;
			} set {
				rearWheelFactor = value;
				UpdateDerived();
			} }
		public AxleModel LeftAxle
		{ get {
				return leftAxle;
			} }
		public AxleModel RightAxle
		{ get {
				return rightAxle;
			} }
		public AxleModel SpareAxle
		{ get {
				return spareAxle;
			} set {
				spareAxle = value;
			} }
		public float Resistance
		{ get {
				return resistance;
			} }
		public float TotalMass
		{ get {
				return totalMass;
			} }
		public float PeakCoefficient
		{ set {
				// The same peak friction goes to both axles.
				rightAxle.PeakCoefficient = value;
				leftAxle.PeakCoefficient = value;
			} }
		#endregion
		#region Variables privées

		private an clock;
		private ac body;
		private bool autoResistance = true;
		private bool autoEquivalentMass = true;
		private AxleModel leftAxle;
		private AxleModel rightAxle;
		private AxleModel spareAxle;
		private FrictionEstimator estimator;
		private float totalMass = 320000;
		private float resistance = 0;
		private float acceleration = 0;
		private float loadFactor = 1;
		private float carMassFront = 32000;
		private float carMassRear = 32000;
		private float frontWheelFactor = 0.1f;
		private float rearWheelFactor = 0.05f;
		private float carCount = 10;
		private float frontCarCount = 6;
		private float rearCarCount = 4;
		private float axleCount = 4;
		private float dragCoefficient = 0.959f;
		private float rollingCoefficient = 8.624f;
		private float staticResistance = 763.2f;
		private float sampleSpacing = 20;
		private float equivalentMass = 188000;
		#endregion
	}
}
