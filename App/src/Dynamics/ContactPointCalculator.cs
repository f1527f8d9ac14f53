/*
 * Recomputes three point values from track and geometry data every time the body raises its cdq
 * event. The constructor subscribes to that event and does not store the body. The left and right
 * points sit symmetrically about track.cle, while the centre point uses track.cld.
 */
using App.Catalog;

namespace App.Dynamics
{
	public class ContactPointCalculator
	{
		#region Constructeurs

		public ContactPointCalculator(ac body, dd track, TrackGeometry geometry, bt leftPoint, bt rightPoint, bs centerPoint)
		{
			this.track = track;
			this.geometry = geometry;
			this.leftPoint = leftPoint;
			this.rightPoint = rightPoint;
			this.centerPoint = centerPoint;
			body.cdq += new ac.df(UpdatePoints);
		}
		#endregion
		#region Méthodes publiques

		public void UpdatePoints(object sender, ac.de e)
		{
			// With widthFactor 0.85, clf 1 and height 0, the two points land at cle - 0.85 and cle
			// + 0.85.
			leftPoint.cin = track.cle - widthFactor * (track.clf + geometry.Height);
			rightPoint.cin = track.cle + widthFactor * (track.clf + geometry.Height);
			// The centre point is shifted by -heightFactor*clf and by gauge times height. The
			// default heightFactor is 0.937.
			centerPoint.cin = track.cld - heightFactor * track.clf + geometry.Gauge * geometry.Height;
		}
		#endregion
		#region Propriétés publiques

		public float WidthFactor
		{ get {
				return widthFactor;
			} set {
				widthFactor = value;
			} }
		public float HeightFactor
		{ get {
				return heightFactor;
			} set {
				heightFactor = value;
			} }
		public dd Track
		{ get {
				return track;
			} }
		#endregion
		#region Variables privées

		private float heightFactor = 0.937f;
		private float widthFactor = 0.85f;
		private dd track;
		private TrackGeometry geometry;
		private bt leftPoint;
		private bt rightPoint;
		private bs centerPoint;
		#endregion
	}
}
