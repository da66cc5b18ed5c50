// Replacement of the core assembly GDTAnalysis.NET (namespace MidaVex.Geometry), written from this library's callers in src/; the maker's assembly is not available.
using System;

namespace MidaVex.Geometry
{
	/// <summary>
	/// A point in space.
	/// </summary>
	public class GeoPoint
	{
		public double X { get; private set; }
		public double Y { get; private set; }
		public double Z { get; private set; }

		public GeoPoint()
		{
		}

		public GeoPoint(double x, double y, double z)
		{
			XYZ(x, y, z);
		}

		public void XYZ(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		/// <summary>
		/// Takes a point given in the frame's local coordinates to global coordinates.
		/// </summary>
		public GeoPoint Transform(GeoTransform xf)
		{
			double x, y, z;
			xf.Apply(X, Y, Z, true, false, out x, out y, out z);
			return new GeoPoint(x, y, z);
		}
	}

	/// <summary>
	/// A free vector of any length (not normalised).
	/// </summary>
	public class GeoVector
	{
		public double I { get; private set; }
		public double J { get; private set; }
		public double K { get; private set; }

		public GeoVector()
		{
		}

		public GeoVector(double i, double j, double k)
		{
			IJK(i, j, k);
		}

		public void IJK(double i, double j, double k)
		{
			I = i;
			J = j;
			K = k;
		}

		public double Dot(GeoVector v)
		{
			return I * v.I + J * v.J + K * v.K;
		}

		public GeoVector Cross(GeoVector v)
		{
			return new GeoVector(J * v.K - K * v.J, K * v.I - I * v.K, I * v.J - J * v.I);
		}

		public double Length()
		{
			return Math.Sqrt(I * I + J * J + K * K);
		}

		/// <summary>
		/// A unit vector perpendicular to this one: the global axis along this vector's smallest
		/// component with its part along this vector removed. Example: (0,0,5) gives (1,0,0). A
		/// zero vector gives a zero vector.
		/// </summary>
		public GeoVector PerpVector()
		{
			double len = Length();
			if (len < GeoUnitVector.Tolerance)
			{
				return new GeoVector();
			}
			double a = Math.Abs(I), b = Math.Abs(J), c = Math.Abs(K);
			double ei = (a <= b && a <= c) ? 1.0 : 0.0;
			double ej = (ei == 0.0 && b <= c) ? 1.0 : 0.0;
			double ek = (ei == 0.0 && ej == 0.0) ? 1.0 : 0.0;
			double d = (ei * I + ej * J + ek * K) / (len * len);
			GeoUnitVector u = new GeoUnitVector(ei - d * I, ej - d * J, ek - d * K);
			return new GeoVector(u.I, u.J, u.K);
		}

		/// <summary>
		/// Rotates a vector given in the frame's local coordinates into global coordinates (no
		/// translation, length kept).
		/// </summary>
		public GeoVector Transform(GeoTransform xf)
		{
			double i, j, k;
			xf.Apply(I, J, K, false, false, out i, out j, out k);
			return new GeoVector(i, j, k);
		}
	}

	/// <summary>
	/// A direction of length 1. Built from a zero vector (or by the parameterless constructor) it
	/// is all zero and not valid; such a vector gives 0 in every dot product.
	/// </summary>
	public class GeoUnitVector
	{
		internal const double Tolerance = 1e-12;

		public double I { get; private set; }
		public double J { get; private set; }
		public double K { get; private set; }

		public GeoUnitVector()
		{
		}

		public GeoUnitVector(double i, double j, double k)
		{
			IJK(i, j, k);
		}

		/// <summary>
		/// The direction from one point towards another; coincident points give an invalid vector.
		/// </summary>
		public GeoUnitVector(GeoPoint from, GeoPoint to)
		{
			IJK(to.X - from.X, to.Y - from.Y, to.Z - from.Z);
		}

		public bool IsValid
		{
			get { return I != 0.0 || J != 0.0 || K != 0.0; }
		}

		/// <summary>
		/// Sets the direction, normalised; a (near) zero vector leaves it all zero and invalid.
		/// </summary>
		public void IJK(double i, double j, double k)
		{
			double len = Math.Sqrt(i * i + j * j + k * k);
			if (len < Tolerance || double.IsNaN(len) || double.IsInfinity(len))
			{
				I = J = K = 0.0;
				return;
			}
			I = i / len;
			J = j / len;
			K = k / len;
		}

		public double Dot(GeoUnitVector v)
		{
			return I * v.I + J * v.J + K * v.K;
		}

		/// <summary>
		/// The normalised cross product; parallel vectors give an invalid vector.
		/// </summary>
		public GeoUnitVector Cross(GeoUnitVector v)
		{
			return new GeoUnitVector(J * v.K - K * v.J, K * v.I - I * v.K, I * v.J - J * v.I);
		}

		/// <summary>
		/// Rotates this vector by angle DEGREES about axis, right-handed (Rodrigues). Degrees
		/// because GdtMedianPart passes the mean-minus-nominal of angle dimensions (e.g. 0.2 for
		/// limits 90.5/89.9 around 90). An invalid axis returns an unrotated copy.
		/// </summary>
		public GeoUnitVector RotateAbout(GeoUnitVector axis, double angle)
		{
			if (!axis.IsValid)
			{
				return new GeoUnitVector(I, J, K);
			}
			double t = angle * Math.PI / 180.0, c = Math.Cos(t), s = Math.Sin(t);
			double d = axis.Dot(this) * (1.0 - c);
			return new GeoUnitVector(
				I * c + (axis.J * K - axis.K * J) * s + axis.I * d,
				J * c + (axis.K * I - axis.I * K) * s + axis.J * d,
				K * c + (axis.I * J - axis.J * I) * s + axis.K * d);
		}

		/// <summary>
		/// Rotates a direction given in the frame's local coordinates into global coordinates.
		/// </summary>
		public GeoUnitVector Transform(GeoTransform xf)
		{
			double i, j, k;
			xf.Apply(I, J, K, false, false, out i, out j, out k);
			return new GeoUnitVector(i, j, k);
		}

		/// <summary>
		/// Rotates a global direction into the frame's local coordinates.
		/// </summary>
		public GeoUnitVector InverseTransform(GeoTransform xf)
		{
			double i, j, k;
			xf.Apply(I, J, K, false, true, out i, out j, out k);
			return new GeoUnitVector(i, j, k);
		}
	}

	// Transform maps the frame's local coordinates to global ones and InverseTransform global to local (InitializeFeature recovers a frame's origin/axes as new GeoPoint().Transform(f), unit x/y .Transform(f)).
	/// <summary>
	/// A right-handed orthonormal frame (origin and x, y, z axes in global coordinates); the
	/// parameterless constructor gives the global frame.
	/// </summary>
	public class GeoTransform
	{
		private double ox, oy, oz;
		private double xi = 1.0, xj, xk;
		private double yi, yj = 1.0, yk;
		private double zi, zj, zk = 1.0;

		public GeoTransform()
		{
		}

		/// <summary>
		/// Sets the frame: x is normalised, z = x × y normalised, and y = z × x, so y need be
		/// neither unit nor perpendicular to x. A zero x is replaced by a perpendicular of y (or
		/// global x), and a y that is zero or parallel to x by a perpendicular of x.
		/// </summary>
		public void Transform(GeoPoint origin, GeoVector xAxis, GeoVector yAxis)
		{
			ox = origin.X;
			oy = origin.Y;
			oz = origin.Z;
			GeoUnitVector x = new GeoUnitVector(xAxis.I, xAxis.J, xAxis.K);
			GeoUnitVector y = new GeoUnitVector(yAxis.I, yAxis.J, yAxis.K);
			if (!x.IsValid)
			{
				GeoVector p = y.IsValid ? yAxis.PerpVector() : new GeoVector(1.0, 0.0, 0.0);
				x = new GeoUnitVector(p.I, p.J, p.K);
			}
			GeoUnitVector z = x.Cross(y);
			if (!z.IsValid)
			{
				GeoVector p = new GeoVector(x.I, x.J, x.K).PerpVector();
				z = x.Cross(new GeoUnitVector(p.I, p.J, p.K));
			}
			y = z.Cross(x);
			xi = x.I; xj = x.J; xk = x.K;
			yi = y.I; yj = y.J; yk = y.K;
			zi = z.I; zj = z.J; zk = z.K;
		}

		/// <summary>
		/// Local to global (inverse false) or global to local (inverse true); points (point true)
		/// also move by the origin, vectors are only rotated.
		/// </summary>
		internal void Apply(double a, double b, double c, bool point, bool inverse, out double x, out double y, out double z)
		{
			if (inverse)
			{
				if (point)
				{
					a -= ox;
					b -= oy;
					c -= oz;
				}
				x = a * xi + b * xj + c * xk;
				y = a * yi + b * yj + c * yk;
				z = a * zi + b * zj + c * zk;
				return;
			}
			x = a * xi + b * yi + c * zi;
			y = a * xj + b * yj + c * zj;
			z = a * xk + b * yk + c * zk;
			if (point)
			{
				x += ox;
				y += oy;
				z += oz;
			}
		}
	}

	/// <summary>
	/// An infinite line through X, Y, Z along the direction I, J, K (stored as given).
	/// </summary>
	public class GeoLine
	{
		public double X { get; private set; }
		public double Y { get; private set; }
		public double Z { get; private set; }
		public double I { get; private set; }
		public double J { get; private set; }
		public double K { get; private set; }

		public GeoLine()
		{
		}

		public bool IsValid
		{
			get { return new GeoUnitVector(I, J, K).IsValid; }
		}

		public void XYZIJK(double x, double y, double z, double i, double j, double k)
		{
			X = x;
			Y = y;
			Z = z;
			I = i;
			J = j;
			K = k;
		}

		/// <summary>
		/// The (unsigned) distance from p to the line; with no direction, the distance to the
		/// line's point.
		/// </summary>
		public double Distance(GeoPoint p)
		{
			GeoVector d = new GeoVector(p.X - X, p.Y - Y, p.Z - Z);
			GeoUnitVector u = new GeoUnitVector(I, J, K);
			return u.IsValid ? d.Cross(new GeoVector(u.I, u.J, u.K)).Length() : d.Length();
		}
	}

	/// <summary>
	/// A plane through X, Y, Z with the normal I, J, K (stored as given).
	/// </summary>
	public class GeoPlane
	{
		public double X { get; private set; }
		public double Y { get; private set; }
		public double Z { get; private set; }
		public double I { get; private set; }
		public double J { get; private set; }
		public double K { get; private set; }

		public GeoPlane()
		{
		}

		public void XYZIJK(double x, double y, double z, double i, double j, double k)
		{
			X = x;
			Y = y;
			Z = z;
			I = i;
			J = j;
			K = k;
		}

		/// <summary>
		/// The unsigned distance from p to the plane (TangencyConstraints compares it with a diameter without
		/// taking the absolute value); with no normal, the distance to the plane's point.
		/// </summary>
		public double Distance(GeoPoint p)
		{
			GeoVector d = new GeoVector(p.X - X, p.Y - Y, p.Z - Z);
			GeoUnitVector n = new GeoUnitVector(I, J, K);
			return n.IsValid ? Math.Abs(d.Dot(new GeoVector(n.I, n.J, n.K))) : d.Length();
		}
	}

	/// <summary>
	/// A circle: centre, axis and radius.
	/// </summary>
	public class GeoCircle
	{
		public double X { get; private set; }
		public double Y { get; private set; }
		public double Z { get; private set; }
		public double I { get; private set; }
		public double J { get; private set; }
		public double K { get; private set; }
		public double R { get; private set; }

		public GeoCircle()
		{
		}

		public void XYZIJKR(double x, double y, double z, double i, double j, double k, double r)
		{
			X = x;
			Y = y;
			Z = z;
			I = i;
			J = j;
			K = k;
			R = r;
		}
	}

	/// <summary>
	/// A cylinder: point on the axis, axis and radius.
	/// </summary>
	public class GeoCylinder
	{
		public double X { get; private set; }
		public double Y { get; private set; }
		public double Z { get; private set; }
		public double I { get; private set; }
		public double J { get; private set; }
		public double K { get; private set; }
		public double R { get; private set; }

		public GeoCylinder()
		{
		}

		public void XYZIJKR(double x, double y, double z, double i, double j, double k, double r)
		{
			X = x;
			Y = y;
			Z = z;
			I = i;
			J = j;
			K = k;
			R = r;
		}
	}

	/// <summary>
	/// A cone: apex, axis and full included angle in radians (GdtMedianPart tests it against
	/// Math.PI).
	/// </summary>
	public class GeoCone
	{
		public double X { get; private set; }
		public double Y { get; private set; }
		public double Z { get; private set; }
		public double I { get; private set; }
		public double J { get; private set; }
		public double K { get; private set; }
		public double FullAngle { get; private set; }

		public GeoCone()
		{
		}

		public void XYZIJKA(double x, double y, double z, double i, double j, double k, double fullAngle)
		{
			X = x;
			Y = y;
			Z = z;
			I = i;
			J = j;
			K = k;
			FullAngle = fullAngle;
		}
	}

	/// <summary>
	/// A sphere: centre and radius.
	/// </summary>
	public class GeoSphere
	{
		public double X { get; private set; }
		public double Y { get; private set; }
		public double Z { get; private set; }
		public double R { get; private set; }

		public GeoSphere()
		{
		}

		public void XYZR(double x, double y, double z, double r)
		{
			X = x;
			Y = y;
			Z = z;
			R = r;
		}
	}

	/// <summary>
	/// An elongated planar shape: centre, normal, longitude (long axis) direction, length and width.
	/// </summary>
	public abstract class GeoOblong
	{
		public double X { get; private set; }
		public double Y { get; private set; }
		public double Z { get; private set; }
		public double I { get; private set; }
		public double J { get; private set; }
		public double K { get; private set; }
		public double LongitudeI { get; private set; }
		public double LongitudeJ { get; private set; }
		public double LongitudeK { get; private set; }
		public double Length { get; private set; }
		public double Width { get; private set; }

		public void XYZIJK(double x, double y, double z, double i, double j, double k, double li, double lj, double lk, double length, double width)
		{
			X = x;
			Y = y;
			Z = z;
			I = i;
			J = j;
			K = k;
			LongitudeI = li;
			LongitudeJ = lj;
			LongitudeK = lk;
			Length = length;
			Width = width;
		}
	}

	/// <summary>
	/// An ellipse: the longitude is its major axis.
	/// </summary>
	public class GeoEllipse : GeoOblong
	{
	}

	/// <summary>
	/// A closed slot, with its type code.
	/// </summary>
	public class GeoClosedSlot : GeoOblong
	{
		public int Type { get; private set; }

		public void XYZIJK(int type, double x, double y, double z, double i, double j, double k, double li, double lj, double lk, double length, double width)
		{
			Type = type;
			XYZIJK(x, y, z, i, j, k, li, lj, lk, length, width);
		}
	}

	/// <summary>
	/// A notch (a slot open at one end), with its type code.
	/// </summary>
	public class GeoNotch : GeoClosedSlot
	{
	}

	/// <summary>
	/// An open slot: position, direction and width.
	/// </summary>
	public class GeoOpenSlot
	{
		public double X { get; private set; }
		public double Y { get; private set; }
		public double Z { get; private set; }
		public double I { get; private set; }
		public double J { get; private set; }
		public double K { get; private set; }
		public double Width { get; private set; }

		public GeoOpenSlot()
		{
		}

		public void XYZIJK(double x, double y, double z, double i, double j, double k, double width)
		{
			X = x;
			Y = y;
			Z = z;
			I = i;
			J = j;
			K = k;
			Width = width;
		}
	}

	/// <summary>
	/// A wedge: position, normal, direction and included angle (kept in a private field, as no
	/// caller reads it).
	/// </summary>
	public class GeoWedge
	{
		private double angle;

		public double X { get; private set; }
		public double Y { get; private set; }
		public double Z { get; private set; }
		public double I { get; private set; }
		public double J { get; private set; }
		public double K { get; private set; }
		public double DirectionI { get; private set; }
		public double DirectionJ { get; private set; }
		public double DirectionK { get; private set; }

		public GeoWedge()
		{
		}

		public void XYZIJK(double x, double y, double z, double i, double j, double k, double di, double dj, double dk, double angle)
		{
			X = x;
			Y = y;
			Z = z;
			I = i;
			J = j;
			K = k;
			DirectionI = di;
			DirectionJ = dj;
			DirectionK = dk;
			this.angle = angle;
		}
	}
}
