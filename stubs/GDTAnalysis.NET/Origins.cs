// Replacement of the core assembly GDTAnalysis.NET (namespace MidaVex.GdtAnalysis), written from this library's callers in src/; the maker's assembly is not available. This file: the vector and origin helpers that the features and annotations share.
using System;
using System.Collections.Generic;
using MidaVex.Geometry;

namespace MidaVex.GdtAnalysis
{
	/// <summary>a point or direction in part coordinates, for the origin arithmetic</summary>
	internal struct GdtVector3
	{
		const double Tiny = 1e-12;

		public readonly double X, Y, Z;

		public GdtVector3(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		/// <summary>the components of v, or zero when it is null or invalid</summary>
		public static GdtVector3 Of(GeoUnitVector v)
		{
			return v != null && v.IsValid ? new GdtVector3(v.I, v.J, v.K) : new GdtVector3();
		}

		public static GdtVector3 operator +(GdtVector3 a, GdtVector3 b)
		{
			return new GdtVector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static GdtVector3 operator -(GdtVector3 a, GdtVector3 b)
		{
			return new GdtVector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static GdtVector3 operator *(GdtVector3 a, double s)
		{
			return new GdtVector3(a.X * s, a.Y * s, a.Z * s);
		}

		public static GdtVector3 operator /(GdtVector3 a, double s)
		{
			return new GdtVector3(a.X / s, a.Y / s, a.Z / s);
		}

		public double Dot(GdtVector3 b)
		{
			return X * b.X + Y * b.Y + Z * b.Z;
		}

		public GdtVector3 Cross(GdtVector3 b)
		{
			return new GdtVector3(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X);
		}

		public double Length
		{
			get { return Math.Sqrt(Dot(this)); }
		}

		/// <summary>shorter than 1e-12 (NaN is not zero); on a direction from Unit or a GeoUnitVector the same as exactly zero</summary>
		public bool IsZero
		{
			get { return Length < Tiny; }
		}

		/// <summary>this scaled to length 1, or zero when it is shorter than 1e-12 or its length is NaN</summary>
		public GdtVector3 Unit()
		{
			return double.IsNaN(Length) ? new GdtVector3() : UnitKeepingNaN();
		}

		/// <summary>this scaled to length 1, or zero when it is shorter than 1e-12; NaN stays NaN (the dimensions' angles and countersinks)</summary>
		public GdtVector3 UnitKeepingNaN()
		{
			double length = Length;
			return length < Tiny ? new GdtVector3() : this * (1.0 / length);
		}

		/// <summary>the part of this vector across the unit vector axis</summary>
		public GdtVector3 Across(GdtVector3 axis)
		{
			return this - axis * Dot(axis);
		}

		public GeoUnitVector ToUnitVector()
		{
			return IsZero ? new GeoUnitVector() : new GeoUnitVector(X, Y, Z);
		}
	}

	/// <summary>an origin (of a feature, as its DistanceBetweenOriginData gives it, or computed from others): its type, a point and a unit direction (zero when it has none)</summary>
	internal sealed class GdtOrigin
	{
		public readonly GdtFeature.GdtDistanceBetweenOriginType Type;
		public readonly GdtVector3 Point;
		public readonly GdtVector3 Direction;

		/// <summary>an origin whose direction is scaled to length 1 (zero when it is (nearly) zero)</summary>
		public GdtOrigin(GdtFeature.GdtDistanceBetweenOriginType type, GdtVector3 point, GdtVector3 direction)
			: this(type, point, direction, true)
		{
		}

		GdtOrigin(GdtFeature.GdtDistanceBetweenOriginType type, GdtVector3 point, GdtVector3 direction, bool unit)
		{
			Type = type;
			Point = point;
			Direction = unit ? direction.Unit() : direction;
		}

		public bool IsPlane
		{
			get { return Type == GdtFeature.GdtDistanceBetweenOriginType.DistanceBetweenOriginPlanes && !Direction.IsZero; }
		}

		/// <summary>an axis: a line origin, or a point origin with a direction (circle, cone)</summary>
		public bool IsAxis
		{
			get
			{
				return (Type == GdtFeature.GdtDistanceBetweenOriginType.DistanceBetweenOriginLines || Type == GdtFeature.GdtDistanceBetweenOriginType.kPointMethod)
					&& !Direction.IsZero;
			}
		}

		/// <summary>a line origin with a direction (a point origin with a direction is not one)</summary>
		public bool IsLine
		{
			get { return Type == GdtFeature.GdtDistanceBetweenOriginType.DistanceBetweenOriginLines && !Direction.IsZero; }
		}

		public bool IsPoint
		{
			get { return Type != GdtFeature.GdtDistanceBetweenOriginType.none && Direction.IsZero; }
		}

		[ThreadStatic]
		static List<GdtFeature> _busy;

		/// <summary>the origin of a feature, or null (also for a feature whose origin is being computed, which breaks cycles)</summary>
		public static GdtOrigin Of(GdtFeature feature, GdtActualNominal which)
		{
			if (feature == null) return null;
			if (_busy == null) _busy = new List<GdtFeature>();
			if (_busy.Contains(feature)) return null;
			_busy.Add(feature);
			try
			{
				return Read(feature, which, true);
			}
			finally
			{
				_busy.Remove(feature);
			}
		}

		/// <summary>the origins of features, the features without one left out</summary>
		public static List<GdtOrigin> Of(IEnumerable<GdtFeature> features, GdtActualNominal which)
		{
			List<GdtOrigin> list = new List<GdtOrigin>();
			foreach (GdtFeature feature in features)
			{
				GdtOrigin origin = Of(feature, which);
				if (origin != null) list.Add(origin);
			}
			return list;
		}

		/// <summary>the nominal origin of a feature with its direction as the feature gives it, or null (the dimensions' origins)</summary>
		public static GdtOrigin Nominal(GdtFeature feature)
		{
			return feature == null ? null : Read(feature, GdtActualNominal.Nominal, false);
		}

		/// <summary>the nominal origin point of a feature, zero when it has none</summary>
		public static GdtVector3 NominalPoint(GdtFeature feature)
		{
			GdtOrigin origin = Nominal(feature);
			return origin == null ? new GdtVector3() : origin.Point;
		}

		static GdtOrigin Read(GdtFeature feature, GdtActualNominal which, bool unit)
		{
			GeoPoint point = new GeoPoint();
			GeoUnitVector direction = new GeoUnitVector();
			GdtFeature.GdtDistanceBetweenOriginType type = feature.DistanceBetweenOriginData(which, point, direction);
			if (type == GdtFeature.GdtDistanceBetweenOriginType.none) return null;
			return new GdtOrigin(type, new GdtVector3(point.X, point.Y, point.Z), GdtVector3.Of(direction), unit);
		}

		/// <summary>the nominal direction of a feature for angles: its angle direction, else its origin direction (invalid when none)</summary>
		public static GeoUnitVector FeatureDirection(GdtFeature feature)
		{
			GeoUnitVector direction = new GeoUnitVector();
			if (feature == null) return direction;
			feature.AngleBetweenOriginData(GdtActualNominal.Nominal, direction);
			if (!direction.IsValid) feature.DistanceBetweenOriginData(GdtActualNominal.Nominal, new GeoPoint(), direction);
			return direction;
		}

		/// <summary>fills the origin arguments of DistanceBetweenOriginData and returns type</summary>
		public static GdtFeature.GdtDistanceBetweenOriginType Fill(GeoPoint point, GeoUnitVector direction, double x, double y, double z, double i, double j, double k,
			GdtFeature.GdtDistanceBetweenOriginType type)
		{
			if (point != null) point.XYZ(x, y, z);
			if (direction != null) direction.IJK(i, j, k);
			return type;
		}

		/// <summary>fills point and direction from origin (untouched when it is null) and returns its type</summary>
		public static GdtFeature.GdtDistanceBetweenOriginType Fill(GdtOrigin origin, GeoPoint point, GeoUnitVector direction)
		{
			if (origin == null) return GdtFeature.GdtDistanceBetweenOriginType.none;
			return Fill(point, direction, origin.Point.X, origin.Point.Y, origin.Point.Z, origin.Direction.X, origin.Direction.Y, origin.Direction.Z, origin.Type);
		}

		/// <summary>fills the argument of AngleBetweenOriginData</summary>
		public static void FillDirection(GeoUnitVector direction, double i, double j, double k)
		{
			if (direction != null) direction.IJK(i, j, k);
		}

		/// <summary>fills direction with the direction of origin, when it has one</summary>
		public static void FillDirection(GdtOrigin origin, GeoUnitVector direction)
		{
			if (origin != null && !origin.Direction.IsZero) FillDirection(direction, origin.Direction.X, origin.Direction.Y, origin.Direction.Z);
		}
	}

	/// <summary>the name of an annotation for messages</summary>
	internal static class GdtLabel
	{
		/// <summary>the annotation's name, or its type name when it has none</summary>
		public static string Of(GdtAnnotation annotation)
		{
			return string.IsNullOrEmpty(annotation.Name) ? annotation.GetType().Name : annotation.Name;
		}
	}
}
