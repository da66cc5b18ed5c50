// Replacement of the core assembly GDTAnalysis.NET (namespace MidaVex.GdtAnalysis), written from this library's callers in src/; the maker's assembly is not available.
// This file: the features built from other features (best-fit planes, extrudes, patterns, the compound hole, slot,
// notch, width and wedge, the intersect line, plane, point and circle) and the ISO size characteristics.
//
// Every relation to another feature is a feature-typed field or a List<GdtFeature> field assigned through
// SetFeature / SetFeatures, so it is persisted and each referenced feature lists this feature in its
// GetAppliedFeatures(). Where the callers read an origin that follows from the defining features (intersect
// features, best-fit planes, patterns, compound holes), it is computed from their nominal origins on each call, so it
// follows the changes that GdtMedianPart makes to them.
//
// Bases: GdtCompoundClosedSlot3D derives from GdtSimpleClosedSlot and GdtCompoundNotch from GdtSimpleNotch, because
// the verification's InitializeFeature tests `is GdtCompoundClosedSlot3D` / `is GdtCompoundNotch` only inside its GdtSimpleClosedSlot /
// GdtSimpleNotch branches, and OverConstrained reads GetNomClosedSlot of a GdtCompoundClosedSlot3D through `as GdtSimpleClosedSlot`.
// GdtCompoundWidth is not a GdtOpenSlot (InitializeFeature tests GdtOpenSlot before GdtCompoundWidth). None of them is IMeasurePoints
// (IsConstructSubFeature counts the compounds as construct features).
using System;
using System.Collections;
using System.Collections.Generic;
using MidaVex.Geometry;

namespace MidaVex.GdtAnalysis
{
	/// <summary>one ISO size characteristic (modifier) of a size dimension, with its restricted portion</summary>
	public class GdtSizeCharacteristic
	{
		public int Characteristic { get; set; }

		public bool HasRestrictedPortion { get; set; }

		public double RestrictedPortion { get; set; }
	}

	/// <summary>
	/// The ISO size characteristics of one limit of a size dimension. It is persistable, so an annotation that holds it
	/// in a field has it persisted as a related object.
	/// </summary>
	public class GdtSizeCharacteristicCollection : CollectionBase, IGdtPersistance
	{
		public void Add(GdtSizeCharacteristic characteristic)
		{
			List.Add(characteristic);
		}

		public GdtSizeCharacteristic this[int index]
		{
			get { return (GdtSizeCharacteristic)List[index]; }
		}

		GdtPersistBag Save()
		{
			GdtPersistBag bag = new GdtPersistBag();
			bag.Integers.Add(new GdtPersistancePair("Count", Count));
			for (int ii = 0; ii < Count; ii++) GdtPersist.Save(this[ii], "S" + ii + "_", bag);
			return bag;
		}

		public int GetVersion()
		{
			return 1;
		}

		public GdtPersistancePairCollection GetStrings()
		{
			return Save().Strings;
		}

		public GdtPersistancePairCollection GetIntegers()
		{
			return Save().Integers;
		}

		public GdtPersistancePairCollection GetDoubles()
		{
			return Save().Doubles;
		}

		public GdtPersistancePairCollection GetFeatures()
		{
			return Save().Features;
		}

		public GdtPersistancePairCollection GetAnnotations()
		{
			return Save().Annotations;
		}

		public GdtPersistancePairCollection GetRelatedObjects()
		{
			return Save().Related;
		}

		public GdtPersistancePairCollection ReferencedFeatures(GdtPersistancePairCollection current)
		{
			return current ?? new GdtPersistancePairCollection();
		}

		public GdtPersistancePairCollection ReferencedAnnotations(GdtPersistancePairCollection current)
		{
			return current ?? new GdtPersistancePairCollection();
		}

		public bool LoadObject(int version, GdtPersistancePairCollection integers, GdtPersistancePairCollection doubles, GdtPersistancePairCollection strings,
			GdtPersistancePairCollection features, GdtPersistancePairCollection annotations, GdtPersistancePairCollection relatedobjects)
		{
			GdtPersistBag bag = new GdtPersistBag(integers, doubles, strings, features, annotations, relatedobjects);
			Clear();
			int count = 0;
			foreach (GdtPersistancePair pair in bag.Integers)
			{
				if (pair != null && pair.Name == "Count") count = Convert.ToInt32(pair.NamedObject);
			}
			for (int ii = 0; ii < count; ii++)
			{
				GdtSizeCharacteristic characteristic = new GdtSizeCharacteristic();
				GdtPersist.Load(characteristic, "S" + ii + "_", bag);
				Add(characteristic);
			}
			return true;
		}
	}

	/// <summary>the origin arithmetic of the features in this file: intersections, centroids and fits of the defining features' origins</summary>
	internal static class GdtCompoundOrigin
	{
		const double Parallel = 1e-9;

		public static GdtVector3 Centroid(List<GdtOrigin> origins)
		{
			GdtVector3 sum = new GdtVector3();
			foreach (GdtOrigin data in origins) sum = sum + data.Point;
			return origins.Count == 0 ? sum : sum * (1.0 / origins.Count);
		}

		/// <summary>the direction of the first origin when every origin has a direction parallel to it, else zero</summary>
		public static GdtVector3 CommonDirection(List<GdtOrigin> origins)
		{
			if (origins.Count == 0 || origins[0].Direction.IsZero) return new GdtVector3();
			GdtVector3 first = origins[0].Direction;
			foreach (GdtOrigin data in origins)
			{
				if (data.Direction.IsZero || Math.Abs(data.Direction.Dot(first)) < 1.0 - Parallel) return new GdtVector3();
			}
			return first;
		}

		/// <summary>the line where two plane origins meet (through the point of it nearest their two points), or null</summary>
		public static GdtOrigin PlanePlane(GdtOrigin a, GdtOrigin b)
		{
			if (a == null || b == null || !a.IsPlane || !b.IsPlane) return null;
			GdtVector3 n1 = a.Direction, n2 = b.Direction;
			GdtVector3 u = n1.Cross(n2);
			double uu = u.Dot(u);
			if (uu < Parallel) return null;
			double h1 = n1.Dot(a.Point), h2 = n2.Dot(b.Point), c = n1.Dot(n2);
			// the point of the line nearest the global origin: x = c1 n1 + c2 n2 with n1.x = h1 and n2.x = h2
			double c1 = (h1 - h2 * c) / uu, c2 = (h2 - h1 * c) / uu;
			GdtVector3 onLine = n1 * c1 + n2 * c2;
			GdtVector3 dir = u.Unit();
			GdtVector3 mid = (a.Point + b.Point) * 0.5;
			GdtVector3 point = onLine + dir * dir.Dot(mid - onLine);
			return new GdtOrigin(GdtFeature.GdtDistanceBetweenOriginType.DistanceBetweenOriginLines, point, dir);
		}

		/// <summary>
		/// the point where two origins meet: a plane and an axis (directed by the axis), a plane and a point (the point
		/// projected, directed by the normal), an axis and a point (the point projected, directed by the axis), two axes (the
		/// middle of their nearest points, no direction); null for two planes, two points or parallel pairs
		/// </summary>
		public static GdtOrigin Intersect(GdtOrigin a, GdtOrigin b)
		{
			if (a == null || b == null) return null;
			if (!a.IsPlane && b.IsPlane) return Intersect(b, a);
			if (a.IsPlane)
			{
				if (b.IsAxis)
				{
					double den = a.Direction.Dot(b.Direction);
					if (Math.Abs(den) < Parallel) return null;
					double t = a.Direction.Dot(a.Point - b.Point) / den;
					return new GdtOrigin(GdtFeature.GdtDistanceBetweenOriginType.kPointMethod, b.Point + b.Direction * t, b.Direction);
				}
				if (b.IsPoint)
				{
					GdtVector3 projected = b.Point - a.Direction * a.Direction.Dot(b.Point - a.Point);
					return new GdtOrigin(GdtFeature.GdtDistanceBetweenOriginType.kPointMethod, projected, a.Direction);
				}
				return null;
			}
			if (!a.IsAxis && b.IsAxis) return Intersect(b, a);
			if (a.IsAxis && b.IsPoint)
			{
				GdtVector3 projected = a.Point + a.Direction * a.Direction.Dot(b.Point - a.Point);
				return new GdtOrigin(GdtFeature.GdtDistanceBetweenOriginType.kPointMethod, projected, a.Direction);
			}
			if (a.IsAxis && b.IsAxis)
			{
				GdtVector3 w = a.Point - b.Point;
				double c = a.Direction.Dot(b.Direction), den = 1.0 - c * c;
				if (den < Parallel) return null;
				double d = a.Direction.Dot(w), e = b.Direction.Dot(w);
				double s = (c * e - d) / den, t = (e - c * d) / den;
				GdtVector3 middle = ((a.Point + a.Direction * s) + (b.Point + b.Direction * t)) * 0.5;
				return new GdtOrigin(GdtFeature.GdtDistanceBetweenOriginType.kPointMethod, middle, new GdtVector3());
			}
			return null;
		}

		/// <summary>
		/// the plane of the circle where a cone meets a coaxial cylinder: normal to the cone axis, at R / tan(half angle)
		/// from the apex along the axis (a cone opens along its axis, as GdtMedianPart moves a countersink's apex)
		/// </summary>
		public static GdtOrigin ConeCylinder(GeoCone cone, GeoCylinder cylinder)
		{
			if (cone == null || cylinder == null || cone.FullAngle <= 0.0 || cone.FullAngle >= Math.PI) return null;
			GdtVector3 axis = new GdtVector3(cone.I, cone.J, cone.K).Unit();
			if (axis.IsZero) return null;
			double along = cylinder.R / Math.Tan(cone.FullAngle / 2.0);
			return new GdtOrigin(GdtFeature.GdtDistanceBetweenOriginType.DistanceBetweenOriginPlanes, new GdtVector3(cone.X, cone.Y, cone.Z) + axis * along, axis);
		}

		/// <summary>
		/// the plane through the origins: the mean of the plane normals (each turned to the first) through the centroid,
		/// or with no plane among them the plane through three or more points (the largest triangle of them), turned to
		/// the mean direction of the points
		/// </summary>
		public static GdtOrigin BestFitPlane(List<GdtOrigin> origins)
		{
			if (origins.Count == 0) return null;
			GdtVector3 centroid = Centroid(origins);
			GdtVector3 normal = new GdtVector3();
			foreach (GdtOrigin data in origins)
			{
				if (!data.IsPlane) continue;
				normal = normal + (normal.Dot(data.Direction) < 0.0 ? data.Direction * -1.0 : data.Direction);
			}
			if (normal.Unit().IsZero && origins.Count >= 3)
			{
				GdtVector3 p0 = origins[0].Point, p1 = p0;
				foreach (GdtOrigin data in origins)
				{
					if ((data.Point - p0).Length > (p1 - p0).Length) p1 = data.Point;
				}
				foreach (GdtOrigin data in origins)
				{
					GdtVector3 candidate = (p1 - p0).Cross(data.Point - p0);
					if (candidate.Length > normal.Length) normal = candidate;
				}
				GdtVector3 mean = new GdtVector3();
				foreach (GdtOrigin data in origins) mean = mean + data.Direction;
				if (normal.Dot(mean) < 0.0) normal = normal * -1.0;
			}
			normal = normal.Unit();
			if (normal.IsZero) return null;
			return new GdtOrigin(GdtFeature.GdtDistanceBetweenOriginType.DistanceBetweenOriginPlanes, centroid, normal);
		}

		/// <summary>the features of values without nulls and without owner (a feature cannot be built from itself)</summary>
		public static List<GdtFeature> Members(IEnumerable<GdtFeature> values, GdtFeature owner)
		{
			List<GdtFeature> list = new List<GdtFeature>();
			if (values == null) return list;
			foreach (GdtFeature feature in values)
			{
				if (feature != null && feature != owner) list.Add(feature);
			}
			return list;
		}

		/// <summary>an end or closed-end feature given as IMeasurePoints (it must be a feature)</summary>
		public static GdtFeature Feature(IMeasurePoints measured, string parameter)
		{
			if (measured == null) return null;
			GdtFeature feature = measured as GdtFeature;
			if (feature == null) throw new ArgumentException("The end feature must be a GdtFeature.", parameter);
			return feature;
		}
	}

	/// <summary>
	/// A plane fitted through its sub-features (usually coplanar faces). Its origin is that plane; BestfitPlane hands its
	/// controls down to its GdtPlane sub-features.
	/// </summary>
	public class GdtBestfitPlane : GdtFeature, IGdtSubFeatures
	{
		List<GdtFeature> _subFeatures = new List<GdtFeature>();

		public GdtAppliedFeatureCollection GetSubFeatures()
		{
			return new GdtAppliedFeatureCollection(_subFeatures);
		}

		/// <summary>replaces the features that the plane is fitted through (null entries are skipped)</summary>
		public void SetSubFeatures(IEnumerable<GdtFeature> features)
		{
			SetFeatures(_subFeatures, GdtCompoundOrigin.Members(features, this));
		}

		GdtOrigin Origin(GdtActualNominal which)
		{
			return GdtCompoundOrigin.BestFitPlane(GdtOrigin.Of(_subFeatures, which));
		}

		public override GdtDistanceBetweenOriginType DistanceBetweenOriginData(GdtActualNominal which, GeoPoint point, GeoUnitVector direction)
		{
			return GdtOrigin.Fill(Origin(which), point, direction);
		}

		public override void AngleBetweenOriginData(GdtActualNominal which, GeoUnitVector direction)
		{
			GdtOrigin.FillDirection(Origin(which), direction);
		}
	}

	/// <summary>
	/// A profile extruded along its normal: the profile features (sub-features), the feature it starts from (reference)
	/// and, when blind, the feature it ends at (bottom). Its origin is the plane through the reference feature's origin
	/// (else the first sub-feature's) normal to the extrusion.
	/// </summary>
	public class GdtExtrude : GdtFeature, IGdtSubFeatures
	{
		List<GdtFeature> _subFeatures = new List<GdtFeature>();
		GdtFeature _referenceFeature;
		GdtFeature _bottomFeature;
		GeoUnitVector _nomNormal;

		public bool IsBlind { get; set; }

		public GdtAppliedFeatureCollection GetSubFeatures()
		{
			return new GdtAppliedFeatureCollection(_subFeatures);
		}

		/// <summary>replaces the profile features (null entries are skipped)</summary>
		public void SetSubFeatures(IEnumerable<GdtFeature> features)
		{
			SetFeatures(_subFeatures, GdtCompoundOrigin.Members(features, this));
		}

		public GdtFeature GetReferenceFeature()
		{
			return _referenceFeature;
		}

		public void SetReferenceFeature(GdtFeature feature)
		{
			SetFeature(ref _referenceFeature, feature == this ? null : feature);
		}

		public GdtFeature GetBottomFeature()
		{
			return _bottomFeature;
		}

		public void SetBottomFeature(GdtFeature feature)
		{
			SetFeature(ref _bottomFeature, feature == this ? null : feature);
		}

		/// <summary>a copy of the extrusion direction (null when unset)</summary>
		public GeoUnitVector GetNomNormal()
		{
			return GdtPersist.CopyGeometry(_nomNormal);
		}

		public void SetNomNormal(GeoUnitVector normal)
		{
			_nomNormal = GdtPersist.CopyGeometry(normal);
		}

		/// <summary>the reference and bottom features: they bound the extrude and are not part of it (IsExtrudeSub, AppliedTolerances)</summary>
		public override GdtObjectCollection GetNotRequiredReferenceFeatures()
		{
			GdtObjectCollection list = new GdtObjectCollection();
			foreach (GdtFeature feature in new GdtFeature[] { _referenceFeature, _bottomFeature })
			{
				if (feature != null && !_subFeatures.Contains(feature) && !list.Contains(feature)) list.Add(feature);
			}
			return list;
		}

		GdtOrigin Origin(GdtActualNominal which)
		{
			if (_nomNormal == null || !_nomNormal.IsValid) return null;
			GdtOrigin start = GdtOrigin.Of(_referenceFeature, which);
			if (start == null)
			{
				List<GdtOrigin> subs = GdtOrigin.Of(_subFeatures, which);
				if (subs.Count == 0) return null;
				start = subs[0];
			}
			return new GdtOrigin(GdtDistanceBetweenOriginType.DistanceBetweenOriginPlanes, start.Point,
				new GdtVector3(_nomNormal.I, _nomNormal.J, _nomNormal.K));
		}

		public override GdtDistanceBetweenOriginType DistanceBetweenOriginData(GdtActualNominal which, GeoPoint point, GeoUnitVector direction)
		{
			return GdtOrigin.Fill(Origin(which), point, direction);
		}

		public override void AngleBetweenOriginData(GdtActualNominal which, GeoUnitVector direction)
		{
			if (_nomNormal != null && _nomNormal.IsValid && direction != null) direction.IJK(_nomNormal.I, _nomNormal.J, _nomNormal.K);
		}
	}

	/// <summary>
	/// A pattern of features (sub-features, in their order; members may be patterns or compound holes). Its origin is
	/// the centroid of the members' origins: a plane or an axis when all members are parallel planes or parallel axes,
	/// otherwise a point without direction, so that GetPlanarZoneVector falls back to the first member of a
	/// pattern that is not a row.
	/// </summary>
	public class GdtPattern : GdtFeature, IGdtSubFeatures
	{
		public enum GdtPatternType
		{
			/// <summary>any pattern that is not a row</summary>
			kGeneral = 0,
			kRow = 1,
		}

		List<GdtFeature> _subFeatures = new List<GdtFeature>();
		GdtPatternType _patternType;

		public GdtAppliedFeatureCollection GetSubFeatures()
		{
			return new GdtAppliedFeatureCollection(_subFeatures);
		}

		/// <summary>replaces the members (null entries are skipped)</summary>
		public void SetSubFeatures(IEnumerable<GdtFeature> features)
		{
			SetFeatures(_subFeatures, GdtCompoundOrigin.Members(features, this));
		}

		public GdtPatternType PatternType()
		{
			return _patternType;
		}

		public void SetPatternType(GdtPatternType type)
		{
			_patternType = type;
		}

		public override GdtDistanceBetweenOriginType DistanceBetweenOriginData(GdtActualNominal which, GeoPoint point, GeoUnitVector direction)
		{
			List<GdtOrigin> subs = GdtOrigin.Of(_subFeatures, which);
			if (subs.Count == 0) return GdtDistanceBetweenOriginType.none;
			GdtDistanceBetweenOriginType type = subs[0].Type;
			foreach (GdtOrigin data in subs)
			{
				if (data.Type != type) type = GdtDistanceBetweenOriginType.kPointMethod;
			}
			GdtVector3 common = GdtCompoundOrigin.CommonDirection(subs);
			bool planesOrAxes = type == GdtDistanceBetweenOriginType.DistanceBetweenOriginPlanes || type == GdtDistanceBetweenOriginType.DistanceBetweenOriginLines;
			if (!planesOrAxes || common.IsZero)
			{
				type = GdtDistanceBetweenOriginType.kPointMethod;
				common = new GdtVector3();
			}
			return GdtOrigin.Fill(new GdtOrigin(type, GdtCompoundOrigin.Centroid(subs), common), point, direction);
		}

		/// <summary>the direction of the members when they are all parallel</summary>
		public override void AngleBetweenOriginData(GdtActualNominal which, GeoUnitVector direction)
		{
			GdtVector3 common = GdtCompoundOrigin.CommonDirection(GdtOrigin.Of(_subFeatures, which));
			if (!common.IsZero && direction != null) direction.IJK(common.X, common.Y, common.Z);
		}
	}

	/// <summary>
	/// A hole made of several features along one axis (bores, countersink cones, planes), with the feature at its
	/// bottom when blind (usually one of the sub-features too). Its origin is the axis of its smallest cylinder (the main
	/// bore, as FeatureConstraints and InitializeFeature take it), else of its first cone.
	/// </summary>
	public class GdtCompoundHole : GdtFeature, IGdtSubFeatures
	{
		public enum GdtCompoundHoleType
		{
			BiFeature = 0,
			CounterSunk = 1,
			CountersinkCounterdrill = 2,
		}

		List<GdtFeature> _subFeatures = new List<GdtFeature>();
		GdtFeature _bottomFeature;
		GdtCompoundHoleType _compoundType;

		public bool IsBlind { get; set; }

		public GdtAppliedFeatureCollection GetSubFeatures()
		{
			return new GdtAppliedFeatureCollection(_subFeatures);
		}

		/// <summary>replaces the features of the hole, in their order (null entries are skipped)</summary>
		public void SetSubFeatures(IEnumerable<GdtFeature> features)
		{
			SetFeatures(_subFeatures, GdtCompoundOrigin.Members(features, this));
		}

		public GdtFeature GetBottomFeature()
		{
			return _bottomFeature;
		}

		public void SetBottomFeature(GdtFeature feature)
		{
			SetFeature(ref _bottomFeature, feature == this ? null : feature);
		}

		public GdtCompoundHoleType CompoundType()
		{
			return _compoundType;
		}

		public void SetCompoundType(GdtCompoundHoleType type)
		{
			_compoundType = type;
		}

		GdtOrigin Origin(GdtActualNominal which)
		{
			GdtFeature axis = null;
			double radius = double.MaxValue;
			foreach (GdtFeature feature in _subFeatures)
			{
				GdtSimpleCylinder cylinder = feature as GdtSimpleCylinder;
				GeoCylinder nom = cylinder == null ? null : cylinder.GetNomCylinder();
				if (nom != null && nom.R < radius)
				{
					radius = nom.R;
					axis = cylinder;
				}
			}
			if (axis == null)
			{
				foreach (GdtFeature feature in _subFeatures)
				{
					if (feature is GdtSimpleCone && feature != _bottomFeature)
					{
						axis = feature;
						break;
					}
				}
			}
			GdtOrigin origin = GdtOrigin.Of(axis, which);
			if (origin == null || !origin.IsAxis) return null;
			return new GdtOrigin(GdtDistanceBetweenOriginType.DistanceBetweenOriginLines, origin.Point, origin.Direction);
		}

		public override GdtDistanceBetweenOriginType DistanceBetweenOriginData(GdtActualNominal which, GeoPoint point, GeoUnitVector direction)
		{
			return GdtOrigin.Fill(Origin(which), point, direction);
		}

		public override void AngleBetweenOriginData(GdtActualNominal which, GeoUnitVector direction)
		{
			GdtOrigin.FillDirection(Origin(which), direction);
		}
	}

	/// <summary>
	/// A closed slot through a depth built from its two side planes, its two ends and, when blind, its bottom. Its
	/// nominal slot is held by the base (SetNomClosedSlot); like GdtClosedSlot3D its origin is its centre axis.
	/// </summary>
	public class GdtCompoundClosedSlot3D : GdtSimpleClosedSlot
	{
		GdtPlane _planeFeature1;
		GdtPlane _planeFeature2;
		GdtFeature _endFeature1;
		GdtFeature _endFeature2;
		GdtFeature _bottomFeature;

		public bool IsBlind { get; set; }

		protected override GdtDistanceBetweenOriginType SlotOriginType
		{
			get { return GdtDistanceBetweenOriginType.DistanceBetweenOriginLines; }
		}

		public GdtPlane GetPlaneFeature1()
		{
			return _planeFeature1;
		}

		public GdtPlane GetPlaneFeature2()
		{
			return _planeFeature2;
		}

		public void SetPlaneFeatures(GdtPlane plane1, GdtPlane plane2)
		{
			SetFeature(ref _planeFeature1, plane1);
			SetFeature(ref _planeFeature2, plane2);
		}

		public IMeasurePoints GetEndFeature1()
		{
			return _endFeature1 as IMeasurePoints;
		}

		public IMeasurePoints GetEndFeature2()
		{
			return _endFeature2 as IMeasurePoints;
		}

		/// <summary>sets the two end features (planes or cylinders); each must be a GdtFeature</summary>
		public void SetEndFeatures(IMeasurePoints end1, IMeasurePoints end2)
		{
			SetFeature(ref _endFeature1, GdtCompoundOrigin.Feature(end1, "end1"));
			SetFeature(ref _endFeature2, GdtCompoundOrigin.Feature(end2, "end2"));
		}

		public GdtFeature GetBottomFeature()
		{
			return _bottomFeature;
		}

		public void SetBottomFeature(GdtFeature feature)
		{
			SetFeature(ref _bottomFeature, feature == this ? null : feature);
		}
	}

	/// <summary>
	/// A notch built from its two side planes, its closed end, when blind its bottom, and the feature its open side
	/// (length) is measured from. Its nominal notch is held by the base (SetNomNotch), whose origin is its mid plane.
	/// </summary>
	public class GdtCompoundNotch : GdtSimpleNotch
	{
		GdtPlane _planeFeature1;
		GdtPlane _planeFeature2;
		GdtFeature _closedEndFeature;
		GdtFeature _bottomFeature;
		GdtFeature _openSideReferenceFeature;

		public bool IsBlind { get; set; }

		public GdtPlane GetPlaneFeature1()
		{
			return _planeFeature1;
		}

		public GdtPlane GetPlaneFeature2()
		{
			return _planeFeature2;
		}

		public void SetPlaneFeatures(GdtPlane plane1, GdtPlane plane2)
		{
			SetFeature(ref _planeFeature1, plane1);
			SetFeature(ref _planeFeature2, plane2);
		}

		public IMeasurePoints GetClosedEndFeature()
		{
			return _closedEndFeature as IMeasurePoints;
		}

		/// <summary>sets the closed end feature (a plane or a cylinder); it must be a GdtFeature</summary>
		public void SetClosedEndFeature(IMeasurePoints end)
		{
			SetFeature(ref _closedEndFeature, GdtCompoundOrigin.Feature(end, "end"));
		}

		public GdtFeature GetBottomFeature()
		{
			return _bottomFeature;
		}

		public void SetBottomFeature(GdtFeature feature)
		{
			SetFeature(ref _bottomFeature, feature == this ? null : feature);
		}

		public GdtFeature GetOpenSideReferenceFeature()
		{
			return _openSideReferenceFeature;
		}

		public void SetOpenSideReferenceFeature(GdtFeature feature)
		{
			SetFeature(ref _openSideReferenceFeature, feature == this ? null : feature);
		}

		/// <summary>
		/// the open-side reference feature: it is not part of the notch, so it is no compound sub-feature
		/// (IsCompoundSubFeature) and the sort wrapper orders it through the notch's GdtLength instead
		/// </summary>
		public override GdtObjectCollection GetNotRequiredReferenceFeatures()
		{
			GdtObjectCollection list = new GdtObjectCollection();
			GdtFeature open = _openSideReferenceFeature;
			if (open != null && open != _planeFeature1 && open != _planeFeature2 && open != _closedEndFeature && open != _bottomFeature) list.Add(open);
			return list;
		}
	}

	/// <summary>a width between two planes; its nominal is an open slot (position, direction across the width, width) whose mid plane is its origin</summary>
	public class GdtCompoundWidth : GdtFeature
	{
		GdtFeature _planeFeature1;
		GdtFeature _planeFeature2;
		GeoOpenSlot _nomCompoundWidth;

		public GdtFeature GetPlaneFeature1()
		{
			return _planeFeature1;
		}

		public GdtFeature GetPlaneFeature2()
		{
			return _planeFeature2;
		}

		public void SetPlaneFeatures(GdtFeature plane1, GdtFeature plane2)
		{
			SetFeature(ref _planeFeature1, plane1 == this ? null : plane1);
			SetFeature(ref _planeFeature2, plane2 == this ? null : plane2);
		}

		public GeoOpenSlot GetNomCompoundWidth()
		{
			return GdtPersist.CopyGeometry(_nomCompoundWidth);
		}

		public void SetNomCompoundWidth(GeoOpenSlot width)
		{
			_nomCompoundWidth = GdtPersist.CopyGeometry(width);
		}

		public override GdtDistanceBetweenOriginType DistanceBetweenOriginData(GdtActualNominal which, GeoPoint point, GeoUnitVector direction)
		{
			GeoOpenSlot nom = _nomCompoundWidth;
			if (nom == null) return GdtDistanceBetweenOriginType.none;
			return GdtOrigin.Fill(new GdtOrigin(GdtDistanceBetweenOriginType.DistanceBetweenOriginPlanes,
				new GdtVector3(nom.X, nom.Y, nom.Z), new GdtVector3(nom.I, nom.J, nom.K)), point, direction);
		}

		public override void AngleBetweenOriginData(GdtActualNominal which, GeoUnitVector direction)
		{
			if (_nomCompoundWidth != null && direction != null) direction.IJK(_nomCompoundWidth.I, _nomCompoundWidth.J, _nomCompoundWidth.K);
		}
	}

	/// <summary>
	/// A wedge between two planes at an angle; its nominal is a GeoWedge (position, normal of its mid plane, direction,
	/// angle) whose mid plane is its origin, as InitializeFeature frames it like an open slot.
	/// </summary>
	public class GdtCompoundWedge : GdtFeature
	{
		GdtFeature _planeFeature1;
		GdtFeature _planeFeature2;
		GeoWedge _nomCompoundWedge;

		public GdtFeature GetPlaneFeature1()
		{
			return _planeFeature1;
		}

		public GdtFeature GetPlaneFeature2()
		{
			return _planeFeature2;
		}

		public void SetPlaneFeatures(GdtFeature plane1, GdtFeature plane2)
		{
			SetFeature(ref _planeFeature1, plane1 == this ? null : plane1);
			SetFeature(ref _planeFeature2, plane2 == this ? null : plane2);
		}

		public GeoWedge GetNomCompoundWedge()
		{
			return GdtPersist.CopyGeometry(_nomCompoundWedge);
		}

		/// <summary>position, normal, direction and angle (the angle is the size GdtMedianPart changes)</summary>
		public void SetNomCompoundWedge(GeoWedge wedge)
		{
			_nomCompoundWedge = GdtPersist.CopyGeometry(wedge);
		}

		public override GdtDistanceBetweenOriginType DistanceBetweenOriginData(GdtActualNominal which, GeoPoint point, GeoUnitVector direction)
		{
			GeoWedge nom = _nomCompoundWedge;
			if (nom == null) return GdtDistanceBetweenOriginType.none;
			return GdtOrigin.Fill(new GdtOrigin(GdtDistanceBetweenOriginType.DistanceBetweenOriginPlanes,
				new GdtVector3(nom.X, nom.Y, nom.Z), new GdtVector3(nom.I, nom.J, nom.K)), point, direction);
		}

		public override void AngleBetweenOriginData(GdtActualNominal which, GeoUnitVector direction)
		{
			if (_nomCompoundWedge != null && direction != null) direction.IJK(_nomCompoundWedge.I, _nomCompoundWedge.J, _nomCompoundWedge.K);
		}
	}

	/// <summary>the line where two planes meet; its line (and origin) is computed from the planes' nominal origins</summary>
	public class GdtIntersectLine : GdtFeature
	{
		GdtFeature _planeFeature1;
		GdtFeature _planeFeature2;

		/// <summary>the first plane (an applied feature whose Feature is null when unset)</summary>
		public GdtAppliedFeature GetPlaneFeature1()
		{
			return new GdtAppliedFeature(_planeFeature1);
		}

		public GdtAppliedFeature GetPlaneFeature2()
		{
			return new GdtAppliedFeature(_planeFeature2);
		}

		public void SetIntersectFeatures(GdtFeature plane1, GdtFeature plane2)
		{
			SetFeature(ref _planeFeature1, plane1 == this ? null : plane1);
			SetFeature(ref _planeFeature2, plane2 == this ? null : plane2);
		}

		GdtOrigin Origin(GdtActualNominal which)
		{
			return GdtCompoundOrigin.PlanePlane(GdtOrigin.Of(_planeFeature1, which), GdtOrigin.Of(_planeFeature2, which));
		}

		/// <summary>the nominal line; a line without direction (IsValid false) when the planes do not define one</summary>
		public GeoLine GetNomLine()
		{
			GeoLine line = new GeoLine();
			GdtOrigin origin = Origin(GdtActualNominal.Nominal);
			if (origin != null) line.XYZIJK(origin.Point.X, origin.Point.Y, origin.Point.Z, origin.Direction.X, origin.Direction.Y, origin.Direction.Z);
			return line;
		}

		public override GdtDistanceBetweenOriginType DistanceBetweenOriginData(GdtActualNominal which, GeoPoint point, GeoUnitVector direction)
		{
			return GdtOrigin.Fill(Origin(which), point, direction);
		}

		public override void AngleBetweenOriginData(GdtActualNominal which, GeoUnitVector direction)
		{
			GdtOrigin.FillDirection(Origin(which), direction);
		}
	}

	/// <summary>
	/// the plane of the circle where a cone meets a cylinder (IntersectPlane handles a cone and a cylinder only); its origin is
	/// that plane, computed from their nominal geometry
	/// </summary>
	public class GdtIntersectPlane : GdtFeature
	{
		GdtFeature _feature1;
		GdtFeature _feature2;

		public GdtAppliedFeature GetFeature1()
		{
			return new GdtAppliedFeature(_feature1);
		}

		public GdtAppliedFeature GetFeature2()
		{
			return new GdtAppliedFeature(_feature2);
		}

		public void SetIntersectFeatures(GdtFeature feature1, GdtFeature feature2)
		{
			SetFeature(ref _feature1, feature1 == this ? null : feature1);
			SetFeature(ref _feature2, feature2 == this ? null : feature2);
		}

		GdtOrigin Origin()
		{
			GdtSimpleCone cone = (_feature1 as GdtSimpleCone) ?? (_feature2 as GdtSimpleCone);
			GdtSimpleCylinder cylinder = (_feature1 as GdtSimpleCylinder) ?? (_feature2 as GdtSimpleCylinder);
			if (cone == null || cylinder == null) return null;
			return GdtCompoundOrigin.ConeCylinder(cone.GetNomCone(), cylinder.GetNomCylinder());
		}

		public override GdtDistanceBetweenOriginType DistanceBetweenOriginData(GdtActualNominal which, GeoPoint point, GeoUnitVector direction)
		{
			return GdtOrigin.Fill(Origin(), point, direction);
		}

		public override void AngleBetweenOriginData(GdtActualNominal which, GeoUnitVector direction)
		{
			GdtOrigin.FillDirection(Origin(), direction);
		}
	}

	/// <summary>the point where two features meet (e.g. a plane pierced by an axis); its origin is that point</summary>
	public class GdtIntersectPoint : GdtFeature
	{
		GdtFeature _feature1;
		GdtFeature _feature2;

		public GdtAppliedFeature GetFeature1()
		{
			return new GdtAppliedFeature(_feature1);
		}

		public GdtAppliedFeature GetFeature2()
		{
			return new GdtAppliedFeature(_feature2);
		}

		public void SetIntersectFeatures(GdtFeature feature1, GdtFeature feature2)
		{
			SetFeature(ref _feature1, feature1 == this ? null : feature1);
			SetFeature(ref _feature2, feature2 == this ? null : feature2);
		}

		GdtOrigin Origin(GdtActualNominal which)
		{
			return GdtCompoundOrigin.Intersect(GdtOrigin.Of(_feature1, which), GdtOrigin.Of(_feature2, which));
		}

		public override GdtDistanceBetweenOriginType DistanceBetweenOriginData(GdtActualNominal which, GeoPoint point, GeoUnitVector direction)
		{
			return GdtOrigin.Fill(Origin(which), point, direction);
		}

		public override void AngleBetweenOriginData(GdtActualNominal which, GeoUnitVector direction)
		{
			GdtOrigin.FillDirection(Origin(which), direction);
		}
	}

	/// <summary>
	/// the circle where a plane cuts a feature (IntersectCircle handles a cone); its origin is the centre, where the feature's axis
	/// pierces the plane, directed by that axis
	/// </summary>
	public class GdtIntersectCircle : GdtFeature
	{
		GdtFeature _planeFeature;
		GdtFeature _intersectFeature;

		public GdtFeature GetPlaneFeature()
		{
			return _planeFeature;
		}

		public GdtAppliedFeature GetIntersectFeature()
		{
			return new GdtAppliedFeature(_intersectFeature);
		}

		public void SetIntersectFeatures(GdtFeature planeFeature, GdtFeature intersectFeature)
		{
			SetFeature(ref _planeFeature, planeFeature == this ? null : planeFeature);
			SetFeature(ref _intersectFeature, intersectFeature == this ? null : intersectFeature);
		}

		GdtOrigin Origin(GdtActualNominal which)
		{
			GdtOrigin plane = GdtOrigin.Of(_planeFeature, which);
			if (plane == null || !plane.IsPlane) return null;
			return GdtCompoundOrigin.Intersect(plane, GdtOrigin.Of(_intersectFeature, which));
		}

		public override GdtDistanceBetweenOriginType DistanceBetweenOriginData(GdtActualNominal which, GeoPoint point, GeoUnitVector direction)
		{
			return GdtOrigin.Fill(Origin(which), point, direction);
		}

		public override void AngleBetweenOriginData(GdtActualNominal which, GeoUnitVector direction)
		{
			GdtOrigin.FillDirection(Origin(which), direction);
		}
	}
}
