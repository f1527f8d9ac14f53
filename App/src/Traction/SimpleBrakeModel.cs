/*
 * Passes the force through and sets the limit to 0 when traction returns a negative force at a
 * body cdm of at least minSpeed.
 */
using App.Catalog;
using App.Dynamics;
using t;

namespace App.Traction
{
	public class SimpleBrakeModel : BrakeModel
	{
		#region Constructeurs

		public SimpleBrakeModel() : base()
		{
		}
		#endregion
		#region Méthodes

		public override void Update(float speed, float limit, float force)
		{
			float drive = traction.ComputeForce(new dv(speed / mass, -1));
			brakeForce = force;
			brakeLimit = drive < 0 && body.cdm >= minSpeed ? 0 : limit;
		}
		#endregion
	}
}
