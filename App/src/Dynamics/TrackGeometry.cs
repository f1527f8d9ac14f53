/*
 * Holds a gauge (default 1.5) and a height (default 0), which ContactPointCalculator reads on
 * every update to place its three points. Changing either takes effect at the next body event.
 */
using App.Catalog;

namespace App.Dynamics
{
	public class TrackGeometry
	{
		#region Constructeurs

		public TrackGeometry(an clock, ac body, bf track)
		{
			this.clock = clock;
			this.body = body;
			this.track = track;
		}
		#endregion
		#region Propriétés publiques

		public float Gauge
		{ get {
				return gauge;
			} set {
				gauge = value;
			} }
		public float Height
		{ get {
				return height;
			} set {
				height = value;
			} }
		#endregion
		#region Variables privées

		private an clock;
		private ac body;
		private bf track;
		private float gauge = 1.5f;
		private float spareValue1 = 0;
		private float spareValue2 = 0;
		private float height = 0;
		#endregion
	}
}
