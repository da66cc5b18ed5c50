// Replacement of the core assembly GDTAnalysis.NET (namespace MidaVex.GdtAnalysis), written from this library's callers in src/; the maker's assembly is not available.
// This file: the measured feature kinds (points, lines, planes, circles, cylinders, cones, spheres, torus, ellipses,
// slots, notches, fillets and chamfers) and their simple bases.
//
// Each Simple* class holds the nominal shape and answers the origin queries; the measured kind derives from it
// (GdtPoint and GdtEdgePoint from GdtSimplePoint, GdtLine from GdtSimpleLine, ...), because the verification's InitializeFeature
// reaches every measured kind only through its Simple* branch and tests the measured kind inside it
// (e.g. `!(Feature is GdtLine)` inside the GdtSimpleLine branch, GdtCone before GdtSimpleCone in a compound hole).
// The measured kinds carry IMeasurePoints; the Simple* bases and GdtConeCircle do not (FeatureConstraints tests GdtConeCircle
// in the else branch of `is IMeasurePoints`).
using System;
using System.Collections.Generic;
using MidaVex.Geometry;

namespace MidaVex.GdtAnalysis
{
	/// <summary>a point with its nominal (surface) vector; its origin is the point, directed by the vector</summary>
	public class GdtSimplePoint : GdtFeature
	{
		GeoPoint _nomPoint;
		GeoUnitVector _nomVector;

		public GeoPoint GetNomPoint()
		{
			return GdtPersist.CopyGeometry(_nomPoint);
		}

		public void SetNomPoint(GeoPoint point)
		{
			_nomPoint = GdtPersist.CopyGeometry(point);
		}

		public GeoUnitVector GetNomVector()
		{
			return GdtPersist.CopyGeometry(_nomVector);
		}

		public void SetNomVector(GeoUnitVector vector)
		{
			_nomVector = GdtPersist.CopyGeometry(vector);
		}

		/// <summary>the point and its vector (invalid when the point has none)</summary>
		public override GdtDistanceBetweenOriginType DistanceBetweenOriginData(GdtActualNominal which, GeoPoint point, GeoUnitVector direction)
		{
			if (_nomPoint == null) return GdtDistanceBetweenOriginType.none;
			GeoUnitVector v = _nomVector ?? new GeoUnitVector();
			return GdtOrigin.Fill(point, direction, _nomPoint.X, _nomPoint.Y, _nomPoint.Z, v.I, v.J, v.K, GdtDistanceBetweenOriginType.kPointMethod);
		}

		public override void AngleBetweenOriginData(GdtActualNominal which, GeoUnitVector direction)
		{
			if (_nomVector != null) GdtOrigin.FillDirection(direction, _nomVector.I, _nomVector.J, _nomVector.K);
		}
	}

	public class GdtPoint : GdtSimplePoint, IMeasurePoints
	{
	}

	public class GdtEdgePoint : GdtSimplePoint, IMeasurePoints
	{
	}

	/// <summary>a line; its origin is the line itself (point on it and its direction)</summary>
	public class GdtSimpleLine : GdtFeature
	{
		GeoLine _nomLine;

		public GeoLine GetNomLine()
		{
			return GdtPersist.CopyGeometry(_nomLine);
		}

		public void SetNomLine(GeoLine line)
		{
			_nomLine = GdtPersist.CopyGeometry(line);
		}

		public override GdtDistanceBetweenOriginType DistanceBetweenOriginData(GdtActualNominal which, GeoPoint point, GeoUnitVector direction)
		{
			if (_nomLine == null) return GdtDistanceBetweenOriginType.none;
			return GdtOrigin.Fill(point, direction, _nomLine.X, _nomLine.Y, _nomLine.Z, _nomLine.I, _nomLine.J, _nomLine.K, GdtDistanceBetweenOriginType.DistanceBetweenOriginLines);
		}

		public override void AngleBetweenOriginData(GdtActualNominal which, GeoUnitVector direction)
		{
			if (_nomLine != null) GdtOrigin.FillDirection(direction, _nomLine.I, _nomLine.J, _nomLine.K);
		}
	}

	public class GdtLine : GdtSimpleLine, IMeasurePoints
	{
	}

	/// <summary>a plane, with the boundary points of its face; its origin is the plane (point on it and normal)</summary>
	public class GdtSimplePlane : GdtFeature
	{
		GeoPlane _nomPlane;

		// Not persisted (a list of geometry is not a kind the engine handles): GdtPart.CopyTo copies them itself
		// after LoadObject.
		[NonSerialized]
		List<GeoPoint> _boundaryPoints = new List<GeoPoint>();

		public GeoPlane GetNomPlane()
		{
			return GdtPersist.CopyGeometry(_nomPlane);
		}

		public void SetNomPlane(GeoPlane plane)
		{
			_nomPlane = GdtPersist.CopyGeometry(plane);
		}

		/// <summary>copies of the boundary points of the face, in their order</summary>
		public GeoPoint[] GetBoundaryPoints()
		{
			List<GeoPoint> copies = new List<GeoPoint>();
			foreach (GeoPoint p in _boundaryPoints) copies.Add(GdtPersist.CopyGeometry(p));
			return copies.ToArray();
		}

		/// <summary>stores copies of points (null entries skipped); append false replaces the current points, true adds to them</summary>
		public void SetBoundaryPoints(GeoPoint[] points, bool append)
		{
			if (!append) _boundaryPoints.Clear();
			if (points == null) return;
			foreach (GeoPoint p in points)
			{
				if (p != null) _boundaryPoints.Add(GdtPersist.CopyGeometry(p));
			}
		}

		public override GdtDistanceBetweenOriginType DistanceBetweenOriginData(GdtActualNominal which, GeoPoint point, GeoUnitVector direction)
		{
			if (_nomPlane == null) return GdtDistanceBetweenOriginType.none;
			return GdtOrigin.Fill(point, direction, _nomPlane.X, _nomPlane.Y, _nomPlane.Z, _nomPlane.I, _nomPlane.J, _nomPlane.K, GdtDistanceBetweenOriginType.DistanceBetweenOriginPlanes);
		}

		public override void AngleBetweenOriginData(GdtActualNominal which, GeoUnitVector direction)
		{
			if (_nomPlane != null) GdtOrigin.FillDirection(direction, _nomPlane.I, _nomPlane.J, _nomPlane.K);
		}
	}

	public class GdtPlane : GdtSimplePlane, IMeasurePoints
	{
	}

	/// <summary>a circle; its origin is its centre, directed by its axis</summary>
	public class GdtSimpleCircle : GdtFeature
	{
		GeoCircle _nomCircle;

		public GeoCircle GetNomCircle()
		{
			return GdtPersist.CopyGeometry(_nomCircle);
		}

		/// <summary>centre, axis and radius (GdtMedianPart writes the mean diameter / 2 into R)</summary>
		public void SetNomCircle(GeoCircle circle)
		{
			_nomCircle = GdtPersist.CopyGeometry(circle);
		}

		public override GdtDistanceBetweenOriginType DistanceBetweenOriginData(GdtActualNominal which, GeoPoint point, GeoUnitVector direction)
		{
			if (_nomCircle == null) return GdtDistanceBetweenOriginType.none;
			return GdtOrigin.Fill(point, direction, _nomCircle.X, _nomCircle.Y, _nomCircle.Z, _nomCircle.I, _nomCircle.J, _nomCircle.K, GdtDistanceBetweenOriginType.kPointMethod);
		}

		public override void AngleBetweenOriginData(GdtActualNominal which, GeoUnitVector direction)
		{
			if (_nomCircle != null) GdtOrigin.FillDirection(direction, _nomCircle.I, _nomCircle.J, _nomCircle.K);
		}
	}

	public class GdtCircle : GdtSimpleCircle, IMeasurePoints
	{
		public bool IsThreaded { get; set; }
	}

	public class GdtArc : GdtSimpleCircle, IMeasurePoints
	{
		public bool IsThreaded { get; set; }
	}

	/// <summary>a cylinder; its origin is its axis</summary>
	public class GdtSimpleCylinder : GdtFeature
	{
		GeoCylinder _nomCylinder;

		public GeoCylinder GetNomCylinder()
		{
			return GdtPersist.CopyGeometry(_nomCylinder);
		}

		/// <summary>point on the axis, axis and radius (the radius is the size GdtMedianPart changes)</summary>
		public void SetNomCylinder(GeoCylinder cylinder)
		{
			_nomCylinder = GdtPersist.CopyGeometry(cylinder);
		}

		public override GdtDistanceBetweenOriginType DistanceBetweenOriginData(GdtActualNominal which, GeoPoint point, GeoUnitVector direction)
		{
			if (_nomCylinder == null) return GdtDistanceBetweenOriginType.none;
			return GdtOrigin.Fill(point, direction, _nomCylinder.X, _nomCylinder.Y, _nomCylinder.Z, _nomCylinder.I, _nomCylinder.J, _nomCylinder.K, GdtDistanceBetweenOriginType.DistanceBetweenOriginLines);
		}

		public override void AngleBetweenOriginData(GdtActualNominal which, GeoUnitVector direction)
		{
			if (_nomCylinder != null) GdtOrigin.FillDirection(direction, _nomCylinder.I, _nomCylinder.J, _nomCylinder.K);
		}
	}

	public class GdtCylinder : GdtSimpleCylinder, IMeasurePoints
	{
		public bool IsThreaded { get; set; }
	}

	/// <summary>
	/// a cone; its origin is its apex, directed by its axis (InitializeFeature leaves a cone's axial position uncontrolled,
	/// and GdtMedianPart locates a countersink by moving the apex along the axis)
	/// </summary>
	public class GdtSimpleCone : GdtFeature
	{
		GeoCone _nomCone;

		public GeoCone GetNomCone()
		{
			return GdtPersist.CopyGeometry(_nomCone);
		}

		/// <summary>apex, axis and full included angle (the angle is the size GdtMedianPart changes)</summary>
		public void SetNomCone(GeoCone cone)
		{
			_nomCone = GdtPersist.CopyGeometry(cone);
		}

		public override GdtDistanceBetweenOriginType DistanceBetweenOriginData(GdtActualNominal which, GeoPoint point, GeoUnitVector direction)
		{
			if (_nomCone == null) return GdtDistanceBetweenOriginType.none;
			return GdtOrigin.Fill(point, direction, _nomCone.X, _nomCone.Y, _nomCone.Z, _nomCone.I, _nomCone.J, _nomCone.K, GdtDistanceBetweenOriginType.kPointMethod);
		}

		public override void AngleBetweenOriginData(GdtActualNominal which, GeoUnitVector direction)
		{
			if (_nomCone != null) GdtOrigin.FillDirection(direction, _nomCone.I, _nomCone.J, _nomCone.K);
		}
	}

	public class GdtCone : GdtSimpleCone, IMeasurePoints
	{
		public bool IsThreaded { get; set; }
	}

	/// <summary>a circle on a cone, held at a diameter (DiaCircle) or at a distance (HeldCircle)</summary>
	public class GdtConeCircle : GdtFeature
	{
		public enum GdtConeCircleType
		{
			DiaCircle = 0,
			HeldCircle = 1,
		}

		public GdtConeCircleType Type { get; set; }
	}

	/// <summary>a sphere; its origin is its centre (a sphere has no direction: the vector is made invalid)</summary>
	public class GdtSimpleSphere : GdtFeature
	{
		GeoSphere _nomSphere;

		public GeoSphere GetNomSphere()
		{
			return GdtPersist.CopyGeometry(_nomSphere);
		}

		public void SetNomSphere(GeoSphere sphere)
		{
			_nomSphere = GdtPersist.CopyGeometry(sphere);
		}

		public override GdtDistanceBetweenOriginType DistanceBetweenOriginData(GdtActualNominal which, GeoPoint point, GeoUnitVector direction)
		{
			if (_nomSphere == null) return GdtDistanceBetweenOriginType.none;
			return GdtOrigin.Fill(point, direction, _nomSphere.X, _nomSphere.Y, _nomSphere.Z, 0.0, 0.0, 0.0, GdtDistanceBetweenOriginType.kPointMethod);
		}
	}

	public class GdtSphere : GdtSimpleSphere, IMeasurePoints
	{
	}

	/// <summary>a torus; no caller reads its geometry, so it holds none and has no origin</summary>
	public class GdtTorus : GdtFeature, IMeasurePoints
	{
	}

	/// <summary>an ellipse; its origin is its centre, directed by its normal</summary>
	public class GdtSimpleEllipse : GdtFeature
	{
		GeoEllipse _nomEllipse;

		public GeoEllipse GetNomEllipse()
		{
			return GdtPersist.CopyGeometry(_nomEllipse);
		}

		/// <summary>centre, normal, longitude, length and width (length and width are the sizes GdtMedianPart changes)</summary>
		public void SetNomEllipse(GeoEllipse ellipse)
		{
			_nomEllipse = GdtPersist.CopyGeometry(ellipse);
		}

		public override GdtDistanceBetweenOriginType DistanceBetweenOriginData(GdtActualNominal which, GeoPoint point, GeoUnitVector direction)
		{
			if (_nomEllipse == null) return GdtDistanceBetweenOriginType.none;
			return GdtOrigin.Fill(point, direction, _nomEllipse.X, _nomEllipse.Y, _nomEllipse.Z, _nomEllipse.I, _nomEllipse.J, _nomEllipse.K, GdtDistanceBetweenOriginType.kPointMethod);
		}

		public override void AngleBetweenOriginData(GdtActualNominal which, GeoUnitVector direction)
		{
			if (_nomEllipse != null) GdtOrigin.FillDirection(direction, _nomEllipse.I, _nomEllipse.J, _nomEllipse.K);
		}
	}

	public class GdtEllipse : GdtSimpleEllipse, IMeasurePoints
	{
	}

	/// <summary>
	/// a closed slot; its origin is its centre, directed by its normal (GdtClosedSlot3D: its centre axis). OverConstrained reads
	/// GetNomClosedSlot of a GdtClosedSlot3D or GdtCompoundClosedSlot3D through `as GdtSimpleClosedSlot`.
	/// </summary>
	public class GdtSimpleClosedSlot : GdtFeature
	{
		GeoClosedSlot _nomClosedSlot;

		public GeoClosedSlot GetNomClosedSlot()
		{
			return GdtPersist.CopyGeometry(_nomClosedSlot);
		}

		/// <summary>type, centre, normal, longitude, length and width (length and width are the sizes GdtMedianPart changes)</summary>
		public void SetNomClosedSlot(GeoClosedSlot slot)
		{
			_nomClosedSlot = GdtPersist.CopyGeometry(slot);
		}

		/// <summary>the origin type of a slot with geometry</summary>
		protected virtual GdtDistanceBetweenOriginType SlotOriginType
		{
			get { return GdtDistanceBetweenOriginType.kPointMethod; }
		}

		public override GdtDistanceBetweenOriginType DistanceBetweenOriginData(GdtActualNominal which, GeoPoint point, GeoUnitVector direction)
		{
			if (_nomClosedSlot == null) return GdtDistanceBetweenOriginType.none;
			return GdtOrigin.Fill(point, direction, _nomClosedSlot.X, _nomClosedSlot.Y, _nomClosedSlot.Z, _nomClosedSlot.I, _nomClosedSlot.J, _nomClosedSlot.K, SlotOriginType);
		}

		public override void AngleBetweenOriginData(GdtActualNominal which, GeoUnitVector direction)
		{
			if (_nomClosedSlot != null) GdtOrigin.FillDirection(direction, _nomClosedSlot.I, _nomClosedSlot.J, _nomClosedSlot.K);
		}
	}

	public class GdtClosedSlot : GdtSimpleClosedSlot, IMeasurePoints
	{
	}

	/// <summary>a closed slot through a depth; like a cylinder its origin is its centre axis</summary>
	public class GdtClosedSlot3D : GdtSimpleClosedSlot, IMeasurePoints
	{
		protected override GdtDistanceBetweenOriginType SlotOriginType
		{
			get { return GdtDistanceBetweenOriginType.DistanceBetweenOriginLines; }
		}
	}

	/// <summary>an open slot; its origin is its mid plane (point and the direction I, J, K across its width)</summary>
	public class GdtOpenSlot : GdtFeature, IMeasurePoints
	{
		GeoOpenSlot _nomOpenSlot;

		public GeoOpenSlot GetNomOpenSlot()
		{
			return GdtPersist.CopyGeometry(_nomOpenSlot);
		}

		/// <summary>position, direction and width (the width is the size GdtMedianPart changes)</summary>
		public void SetNomOpenSlot(GeoOpenSlot slot)
		{
			_nomOpenSlot = GdtPersist.CopyGeometry(slot);
		}

		public override GdtDistanceBetweenOriginType DistanceBetweenOriginData(GdtActualNominal which, GeoPoint point, GeoUnitVector direction)
		{
			if (_nomOpenSlot == null) return GdtDistanceBetweenOriginType.none;
			return GdtOrigin.Fill(point, direction, _nomOpenSlot.X, _nomOpenSlot.Y, _nomOpenSlot.Z, _nomOpenSlot.I, _nomOpenSlot.J, _nomOpenSlot.K, GdtDistanceBetweenOriginType.DistanceBetweenOriginPlanes);
		}

		public override void AngleBetweenOriginData(GdtActualNominal which, GeoUnitVector direction)
		{
			if (_nomOpenSlot != null) GdtOrigin.FillDirection(direction, _nomOpenSlot.I, _nomOpenSlot.J, _nomOpenSlot.K);
		}
	}

	/// <summary>
	/// a notch; its origin is its mid plane: the position, with the normal across its width (normal × longitude).
	/// InitializeFeature marks a notch free along its normal and its longitude and about that width direction, as a plane is.
	/// </summary>
	public class GdtSimpleNotch : GdtFeature
	{
		GeoNotch _nomNotch;

		public GeoNotch GetNomNotch()
		{
			return GdtPersist.CopyGeometry(_nomNotch);
		}

		/// <summary>type, position, normal, longitude, length and width (length and width are the sizes GdtMedianPart changes)</summary>
		public void SetNomNotch(GeoNotch notch)
		{
			_nomNotch = GdtPersist.CopyGeometry(notch);
		}

		public override GdtDistanceBetweenOriginType DistanceBetweenOriginData(GdtActualNominal which, GeoPoint point, GeoUnitVector direction)
		{
			if (_nomNotch == null) return GdtDistanceBetweenOriginType.none;
			GeoUnitVector across = new GeoUnitVector(_nomNotch.I, _nomNotch.J, _nomNotch.K).Cross(
				new GeoUnitVector(_nomNotch.LongitudeI, _nomNotch.LongitudeJ, _nomNotch.LongitudeK));
			return GdtOrigin.Fill(point, direction, _nomNotch.X, _nomNotch.Y, _nomNotch.Z, across.I, across.J, across.K, GdtDistanceBetweenOriginType.DistanceBetweenOriginPlanes);
		}

		/// <summary>the normal, which is the direction GdtMedianPart rotates</summary>
		public override void AngleBetweenOriginData(GdtActualNominal which, GeoUnitVector direction)
		{
			if (_nomNotch != null) GdtOrigin.FillDirection(direction, _nomNotch.I, _nomNotch.J, _nomNotch.K);
		}
	}

	public class GdtNotch : GdtSimpleNotch, IMeasurePoints
	{
	}

	/// <summary>a fillet: only its nominal radius is held</summary>
	public class GdtFillet : GdtFeature, IMeasurePoints
	{
		public double Radius { get; set; }
	}

	/// <summary>a chamfer: its two nominal distances and its nominal angle</summary>
	public class GdtChamfer : GdtFeature, IMeasurePoints
	{
		public double NomDistance1 { get; set; }

		public double NomDistance2 { get; set; }

		public double NomAngle { get; set; }
	}
}
