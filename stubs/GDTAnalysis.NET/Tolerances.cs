// Replacement of the core assembly GDTAnalysis.NET (namespace MidaVex.GdtAnalysis), written from this library's callers in src/; the maker's assembly is not available.
// This file: datums, datum targets, the geometric tolerances (form, orientation, runout, profile, location) and GdtPartComparer.
//
// Every value that the comparers and the verification read is a settable auto-property (persisted by GdtPersist). Datum
// reference frames are held as three GdtAppliedDatumCollection fields (related objects). The frame geometry
// (VerifyNominalDatums, NominalDOFs, GetDatumClassInfo) is computed by GdtDatumFrame from the nominal origin data of the
// datum features (GdtFeature.DistanceBetweenOriginData / AngleBetweenOriginData with GdtActualNominal.Nominal).
using System;
using System.Collections.Generic;
using MidaVex.Geometry;

namespace MidaVex.GdtAnalysis
{
	/// <summary>a datum feature symbol applied to a feature</summary>
	public class GdtDatum : GdtAnnotation
	{
		string _datumIdentifier = "";

		/// <summary>the datum letter(s), never null (GdtFeatureSort reads its Length)</summary>
		public string DatumIdentifier
		{
			get { return _datumIdentifier ?? ""; }
			set { _datumIdentifier = value ?? ""; }
		}

		protected override void CheckRules(GdtStandard standard, List<string> messages)
		{
			base.CheckRules(standard, messages);
			if (DatumIdentifier.Trim().Length == 0) messages.Add(string.Format("{0} has no datum identifier.", GdtLabel.Of(this)));
		}
	}

	/// <summary>a datum target (point, line or area) applied to a feature</summary>
	public class GdtDatumTarget : GdtAnnotation
	{
		public enum GdtDatumTargetAreaType
		{
			gdtDatumTargetAreaTypeCircular = 0,
			gdtDatumTargetAreaTypeRectangular = 1,
			gdtDatumTargetAreaTypeSquare = 2,
		}

		public string TargetIdentifier { get; set; } = "";

		public GdtDatumTargetAreaType AreaType { get; set; }

		public double CircularAreaDiameter { get; set; }

		public double RectangularAreaLength { get; set; }

		public double RectangularAreaWidth { get; set; }

		public double SquareAreaLength { get; set; }

		public bool IsMovable { get; set; }

		protected override void CheckRules(GdtStandard standard, List<string> messages)
		{
			base.CheckRules(standard, messages);
			string label = GdtLabel.Of(this);
			if (string.IsNullOrEmpty(TargetIdentifier) || TargetIdentifier.Trim().Length == 0) messages.Add(string.Format("{0} has no target identifier.", label));
			if (CircularAreaDiameter < 0.0 || RectangularAreaLength < 0.0 || RectangularAreaWidth < 0.0 || SquareAreaLength < 0.0)
				messages.Add(string.Format("{0} has a negative target area size.", label));
		}
	}

	/// <summary>the root of the geometric tolerances (feature control frames)</summary>
	public class GdtGeometricTolerance : GdtAnnotation
	{
		public double Tolerance { get; set; }

		public GdtMCM Modifier { get; set; }

		public bool IsMaxTolerance { get; set; }

		public double MaxTolerance { get; set; }

		public bool IsoIntersectPlaneIndicator { get; set; }

		public GdtDatum IsoIntersectPlaneIndicatorDatum { get; set; }

		public int IsoIntersectPlaneIndicatorSymbol { get; set; }

		public bool IsoOrientationPlaneIndicator { get; set; }

		public GdtDatum IsoOrientationPlaneIndicatorDatum { get; set; }

		public int IsoOrientationPlaneIndicatorSymbol { get; set; }

		public bool IsoDirectionFeatureIndicator { get; set; }

		public GdtDatum IsoDirectionFeatureIndicatorDatum { get; set; }

		public int IsoDirectionFeatureIndicatorSymbol { get; set; }

		public bool IsoCollectionPlaneIndicator { get; set; }

		public GdtDatum IsoCollectionPlaneIndicatorDatum { get; set; }

		public int IsoCollectionPlaneIndicatorSymbol { get; set; }

		public bool IsoAssociatedToleranceSpec { get; set; }

		public int IsoAssociatedToleranceSpecSymbol { get; set; }

		public bool IsoReferenceToleranceSpec { get; set; }

		public int IsoReferenceToleranceSpecSymbol { get; set; }

		public bool IsoDerivedFeature { get; set; }

		public bool IsoParameterSpec { get; set; }

		public int IsoParameterSpecSymbol { get; set; }

		public bool IsoUnitedFeature { get; set; }

		public bool IsoThreadedFeatureIdentifier { get; set; }

		public int IsoThreadedFeatureIdentifierSymbol { get; set; }

		public bool IsoAnyCrossSection { get; set; }

		public bool IsoAnyLongitudinalSection { get; set; }

		public bool IsoReciprocity { get; set; }

		public bool HasSecondTolerance { get; set; }

		public double SecondTolerance { get; set; }

		public string IsoFilterDefinition { get; set; } = "";

		public bool IsoOrientationOnly { get; set; }

		string _tolerance1Identifier = "";
		string _tolerance2Identifier = "";

		/// <summary>the "from" identifier of a between indication (e.g. J of J<->K)</summary>
		public string GetTolerance1Identifier()
		{
			return _tolerance1Identifier ?? "";
		}

		public void SetTolerance1Identifier(string identifier)
		{
			_tolerance1Identifier = identifier ?? "";
		}

		/// <summary>the "to" identifier of a between indication (e.g. K of J<->K)</summary>
		public string GetTolerance2Identifier()
		{
			return _tolerance2Identifier ?? "";
		}

		public void SetTolerance2Identifier(string identifier)
		{
			_tolerance2Identifier = identifier ?? "";
		}

		protected override void CheckRules(GdtStandard standard, List<string> messages)
		{
			base.CheckRules(standard, messages);
			string label = GdtLabel.Of(this);
			// zero is a valid tolerance at a material condition (0 at MMC / LMC), not regardless of feature size
			if (Tolerance < 0.0 || (Tolerance == 0.0 && Modifier == GdtMCM.Regardless) || double.IsNaN(Tolerance))
				messages.Add(string.Format("{0} has a tolerance that is not greater than zero.", label));
			if (IsMaxTolerance && MaxTolerance < Tolerance)
				messages.Add(string.Format("{0} has a maximum tolerance smaller than its tolerance.", label));
			if (HasSecondTolerance && !(SecondTolerance > 0.0))
				messages.Add(string.Format("{0} has a second tolerance that is not greater than zero.", label));
			if ((IsoIntersectPlaneIndicator && IsoIntersectPlaneIndicatorDatum == null) || (IsoOrientationPlaneIndicator && IsoOrientationPlaneIndicatorDatum == null)
				|| (IsoDirectionFeatureIndicator && IsoDirectionFeatureIndicatorDatum == null) || (IsoCollectionPlaneIndicator && IsoCollectionPlaneIndicatorDatum == null))
				messages.Add(string.Format("{0} has an ISO plane or feature indicator without a datum.", label));
		}
	}

	/// <summary>a geometric tolerance with a datum reference frame (primary, secondary and tertiary datums)</summary>
	public class GdtWithDatums : GdtGeometricTolerance
	{
		GdtAppliedDatumCollection _primaryDatums = new GdtAppliedDatumCollection();
		GdtAppliedDatumCollection _secondaryDatums = new GdtAppliedDatumCollection();
		GdtAppliedDatumCollection _tertiaryDatums = new GdtAppliedDatumCollection();

		/// <summary>the held primary tier (never null; callers only read it)</summary>
		public GdtAppliedDatumCollection GetPrimaryDatums()
		{
			return _primaryDatums ?? (_primaryDatums = new GdtAppliedDatumCollection());
		}

		public GdtAppliedDatumCollection GetSecondaryDatums()
		{
			return _secondaryDatums ?? (_secondaryDatums = new GdtAppliedDatumCollection());
		}

		public GdtAppliedDatumCollection GetTertiaryDatums()
		{
			return _tertiaryDatums ?? (_tertiaryDatums = new GdtAppliedDatumCollection());
		}

		/// <summary>stores the collection itself (null clears the tier)</summary>
		public void SetPrimaryDatums(GdtAppliedDatumCollection dc)
		{
			_primaryDatums = dc ?? new GdtAppliedDatumCollection();
		}

		public void SetSecondaryDatums(GdtAppliedDatumCollection dc)
		{
			_secondaryDatums = dc ?? new GdtAppliedDatumCollection();
		}

		public void SetTertiaryDatums(GdtAppliedDatumCollection dc)
		{
			_tertiaryDatums = dc ?? new GdtAppliedDatumCollection();
		}

		public bool PrimaryAnyCrossSection { get; set; }

		public bool PrimaryAnyLongitudinalSection { get; set; }

		public bool PrimaryContactingFeature { get; set; }

		public bool PrimaryIsFreeState { get; set; }

		public bool SecondaryAnyCrossSection { get; set; }

		public bool SecondaryAnyLongitudinalSection { get; set; }

		public bool SecondaryContactingFeature { get; set; }

		public bool SecondaryIsFreeState { get; set; }

		public bool TertiaryAnyCrossSection { get; set; }

		public bool TertiaryAnyLongitudinalSection { get; set; }

		public bool TertiaryContactingFeature { get; set; }

		public bool TertiaryIsFreeState { get; set; }

		public bool ProjectedZoneEnabled { get; set; }

		public bool ProjectedZoneFromTop { get; set; }

		public double ProjectedZoneValue { get; set; }

		/// <summary>the features of the datums of the three tiers (common datum groups included), each once</summary>
		public override GdtObjectCollection GetControllingFeatures()
		{
			GdtObjectCollection features = new GdtObjectCollection();
			foreach (GdtAppliedDatumCollection tier in new GdtAppliedDatumCollection[] { GetPrimaryDatums(), GetSecondaryDatums(), GetTertiaryDatums() })
			{
				foreach (GdtAppliedDatum applied in GdtDatumFrame.TierDatums(tier))
				{
					GdtFeature feature = applied.Datum != null ? applied.Datum.Feature : null;
					if (feature != null && !features.Contains(feature)) features.Add(feature);
				}
			}
			return features;
		}

		/// <summary>
		/// The nominal datum reference frame (origin and axes in part coordinates): the primary datum sets z (a plane's
		/// normal, an axis's direction) and the origin, the secondary fixes x, the tertiary what is left. Null when there
		/// are no datums, a datum has no feature or no nominal geometry, a tier follows an empty tier, or a tier adds no
		/// degree of freedom to the ones before it (e.g. a secondary plane parallel to the primary plane).
		/// </summary>
		public GeoTransform VerifyNominalDatums()
		{
			GdtDatumFrame frame = GdtDatumFrame.Build(this);
			return frame.IsValid ? frame.ToTransform() : null;
		}

		/// <summary>
		/// Sets each flag of the degrees of freedom (translations along and rotations about the x, y, z axes of the
		/// nominal datum frame): false where the datums fix it, true where it is left free. E.g. a primary plane fixes
		/// tz, rx, ry; a primary axis tx, ty, rx, ry; a point tx, ty, tz. With no datums all six are true; with a frame
		/// that fails part way, what the datums before the failure fix.
		/// </summary>
		public void NominalDOFs(ref bool tx, ref bool ty, ref bool tz, ref bool rx, ref bool ry, ref bool rz)
		{
			GdtDatumFrame frame = GdtDatumFrame.Build(this);
			tx = !frame.IsTranslationFixed(0);
			ty = !frame.IsTranslationFixed(1);
			tz = !frame.IsTranslationFixed(2);
			rx = !frame.HasZ;
			ry = !frame.HasZ;
			rz = !frame.HasX;
		}

		/// <summary>
		/// datumClass: -1 without a valid frame; otherwise the number of tiers followed by the case number of the
		/// datum kinds (see GdtDatumFrame.ClassOf), e.g. 28 = axis then plane, 311 = three tiers ending axis, plane.
		/// fullyConstrained: whether the datums fix all six degrees of freedom.
		/// </summary>
		public void GetDatumClassInfo(ref int datumClass, ref bool fullyConstrained)
		{
			GdtDatumFrame frame = GdtDatumFrame.Build(this);
			datumClass = frame.IsValid ? frame.DatumClass : -1;
			fullyConstrained = frame.IsValid && frame.Dofs == 6;
		}

		protected override void CheckRules(GdtStandard standard, List<string> messages)
		{
			base.CheckRules(standard, messages);
			string label = GdtLabel.Of(this);
			List<GdtAppliedDatum> primary = GdtDatumFrame.TierDatums(GetPrimaryDatums());
			List<GdtAppliedDatum> secondary = GdtDatumFrame.TierDatums(GetSecondaryDatums());
			List<GdtAppliedDatum> tertiary = GdtDatumFrame.TierDatums(GetTertiaryDatums());
			if (primary.Count == 0 && NeedsPrimaryDatum())
				messages.Add(string.Format("{0} needs a primary datum.", label));
			if (secondary.Count > 0 && primary.Count == 0)
				messages.Add(string.Format("{0} has a secondary datum but no primary datum.", label));
			if (tertiary.Count > 0 && secondary.Count == 0)
				messages.Add(string.Format("{0} has a tertiary datum but no secondary datum.", label));
			List<GdtDatum> seen = new List<GdtDatum>();
			bool missing = false;
			foreach (List<GdtAppliedDatum> tier in new List<GdtAppliedDatum>[] { primary, secondary, tertiary })
			{
				foreach (GdtAppliedDatum applied in tier)
				{
					if (applied.Datum == null)
					{
						missing = true;
						continue;
					}
					if (seen.Contains(applied.Datum))
						messages.Add(string.Format("{0} refers to datum {1} more than once.", label, applied.Datum.DatumIdentifier));
					else
						seen.Add(applied.Datum);
				}
			}
			if (missing) messages.Add(string.Format("{0} refers to a datum that does not exist.", label));
		}

		/// <summary>orientation, runout, symmetry and concentricity always need a datum; position unless it locates a pattern</summary>
		bool NeedsPrimaryDatum()
		{
			if (this is GdtOrientation || this is GdtCircularRunout || this is GdtTotalRunout || this is GdtSymmetry || this is GdtConcentricity)
				return true;
			if (this is GdtPosition || this is GdtCompositePosition)
				return !(Feature is GdtPattern);
			return false;
		}
	}

	public class GdtFlatness : GdtGeometricTolerance
	{
		public enum GdtPerUnitAreaType
		{
			Circular = 0,
			Rectangular = 1,
		}

		public bool PerUnitArea { get; set; }

		public GdtPerUnitAreaType PerUnitAreaType { get; set; }

		public double PerUnitAreaDiameter { get; set; }

		public double PerUnitAreaLength { get; set; }

		public double PerUnitAreaWidth { get; set; }

		protected override void CheckRules(GdtStandard standard, List<string> messages)
		{
			base.CheckRules(standard, messages);
			if (!PerUnitArea) return;
			bool bad = PerUnitAreaType == GdtPerUnitAreaType.Circular ? !(PerUnitAreaDiameter > 0.0) : !(PerUnitAreaLength > 0.0) || !(PerUnitAreaWidth > 0.0);
			if (bad) messages.Add(string.Format("{0} has a unit area that is not greater than zero.", GdtLabel.Of(this)));
		}
	}

	public class GdtStraightness : GdtGeometricTolerance
	{
		public enum GdtStraightnessZoneType
		{
			PlanarZone = 0,
			Planar = 0,
			GDT_PLANE = 0,
			CylindricalZone = 1,
			GDT_CYLINDER = 1,
			Distance = 2,
		}

		public GdtStraightnessZoneType ZoneType { get; set; }

		public bool PerUnitLength { get; set; }

		public double PerUnitLengthDistance { get; set; }

		GeoUnitVector _planarZoneVector;

		public void SetPlanarZoneVector(GeoUnitVector vector)
		{
			_planarZoneVector = GdtPersist.CopyGeometry(vector);
		}

		/// <summary>the zone vector that was set, else the direction of the feature (a copy; invalid when there is none)</summary>
		public GeoUnitVector GetResolvedPlanarZoneVector()
		{
			if (_planarZoneVector != null && _planarZoneVector.IsValid) return GdtPersist.CopyGeometry(_planarZoneVector);
			return GdtOrigin.FeatureDirection(Feature);
		}

		protected override void CheckRules(GdtStandard standard, List<string> messages)
		{
			base.CheckRules(standard, messages);
			if (PerUnitLength && !(PerUnitLengthDistance > 0.0))
				messages.Add(string.Format("{0} has a unit length that is not greater than zero.", GdtLabel.Of(this)));
		}
	}

	public class GdtCircularity : GdtGeometricTolerance
	{
	}

	public class GdtCylindricity : GdtGeometricTolerance
	{
	}

	/// <summary>angularity, parallelism and perpendicularity</summary>
	public class GdtOrientation : GdtWithDatums
	{
		public enum GdtOrientationZoneType
		{
			PlaneToPlane = 0,
			GDT_TWO_PARALLEL_PLANES = 0,
			CenterPlane = 1,
			GDT_ONE_PLANE = 1,
			GDT_CYLINDER = 2,
			Distance = 3,
			Absolute = 4,
		}

		public GdtOrientationZoneType ZoneType { get; set; }

		public bool IsTangentPlane { get; set; }

		GeoVector _planarZoneVector;

		public void SetPlanarZoneVector(GeoVector vector)
		{
			_planarZoneVector = GdtPersist.CopyGeometry(vector);
		}

		/// <summary>the zone vector that was set, else the direction of the feature (a copy; zero when there is none)</summary>
		public GeoVector GetResolvedPlanarZoneVector()
		{
			return GdtToleranceHelp.Resolve(_planarZoneVector, Feature);
		}
	}

	public class GdtAngularity : GdtOrientation
	{
	}

	public class GdtParallelism : GdtOrientation
	{
	}

	public class GdtPerpendicularity : GdtOrientation
	{
	}

	public class GdtCircularRunout : GdtWithDatums
	{
	}

	public class GdtTotalRunout : GdtWithDatums
	{
	}

	public class GdtProfile : GdtWithDatums
	{
		public double OuterToleranceValue { get; set; }

		public int OffsetZone { get; set; }

		public int VariableAngle { get; set; }

		public bool IsDynamicProfile { get; set; }
	}

	public class GdtLineProfile : GdtProfile
	{
		GeoLine _zoneVector;

		public void SetZoneVector(GeoLine line)
		{
			_zoneVector = GdtPersist.CopyGeometry(line);
		}

		/// <summary>
		/// The line (point and direction) of the cross sections: the one that was set, else the origin point and
		/// direction of the feature (zero direction when there is none). hasFlipped is set false: this replacement
		/// never reverses the vector.
		/// </summary>
		public GeoLine GetResolvedZoneVector(ref bool hasFlipped)
		{
			hasFlipped = false;
			if (_zoneVector != null && (_zoneVector.I != 0.0 || _zoneVector.J != 0.0 || _zoneVector.K != 0.0)) return GdtPersist.CopyGeometry(_zoneVector);
			GeoPoint point = new GeoPoint();
			if (Feature != null) Feature.DistanceBetweenOriginData(GdtActualNominal.Nominal, point, new GeoUnitVector());
			GeoUnitVector direction = GdtOrigin.FeatureDirection(Feature);
			GeoLine line = new GeoLine();
			line.XYZIJK(point.X, point.Y, point.Z, direction.I, direction.J, direction.K);
			return line;
		}
	}

	public class GdtSurfaceProfile : GdtProfile
	{
	}

	public class GdtCompositeLineProfile : GdtWithDatums
	{
		public double ToleranceLowerTier { get; set; }

		public double OuterToleranceValueLowerTier { get; set; }

		public bool PrimaryInLowerTier { get; set; }

		public bool SecondaryInLowerTier { get; set; }

		public bool TertiaryInLowerTier { get; set; }

		public bool IsStatisticalLowerTier { get; set; }

		public bool IsDynamicProfileLowerTier { get; set; }

		protected override void CheckRules(GdtStandard standard, List<string> messages)
		{
			base.CheckRules(standard, messages);
			GdtToleranceHelp.CheckLowerTier(this, ToleranceLowerTier, messages);
		}
	}

	public class GdtCompositeSurfaceProfile : GdtWithDatums
	{
		public double ToleranceLowerTier { get; set; }

		public double OuterToleranceValueLowerTier { get; set; }

		public bool PrimaryInLowerTier { get; set; }

		public bool SecondaryInLowerTier { get; set; }

		public bool TertiaryInLowerTier { get; set; }

		public bool IsStatisticalLowerTier { get; set; }

		public bool IsDynamicProfileLowerTier { get; set; }

		protected override void CheckRules(GdtStandard standard, List<string> messages)
		{
			base.CheckRules(standard, messages);
			GdtToleranceHelp.CheckLowerTier(this, ToleranceLowerTier, messages);
		}
	}

	public class GdtSymmetry : GdtWithDatums
	{
		GeoUnitVector _zoneDirection;

		public void SetZoneDirection(GeoUnitVector direction)
		{
			_zoneDirection = GdtPersist.CopyGeometry(direction);
		}

		/// <summary>the direction across the zone that was set, else the direction of the feature (a copy; invalid when there is none)</summary>
		public GeoUnitVector GetZoneDirection()
		{
			if (_zoneDirection != null && _zoneDirection.IsValid) return GdtPersist.CopyGeometry(_zoneDirection);
			return GdtOrigin.FeatureDirection(Feature);
		}
	}

	public class GdtConcentricity : GdtWithDatums
	{
	}

	public class GdtPosition : GdtWithDatums
	{
		public enum GdtPositionZoneType
		{
			Planar = 0,
			GDT_TWO_PARALLEL_PLANES = 0,
			Cylindrical = 1,
			GDT_CYLINDER = 1,
			CylindricalDiameter = 1,
			Diameter = 1,
			gdt_sPositiveTolerance = 1,
			SphericalDiameter = 2,
			gdt_sSpherical = 2,
			gdt_sRectangular = 3,
			gdt_sSquareTolerance = 4,
			Absolute = 5,
		}

		public GdtPositionZoneType ZoneType { get; set; }

		GeoVector _planarZoneVector;

		public void SetPlanarZoneVector(GeoVector vector)
		{
			_planarZoneVector = GdtPersist.CopyGeometry(vector);
		}

		/// <summary>the zone vector that was set, else the direction of the feature (a copy; zero when there is none)</summary>
		public GeoVector GetResolvedPlanarZoneVector()
		{
			return GdtToleranceHelp.Resolve(_planarZoneVector, Feature);
		}
	}

	/// <summary>a composite position (pattern-locating upper tier, feature-relating lower tier); not a GdtPosition</summary>
	public class GdtCompositePosition : GdtWithDatums
	{
		public GdtPosition.GdtPositionZoneType ZoneType { get; set; }

		public double ToleranceLowerTier { get; set; }

		public GdtMCM ModifierLowerTier { get; set; }

		public bool PrimaryInLowerTier { get; set; }

		public bool SecondaryInLowerTier { get; set; }

		public bool TertiaryInLowerTier { get; set; }

		public bool IsStatisticalLowerTier { get; set; }

		GeoVector _planarZoneVector;

		public void SetPlanarZoneVector(GeoVector vector)
		{
			_planarZoneVector = GdtPersist.CopyGeometry(vector);
		}

		/// <summary>the zone vector that was set, else the direction of the feature (a copy; zero when there is none)</summary>
		public GeoVector GetResolvedPlanarZoneVector()
		{
			return GdtToleranceHelp.Resolve(_planarZoneVector, Feature);
		}

		protected override void CheckRules(GdtStandard standard, List<string> messages)
		{
			base.CheckRules(standard, messages);
			if (ToleranceLowerTier < 0.0 || (ToleranceLowerTier == 0.0 && ModifierLowerTier == GdtMCM.Regardless))
				messages.Add(string.Format("{0} has a lower tier tolerance that is not greater than zero.", GdtLabel.Of(this)));
			else if (ToleranceLowerTier > Tolerance)
				messages.Add(string.Format("{0} has a lower tier tolerance larger than its upper tier tolerance.", GdtLabel.Of(this)));
		}
	}

	/// <summary>compares features and datum frames of two parts</summary>
	public class GdtPartComparer
	{
		/// <summary>
		/// Whether two features are the same feature of their parts: both null, or the same type and name. Their geometry is
		/// not compared: a feature that moved is still the same feature (the annotation comparer reports the changed nominal
		/// on its own and takes features that do not match as the ends of a dimension drawn the other way round).
		/// </summary>
		public bool CompareFeatures(GdtFeature f1, GdtFeature f2)
		{
			if (f1 == null || f2 == null) return f1 == null && f2 == null;
			return f1.GetType() == f2.GetType() && f1.Name == f2.Name;
		}

		/// <summary>
		/// Whether two datum tiers are the same: the same count and, by position, the same datum identifiers,
		/// modifiers and usages; with a common datum group, the same groups compared the same way. Null counts as empty.
		/// </summary>
		public static bool CompareDatums(GdtAppliedDatumCollection dc1, GdtAppliedDatumCollection dc2)
		{
			if (dc1 == null) dc1 = new GdtAppliedDatumCollection();
			if (dc2 == null) dc2 = new GdtAppliedDatumCollection();
			if (dc1.Count != dc2.Count || dc1.IsUsingCommonDatumGroup != dc2.IsUsingCommonDatumGroup) return false;
			for (int ii = 0; ii < dc1.Count; ii++)
			{
				if (!SameDatum(dc1[ii], dc2[ii])) return false;
			}
			if (dc1.IsUsingCommonDatumGroup)
			{
				if (dc1.CommonDatumGroup.Count != dc2.CommonDatumGroup.Count || dc1.CommonDatumGroup.Usage != dc2.CommonDatumGroup.Usage) return false;
				for (int ii = 0; ii < dc1.CommonDatumGroup.Count; ii++)
				{
					GdtCommonDatumGroup g1 = dc1.CommonDatumGroup[ii];
					GdtCommonDatumGroup g2 = dc2.CommonDatumGroup[ii];
					if (g1.Count != g2.Count || g1.Usage != g2.Usage) return false;
					for (int jj = 0; jj < g1.Count; jj++)
					{
						if (!SameDatum(g1[jj], g2[jj])) return false;
					}
				}
			}
			return true;
		}

		static bool SameDatum(GdtAppliedDatum a1, GdtAppliedDatum a2)
		{
			if (a1 == null || a2 == null) return a1 == null && a2 == null;
			string id1 = a1.Datum != null ? a1.Datum.DatumIdentifier : null;
			string id2 = a2.Datum != null ? a2.Datum.DatumIdentifier : null;
			return id1 == id2 && a1.Modifier == a2.Modifier && a1.Usage == a2.Usage;
		}
	}

	/// <summary>small helpers shared by the tolerance classes</summary>
	internal static class GdtToleranceHelp
	{
		/// <summary>a copy of the vector that was set when it is not zero, else the direction of the feature</summary>
		public static GeoVector Resolve(GeoVector vector, GdtFeature feature)
		{
			if (vector != null && vector.Length() > 0.0) return GdtPersist.CopyGeometry(vector);
			GeoUnitVector direction = GdtOrigin.FeatureDirection(feature);
			return new GeoVector(direction.I, direction.J, direction.K);
		}

		public static void CheckLowerTier(GdtGeometricTolerance tolerance, double lowerTier, List<string> messages)
		{
			if (!(lowerTier > 0.0))
				messages.Add(string.Format("{0} has a lower tier tolerance that is not greater than zero.", GdtLabel.Of(tolerance)));
			else if (lowerTier > tolerance.Tolerance)
				messages.Add(string.Format("{0} has a lower tier tolerance larger than its upper tier tolerance.", GdtLabel.Of(tolerance)));
		}
	}

	/// <summary>
	/// The nominal datum reference frame of a GdtWithDatums, built tier by tier. Each datum becomes an element: a plane
	/// (point and normal), an axis (point and direction) or a point (with an axis direction when the feature has one);
	/// a closed slot also carries its longitude, a pattern of holes its common axis and the direction to its first
	/// member. An element fixes the translations along its constraint directions (a plane's normal, the two directions
	/// across an axis, all three for a point) that are still free, moving the origin onto it along those directions
	/// only; and the orientation: the first direction becomes z, the next direction not parallel to z gives x (its part
	/// across z). An axis parallel to z or a point that adds no translation gives x by its offset from the origin.
	/// </summary>
	internal sealed class GdtDatumFrame
	{
		const double Eps = 1e-6;

		enum Kind
		{
			Plane = 1,
			Axis = 2,
			Point = 3,
			Pattern = 4,
		}

		sealed class Element
		{
			public Kind Kind;
			public GdtVector3 P;
			public GdtVector3? D;
			public GdtVector3? L;
			public bool IsPattern;
		}

		// two tiers: case by (primary kind, secondary kind); three tiers: by (secondary kind, tertiary kind); kinds in
		// the order plane, axis, point, pattern. The case numbers follow the _datumCase exceptions of OverControlCompare (points
		// among the datums 22-26, 29, 215 / 32-35, 310, 316; patterns 214, 220 / 312, 317) and OverConstrained (28 and 311: a
		// plane after an axis, re-initialised along the frame's x).
		static readonly int[,] TwoTiers = { { 1, 7, 2, 14 }, { 8, 10, 3, 20 }, { 4, 5, 6, 15 }, { 11, 12, 9, 13 } };
		static readonly int[,] ThreeTiers = { { 1, 6, 2, 12 }, { 11, 7, 3, 17 }, { 4, 5, 10, 15 }, { 8, 9, 16, 13 } };

		GdtVector3? _origin;
		readonly List<GdtVector3> _fixed = new List<GdtVector3>();
		GdtVector3? _z;
		GdtVector3? _x;

		public bool IsValid { get; private set; }

		public int DatumClass { get; private set; } = -1;

		public bool HasZ
		{
			get { return _z != null; }
		}

		public bool HasX
		{
			get { return _x != null; }
		}

		/// <summary>the number of constrained degrees of freedom</summary>
		public int Dofs
		{
			get { return _fixed.Count + (_z != null ? 2 : 0) + (_x != null ? 1 : 0); }
		}

		/// <summary>the applied datums of a tier: its own, then those of its common datum groups when it uses them</summary>
		public static List<GdtAppliedDatum> TierDatums(GdtAppliedDatumCollection tier)
		{
			List<GdtAppliedDatum> list = new List<GdtAppliedDatum>();
			if (tier == null) return list;
			for (int ii = 0; ii < tier.Count; ii++)
			{
				if (tier[ii] != null) list.Add(tier[ii]);
			}
			if (tier.IsUsingCommonDatumGroup)
			{
				for (int ii = 0; ii < tier.CommonDatumGroup.Count; ii++)
				{
					GdtCommonDatumGroup group = tier.CommonDatumGroup[ii];
					for (int jj = 0; jj < group.Count; jj++)
					{
						if (group[jj] != null) list.Add(group[jj]);
					}
				}
			}
			return list;
		}

		public static GdtDatumFrame Build(GdtWithDatums tolerance)
		{
			GdtDatumFrame frame = new GdtDatumFrame();
			GdtAppliedDatumCollection[] tiers = { tolerance.GetPrimaryDatums(), tolerance.GetSecondaryDatums(), tolerance.GetTertiaryDatums() };
			List<Kind> kinds = new List<Kind>();
			bool gap = false;
			foreach (GdtAppliedDatumCollection tier in tiers)
			{
				List<GdtAppliedDatum> datums = TierDatums(tier);
				if (datums.Count == 0)
				{
					gap = true;
					continue;
				}
				if (gap) return frame;
				bool contributes = false;
				Kind kind = 0;
				foreach (GdtAppliedDatum applied in datums)
				{
					Element element = ElementOf(applied);
					if (element == null) return frame;
					if (kind == 0) kind = element.IsPattern ? Kind.Pattern : element.Kind;
					if (frame.Apply(element)) contributes = true;
				}
				if (!contributes) return frame;
				kinds.Add(kind);
			}
			if (kinds.Count == 0) return frame;
			frame.IsValid = true;
			frame.DatumClass = ClassOf(kinds);
			return frame;
		}

		/// <summary>the number of tiers followed by the case number of their kinds (e.g. "2" and "8" give 28)</summary>
		static int ClassOf(List<Kind> kinds)
		{
			int number;
			if (kinds.Count == 1) number = (int)kinds[0];
			else if (kinds.Count == 2) number = TwoTiers[(int)kinds[0] - 1, (int)kinds[1] - 1];
			else number = ThreeTiers[(int)kinds[1] - 1, (int)kinds[2] - 1];
			return int.Parse(kinds.Count.ToString() + number.ToString());
		}

		/// <summary>v scaled to length 1 (by division), or null when it is not longer than 1e-12 or not finite</summary>
		static GdtVector3? Unit(GdtVector3 v)
		{
			double len = v.Length;
			if (!(len > 1e-12) || double.IsInfinity(len)) return null;
			return v / len;
		}

		static GdtVector3? Unit(double i, double j, double k)
		{
			return Unit(new GdtVector3(i, j, k));
		}

		static GdtVector3? Unit(GeoUnitVector u)
		{
			return u != null && u.IsValid ? Unit(u.I, u.J, u.K) : null;
		}

		/// <summary>a unit vector across v (GeoVector.PerpVector)</summary>
		static GdtVector3? Perp(GdtVector3 v)
		{
			GeoVector perp = new GeoVector(v.X, v.Y, v.Z).PerpVector();
			return Unit(perp.I, perp.J, perp.K);
		}

		/// <summary>the part of v that is not along the fixed translations</summary>
		GdtVector3 Residual(GdtVector3 v)
		{
			GdtVector3 r = v;
			foreach (GdtVector3 t in _fixed) r = r.Across(t);
			return r;
		}

		/// <summary>the datum of an applied datum as a frame element; null when it has no feature or no nominal geometry</summary>
		static Element ElementOf(GdtAppliedDatum applied)
		{
			GdtFeature feature = applied.Datum != null ? applied.Datum.Feature : null;
			if (feature == null) return null;

			GdtSimpleClosedSlot slot = feature as GdtSimpleClosedSlot;
			GeoClosedSlot nomSlot = slot != null ? slot.GetNomClosedSlot() : null;
			if (nomSlot != null)
			{
				GdtVector3? depth = Unit(nomSlot.I, nomSlot.J, nomSlot.K);
				GdtVector3? longitude = Unit(nomSlot.LongitudeI, nomSlot.LongitudeJ, nomSlot.LongitudeK);
				GdtVector3 centre = new GdtVector3(nomSlot.X, nomSlot.Y, nomSlot.Z);
				// a slot used as a sliced dimension is the mid plane across its width
				if (applied.Usage == GdtAppliedDatum.GdtDatumUsage.slicedDimension && depth != null && longitude != null)
				{
					GdtVector3? across = Unit(depth.Value.Cross(longitude.Value));
					if (across != null) return new Element { Kind = Kind.Plane, P = centre, D = across };
				}
				Element slotElement = OriginElement(feature);
				if (slotElement != null) slotElement.L = longitude;
				return slotElement;
			}

			if (feature is GdtPattern)
			{
				Element pattern = PatternElement(feature as IGdtSubFeatures);
				if (pattern != null) return pattern;
			}
			return OriginElement(feature);
		}

		/// <summary>the element of a feature's nominal origin data</summary>
		static Element OriginElement(GdtFeature feature)
		{
			GeoPoint point = new GeoPoint();
			GeoUnitVector direction = new GeoUnitVector();
			GdtFeature.GdtDistanceBetweenOriginType type = feature.DistanceBetweenOriginData(GdtActualNominal.Nominal, point, direction);
			GdtVector3? d = Unit(direction);
			if (d == null && type != GdtFeature.GdtDistanceBetweenOriginType.kPointMethod)
			{
				GeoUnitVector angle = new GeoUnitVector();
				feature.AngleBetweenOriginData(GdtActualNominal.Nominal, angle);
				d = Unit(angle);
			}
			GdtVector3 p = new GdtVector3(point.X, point.Y, point.Z);
			if (double.IsNaN(p.X + p.Y + p.Z) || double.IsInfinity(p.X + p.Y + p.Z)) return null;
			switch (type)
			{
				case GdtFeature.GdtDistanceBetweenOriginType.DistanceBetweenOriginPlanes:
					return d == null ? null : new Element { Kind = Kind.Plane, P = p, D = d };
				case GdtFeature.GdtDistanceBetweenOriginType.DistanceBetweenOriginLines:
					return d == null ? null : new Element { Kind = Kind.Axis, P = p, D = d };
				case GdtFeature.GdtDistanceBetweenOriginType.kPointMethod:
					// the vector of a point feature is its surface normal, not an axis: a point datum only fixes translations
					return new Element { Kind = Kind.Point, P = p, D = feature is GdtSimplePoint ? null : d };
				default:
					return null;
			}
		}

		/// <summary>a pattern of at least two members: their centroid, their common direction and the direction to the first</summary>
		static Element PatternElement(IGdtSubFeatures pattern)
		{
			if (pattern == null) return null;
			GdtAppliedFeatureCollection subs = pattern.GetSubFeatures();
			List<Element> members = new List<Element>();
			for (int ii = 0; subs != null && ii < subs.Count; ii++)
			{
				Element member = subs[ii] != null && subs[ii].Feature != null ? OriginElement(subs[ii].Feature) : null;
				if (member != null) members.Add(member);
			}
			if (members.Count < 2) return null;
			GdtVector3 centroid = new GdtVector3();
			foreach (Element member in members) centroid = centroid + member.P / members.Count;
			Element first = members[0];
			Kind kind = first.Kind == Kind.Point ? (first.D != null ? Kind.Axis : Kind.Point) : first.Kind;
			return new Element { Kind = kind, P = centroid, D = first.D, L = Unit(first.P - centroid), IsPattern = true };
		}

		/// <summary>applies an element; whether it constrained a degree of freedom that was free</summary>
		bool Apply(Element e)
		{
			int before = Dofs;
			int translationsBefore = _fixed.Count;
			GdtVector3? offset = _origin != null ? e.P - _origin.Value : (GdtVector3?)null;
			switch (e.Kind)
			{
				case Kind.Plane:
					Orient(e.D.Value);
					Translate(e.P, e.D.Value);
					break;
				case Kind.Axis:
				{
					GdtVector3 d = e.D.Value;
					bool parallel = _z != null && d.Across(_z.Value).Length <= Eps;
					Orient(d);
					GdtVector3 u = Perp(d).Value;
					Translate(e.P, u, d.Cross(u));
					if (parallel && _x == null && _fixed.Count == translationsBefore && offset != null) OrientByOffset(offset.Value);
					break;
				}
				default:
					if (e.D != null) Orient(e.D.Value);
					Translate(e.P, new GdtVector3(1, 0, 0), new GdtVector3(0, 1, 0), new GdtVector3(0, 0, 1));
					if (_fixed.Count == translationsBefore && offset != null) OrientByOffset(offset.Value);
					break;
			}
			if (e.L != null && _z != null && _x == null) OrientAcross(e.L.Value);
			return Dofs > before;
		}

		/// <summary>a direction: z when there is none, else x from its part across z</summary>
		void Orient(GdtVector3 d)
		{
			if (_z == null) _z = d;
			else if (_x == null) OrientAcross(d);
		}

		void OrientAcross(GdtVector3 d)
		{
			GdtVector3 r = d.Across(_z.Value);
			if (r.Length > Eps) _x = Unit(r);
		}

		/// <summary>the offset of an element from the origin: z when there is none, else x from its part across z</summary>
		void OrientByOffset(GdtVector3 offset)
		{
			if (_z == null)
			{
				if (offset.Length > Eps) _z = Unit(offset);
			}
			else if (_x == null) OrientAcross(offset);
		}

		/// <summary>fixes the free translations along the constraint directions n of an element through p</summary>
		void Translate(GdtVector3 p, params GdtVector3[] directions)
		{
			if (_origin == null) _origin = p;
			foreach (GdtVector3 n in directions)
			{
				GdtVector3 r = Residual(n);
				if (r.Length <= Eps) continue;
				r = Unit(r).Value;
				double step = n.Dot(p - _origin.Value) / n.Dot(r);
				_origin = _origin.Value + r * step;
				_fixed.Add(r);
			}
		}

		GdtVector3 ZAxis()
		{
			return _z ?? new GdtVector3(0, 0, 1);
		}

		GdtVector3 XAxis()
		{
			return _x ?? Perp(ZAxis()).Value;
		}

		/// <summary>whether the translation along axis 0 (x), 1 (y) or 2 (z) of the frame is constrained</summary>
		public bool IsTranslationFixed(int axis)
		{
			if (_fixed.Count == 0) return false;
			GdtVector3 z = ZAxis();
			GdtVector3 x = XAxis();
			GdtVector3 a = axis == 0 ? x : axis == 1 ? z.Cross(x) : z;
			return Residual(a).Length <= Eps;
		}

		public GeoTransform ToTransform()
		{
			GdtVector3 z = ZAxis();
			GdtVector3 x = XAxis();
			GdtVector3 y = z.Cross(x);
			GdtVector3 origin = _origin.Value;
			GeoTransform transform = new GeoTransform();
			transform.Transform(new GeoPoint(origin.X, origin.Y, origin.Z), new GeoVector(x.X, x.Y, x.Z), new GeoVector(y.X, y.Y, y.Z));
			return transform;
		}
	}
}
