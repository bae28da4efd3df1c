using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI;
using Plane = Rhino.Geometry.Plane;

namespace Clay4Rhino.Gumballs {
	/// <summary>
	/// gumball able to track the angle of rotation
	/// </summary>
	public class GumballOnPlaneAngle : GumballOnPlane {
		/// <summary>
		/// gumball constructor
		/// </summary>
		/// <param name="originPoint">origin of the angle</param>
		/// <param name="pla">plane of rotation</param>
		public GumballOnPlaneAngle(Point3d originPoint, Plane pla) : base(pla) { _oldOrigin = originPoint; }

		/// <summary>
		/// get the angle moved between the grip and the base plane
		/// </summary>
		/// <returns>return angle moved</returns>
		public double AngleMovedFrom(Point3d basePoint) {
			// Vector from the fixed angle origin to the current grip position.
			Vector3d vecBasePlane = _plane.Origin - _oldOrigin;

			// Unsigned angle in radians, from 0 to pi, so turning the same amount either way gives
			// the same value.
			return Vector3d.VectorAngle(basePoint - _oldOrigin, vecBasePlane);
		}

		/// <summary>
		/// get the angle moved between the grip and the base plane
		/// </summary>
		/// <returns>return angle moved</returns>
		public double AngleMovedFrom(Vector3d vector, Plane plane) {
			Vector3d vecBasePlane = _plane.Origin - _oldOrigin;

			// Measured within the given plane, so the result is a directed angle from 0 to two pi.
			return Vector3d.VectorAngle(vector, vecBasePlane, plane);
		}

		public double DistanceMoved() {
			// Straight-line distance between the angle origin and the grip, not the length of the
			// path dragged.
			return _plane.Origin.DistanceTo(_oldOrigin);
		}
	}
}
