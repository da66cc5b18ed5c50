/*
 * gives the tests two pieces of shared setup: a base class whose Dispose closes every part a test
 * created or received, and builders that make a nominal feature or annotation, name it and add it
 * to a part. xUnit disposes each test class instance after its test, so parts made through NewPart
 * or Track are closed once that test ends.
 */
using System;
using System.Collections.Generic;
using MidaVex.GdtAnalysis;
using MidaVex.Geometry;

namespace MidaVex.GdtAnalysisSupport.Tests
{
	/// <summary>
	/// Closes every part a test made. Under Mono a part left to its finalizer with features in it aborts
	/// the runtime at exit (the last COM release runs on the finalizer thread), so callers close parts.
	/// </summary>
	public abstract class PartTestBase : IDisposable
	{
		readonly List<GdtPart> _parts = new List<GdtPart>();

		protected GdtPart Track(GdtPart part)
		{
			// null models pass through untracked, so Dispose never calls Close on null
			if (part != null) _parts.Add(part);
			return part;
		}

		protected GdtPart NewPart()
		{
			return Track(new GdtPart());
		}

		public void Dispose()
		{
			// parts are closed in the order they were tracked, and a part the test already closed
			// is closed again here
			foreach (GdtPart part in _parts) part.Close();
		}
	}

	/// <summary>builds features and annotations the way a caller of the library does</summary>
	internal static class PartBuilder
	{
		public static GdtPlane Plane(GdtPart part, string name, double x, double y, double z, double i, double j, double k)
		{
			GdtPlane plane = new GdtPlane();
			GeoPlane geometry = new GeoPlane();
			geometry.XYZIJK(x, y, z, i, j, k);
			plane.SetNomPlane(geometry);
			plane.Name = name;
			part.Features.Add(plane);
			return plane;
		}

		public static GdtCylinder Hole(GdtPart part, string name, double x, double y, double z, double i, double j, double k, double radius)
		{
			GdtCylinder hole = new GdtCylinder();
			GeoCylinder geometry = new GeoCylinder();
			geometry.XYZIJKR(x, y, z, i, j, k, radius);
			hole.SetNomCylinder(geometry);
			hole.Name = name;
			part.Features.Add(hole);
			return hole;
		}

		public static GdtDatum Datum(GdtPart part, GdtFeature feature, string identifier)
		{
			GdtDatum datum = new GdtDatum();
			datum.DatumIdentifier = identifier;
			datum.Feature = feature;
			// names come out as DatumA, DatumB and so on, the keys tests look up in Annotations
			datum.Name = "Datum" + identifier;
			part.Annotations.Add(datum);
			return datum;
		}

		public static T Dimension<T>(GdtPart part, GdtFeature feature, string name, double nominal, double plus, double minus) where T : GdtDimensionTolerance, new()
		{
			T dimension = new T();
			dimension.Feature = feature;
			dimension.Name = name;
			// the type is always PlusMinus, so limits come from the nominal and both tolerances;
			// tests that need another type set it on the returned dimension
			dimension.Type = GdtDimensionTolerance.GdtDimensionType.PlusMinus;
			dimension.Nominal = nominal;
			dimension.PlusTolerance = plus;
			dimension.MinusTolerance = minus;
			part.Annotations.Add(dimension);
			return dimension;
		}

		public static GdtAppliedDatumCollection Datums(params GdtDatum[] datums)
		{
			GdtAppliedDatumCollection collection = new GdtAppliedDatumCollection();
			// each datum is wrapped in its own GdtAppliedDatum
			foreach (GdtDatum datum in datums) collection.Add(new GdtAppliedDatum(datum));
			return collection;
		}

		public static GdtPosition Position(GdtPart part, GdtFeature feature, string name, double tolerance, params GdtDatum[] datums)
		{
			GdtPosition position = new GdtPosition();
			position.Feature = feature;
			position.Name = name;
			position.Tolerance = tolerance;
			position.ZoneType = GdtPosition.GdtPositionZoneType.Cylindrical;
			// the first datum becomes primary, the second secondary and the third tertiary;
			// further ones are ignored, and none leaves the frame without datums
			if (datums.Length > 0) position.SetPrimaryDatums(Datums(datums[0]));
			if (datums.Length > 1) position.SetSecondaryDatums(Datums(datums[1]));
			if (datums.Length > 2) position.SetTertiaryDatums(Datums(datums[2]));
			part.Annotations.Add(position);
			return position;
		}
	}
}
