/*
 * Base for brake models, whose Update takes a speed, a limit and a force, and whose subclasses set
 * brakeForce and brakeLimit. The traction system, body, mass and minimum speed held here are
 * shared with the subclasses. The base Update does nothing, so both outputs stay 0 unless a
 * subclass overrides it.
 */
using App.Catalog;
using App.Dynamics;
using t;
using App.Parameters;

namespace App.Traction
{
	public abstract class BrakeModel
	{
		#region Constructeurs

		public BrakeModel()
		{
		}
		#endregion
		#region Méthodes

		public virtual void Update(float speed, float limit, float force)
		{
		}
		#endregion
		#region Propriétés publiques

		public float BrakeForce
		{ get {
				return brakeForce;
			} }
		public float BrakeLimit
		{ get {
				return brakeLimit;
			} }
		public float Mass
		{ set {
				mass = value;
			} }
		public TractionSystem Traction
		{ get {
				return traction;
			} set {
				traction = value;
			} }
		public float MinSpeed
		{ get {
				return minSpeed;
			} set {
				minSpeed = value;
			} }
		public ac Body
		{ get {
				return body;
			} set {
				body = value;
			} }
		#endregion
		#region Variables

		protected TractionSystem traction;
		protected ac body;
		protected float minSpeed = 5;
		protected float brakeForce = 0;
		protected float brakeLimit = 0;
		protected float mass = 440000;
		#endregion
	}
}
